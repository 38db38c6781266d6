/*
 * Pairs a material type with a filter button: clicking sets that material as the construction
 * menu's filter, and the frame shows selection.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class ConstrFilterMatItem : MonoBehaviour
    {
        public Mats.Type type;
        public Image image;
        public MenuPopup popup;
        public GameObject frame;
        public GameObject star;
        public bool showStar;

        public void Click()
        {
            ConstructionMenu.instance.SetFilterMat(type);
        }
        public void ShowIcon(bool selected)
        {
            frame.SetActive(selected);
        }
    }
}
