/*
 * Shows obj only while the loaded simulation is an intro, and also hides it while areas are being
 * populated.
 */
using UnityEngine;

namespace Brinetor
{
    public class OnlyInIntro : MonoBehaviour
    {
        public GameObject obj;
        private void OnEnable()
        {
            // Before a simulation is loaded nothing changes, and obj keeps whatever state it had.
            if (SimManager.instance.SimIsLoaded() == false)
            {
                return;
            }
            obj.SetActive(SimManager.instance.sim.simData.isIntro);
        }

        private void Update()
        {
            if (SimManager.instance.SimIsLoaded() == false)
            {
                return;
            }
            // Update adds the populatingAreas condition, so during population obj is hidden even
            // in an intro.
            obj.SetActive(SimManager.instance.sim.simData.isIntro && Areas.populatingAreas == false);
        }
    }
}
