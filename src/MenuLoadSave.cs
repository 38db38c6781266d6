/*
 * Fills a scroll list with one SaveGameItem row per .sav file in the save folder, newest first,
 * after removing all existing rows. Files with any other extension are logged and skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.IO;
using System.Linq;

namespace Brinetor
{
    public class MenuLoadSave : MonoBehaviour
    {
        public Transform      master; //put savegame items here
        public GameObject     linePrefab; //3 panels with texts, each takes 1/3 of width
        public ScrollRect     scrollRect;

        public static string defaultSaveName = "New save";

        public virtual void ShowFiles()
        {
            var info = new DirectoryInfo(PathsAndDirs.SavePath());
            var fileInfos = info.GetFiles();

            // Clearing first keeps repeated calls from stacking duplicate rows.
            Utils.DeleteChildren(master);

            //order by newest first
            foreach (var file in new List<FileInfo>(fileInfos.OrderByDescending(x => x.LastWriteTime)))
            {
                if (file.Extension != ".sav")
                {
                    Debug.Log("Wrong file extension " + file.Extension);
                    continue;
                }
                var item = Instantiate(linePrefab, master).GetComponent<SaveGameItem>();
                item.fileInfo = file;
                // Each row gets its file and a reference back to this panel.
                item.panel = this;
            }
        }
    }
}
