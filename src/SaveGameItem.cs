/*
 * One row in the save/load file list. It shows a save file's name and loads, overwrites or deletes
 * that file through SimManager's loadSave and the owning MenuLoadSave panel. It also passes
 * mouse-wheel input on to the panel's scroll view.
 */
using System.IO;
using TMPro;
using UnityEngine;

namespace Brinetor
{
    public class SaveGameItem : MonoBehaviour
    {
        public enum SaveOrLoad { save, load }
        public SaveOrLoad saveOrLoad;

        public TextMeshProUGUI text;
        public MenuLoadSave panel;
        public FileInfo fileInfo
        {
            get => _fileInfo;
            set
            {
                _fileInfo = value;
                // Shows the file name without its extension; for "base.v2.sav" that is "base.v2".
                text.text = Path.GetFileNameWithoutExtension(_fileInfo.Name);
            }
        }
        public float scrollSpeed = 40f;
        private FileInfo _fileInfo;
        public Color colorOn;
        public Color colorOff;

        public void Load()
        {
            if (Areas.populatingAreas)
            {
                // don't load, as areas are still populating.
                return;
            }
            SimManager.instance.loadSave.Load(fileInfo.FullName);
            panel.gameObject.SetActive(false);
        }

        public void Save()
        {
            // Saves under the shown name, which has no extension.
            SimManager.instance.loadSave.Save(text.text);
            panel.gameObject.SetActive(false);
        }

        public void Delete()
        {
            File.Delete(fileInfo.FullName);
            // The list is rebuilt after the delete so the removed row disappears.
            panel.ShowFiles();
        }

        public void OnMouseEnter()
        {
            text.color = colorOn;
        }

        public void OnMouseExit()
        {
            text.color = colorOff;
        }

        public void OnScroll()
        {
            float scrollDelta = Input.mouseScrollDelta.y; // Mouse wheel scroll (up/down)
            if (scrollDelta != 0)
            {
                // The wheel step becomes a fraction of the content height: a delta of 1 at speed
                // 40 over 800-unit content moves the normalized position by 0.05. A positive delta
                // moves toward 1, the top.
                float contentHeight = panel.scrollRect.content.sizeDelta.y;
                float scrollAmount = scrollDelta * scrollSpeed;

                // Update normalized scroll position
                panel.scrollRect.verticalNormalizedPosition += scrollAmount / contentHeight;

            }
        }
    }
}
