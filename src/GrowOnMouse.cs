/*
 * Eases its object's uniform scale between minSize and maxSize while focused or unfocused, and
 * snaps back to minSize when disabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Brinetor
{
    public class GrowOnMouse : MonoBehaviour
    {
        public float minSize = 1;
        public float maxSize = 1.1f;
        public float growSpeed = 1;
        /// <summary>
        /// Set by OnFocus and cleared by OnDeFocus and OnDisable; Update reads it each frame to
        /// pick the direction.
        /// </summary>
        bool growing;

        void Update()
        {
            // Only the x scale is read; every write keeps all three axes equal, so x stands for
            // the whole scale.
            float scale = transform.localScale.x;
            if (growing)
            {
                if (scale < maxSize)
                {
                    // The scale moves growSpeed units per second; with the defaults, 1 to 1.1
                    // takes about 0.1 s. One frame can pass the limit slightly, and the next frame
                    // snaps it back.
                    scale += Time.deltaTime * growSpeed;
                }
                else
                {
                    scale = maxSize;
                }
            }
            else
            {
                if (scale > minSize)
                {
                    scale -= Time.deltaTime * growSpeed;
                }
                else
                {
                    scale = minSize;
                }
            }
            transform.localScale = new Vector3(scale, scale, scale);
        }

        public void OnFocus()
        {
            growing = true;
        }

        public void OnDeFocus()
        {
            growing = false;
        }

        void OnDisable()
        {
            growing = false;
            // Resets the scale at once, so the object is never re-enabled still enlarged.
            transform.localScale = new Vector3(minSize, minSize, minSize);
        }
    }
}
