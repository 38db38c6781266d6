/*
 * Grows the object linearly with its distance from the ground camera: at distance 20 and factor
 * 0.1, the scale is 3.
 */
using UnityEngine;

namespace Brinetor
{
    public class SelectorScale : MonoBehaviour
    {
        public float scaleFactor = 0.1f;
        void Update()
        {
            var newScale = 1 + Vector3.Distance(Ground.instance.groundCam.cam.transform.position, transform.position) * scaleFactor;
            transform.localScale = new Vector3(newScale, newScale, newScale);
        }
    }
}
