using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    /// <summary>
    /// Animates a 9-unit-high underline from zero width to a target width and stops updating itself
    /// once it gets there.
    /// </summary>
    public class StretchUnderline : MonoBehaviour
    {
        public RectTransform rect;
        public float toWidth;
        public float stretchSpeed = 700;
        public float shorter = 25;

        void Update()
        {
            if (rect.sizeDelta.x < toWidth)
            {
                // The width grows stretchSpeed units per second; at 700, a target of 175 takes
                // about 0.25 s.
                rect.sizeDelta = new Vector2(rect.sizeDelta.x + Time.deltaTime * stretchSpeed, 9);
            }
            else
            {
                rect.sizeDelta = new Vector2(toWidth, 9);
                // Disabling the component stops Update until StartStretch enables it again.
                enabled = false;
            }
        }

        public void StartStretch(float width)
        {
            // The target is the given width minus shorter; a width of 200 aims at 175. A width at
            // or below shorter snaps on the first update.
            toWidth = width - shorter;
            rect.sizeDelta = new Vector2(0, 9);
            enabled = true;
        }
    }
}
