/*
 * Spins its object about the world Z axis at a steady rate, starting each enabling from a random
 * extra angle.
 */
using UnityEngine;

namespace Brinetor
{
    public class EarthClouds : MonoBehaviour
    {
        public float earthCloudSpeed = 0.2f;

        void Update()
        {
            // earthCloudSpeed is in degrees per second, since it is multiplied by the frame time.
            this.transform.Rotate(0, 0, Time.deltaTime * earthCloudSpeed, Space.World);
        }

        private void OnEnable()
        {
            // Each enable adds a random 0 to 45 degree turn on top of the current rotation, so the
            // offsets build up.
            this.transform.Rotate(0, 0, Random.Range(0f, 45f), Space.World);
        }
    }
}
