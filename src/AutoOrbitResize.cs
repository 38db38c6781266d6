/*
 * Rescales its object uniformly every frame so its size follows the orbital camera's current zoom
 * level.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class AutoOrbitResize : MonoBehaviour
    {
        public float baseSize;
        public float scaling;

        public float multiply = 1;

        public void Update()
        {
            // The size grows linearly with zoom; for example, baseSize 1, multiply 1, zoom 10 and
            // scaling 0.05 give 1 + 0.5 = 1.5.
            float newSize = baseSize * multiply + Orbital.instance.orbitalCamera.zoomLevel * scaling;
            this.transform.localScale = new Vector3(newSize, newSize, newSize);
        }
    }
}
