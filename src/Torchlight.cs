/*
 * Limits lit torches to five across all instances. A torch lights on enable only at night while
 * the shared count is under five, and it gives its slot back on disable only if its light is on.
 */
using UnityEngine;

namespace Brinetor
{
    public class Torchlight : MonoBehaviour
    {
        public Light torchlight;
        public static int globalTorchlights;

        private void OnEnable()
        {
            if (Patch.isNight && globalTorchlights < 5)
            {
                torchlight.enabled = true;
                globalTorchlights++;
            }
        }

        private void OnDisable()
        {
            if (torchlight.enabled)
            {
                globalTorchlights--;
                torchlight.enabled = false;
            }
        }
    }
}
