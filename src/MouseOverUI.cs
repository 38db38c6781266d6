/*
 * Answers whether the mouse is over any active, non-InfoBox Image under a UI root. The root is
 * either the one registered in Start or one passed in by the caller.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class MouseOverUI : MonoBehaviour
    {
        public GameObject allUI;
        /// <summary>
        /// Static copy of allUI set in Start, so the parameterless overload works only after that
        /// Start has run.
        /// </summary>
        private static GameObject _allUI;

        void Start()
        {
            _allUI = allUI;
        }

        /// <summary>
        /// Returns true at the first active Image under the registered root whose rectangle holds
        /// the mouse; Images on objects tagged InfoBox are ignored, so they never count as
        /// blocking.
        /// </summary>
        public static bool IsMouseOverUI()
        {
            Vector3 mousePos = Input.mousePosition;
            var uis = _allUI.GetComponentsInChildren<Image>();
            foreach (Image ui in uis)
            {
                if (ui.gameObject.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint(ui.GetComponent<RectTransform>(), mousePos) && ui.gameObject.CompareTag("InfoBox") == false)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same test as the parameterless overload, but against the given root instead of the
        /// registered one.
        /// </summary>
        public static bool IsMouseOverUI(GameObject ui)
        {
            Vector3 mousePos = Input.mousePosition;
            var uis = ui.GetComponentsInChildren<Image>();
            foreach (Image ui2 in uis)
            {
                if (ui2.gameObject.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint(ui2.GetComponent<RectTransform>(), mousePos) && ui2.gameObject.CompareTag("InfoBox") == false)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
