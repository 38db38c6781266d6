/*
 * Each call sets a uniform scale of baseSize times multiply plus the orbital camera's zoomLevel
 * times scaling, so the object's size follows the zoom level.
 */
using UnityEngine;

namespace Brinetor
{
    public class OrbitResize : MonoBehaviour
    {
        public float baseSize;
        public float scaling;
        public float multiply = 1f;

        Vector3 sVec = new Vector3(0f, 0f, 0f);

        public void ResizeUpdate()
        {
            float f = baseSize * multiply + Orbital.instance.orbitalCamera.zoomLevel * scaling;
            sVec.x = f; sVec.y = f; sVec.z = f;
            transform.localScale = sVec;
        }
    }
}
