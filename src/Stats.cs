/*
 * Fills two statistics texts from the running simulation's SimData. The texts are rebuilt when the
 * object is enabled and on every fixed tick while it stays enabled.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Brinetor
{
    public class Stats : MonoBehaviour
    {
        public TextMeshProUGUI text;
        public TextMeshProUGUI text2;

        public void Show()
        {
            SimData simData = SimManager.instance.sim.simData;
            int libHousesNum = 0;
            // A house counts as liberated once its liberation reaches 100 or more.
            foreach (KeyValuePair<Point, House> house in simData.houses)
            {
                if (house.Value.liberation >= 100) libHousesNum++;
            }
            // Kills are kept per class in three slots. Each total is the sum of slots 0 to 2, and
            // every figure is floored, so 12.7 shows as 12.
            this.text.text = Localize.Translate("TXT_stats",
                                                Mathf.FloorToInt(simData.bugsKilled[0] + simData.bugsKilled[1] + simData.bugsKilled[2]),
                                                Mathf.FloorToInt(simData.bugsKilled[0]),
                                                Mathf.FloorToInt(simData.bugsKilled[1]),
                                                Mathf.FloorToInt(simData.bugsKilled[2]),
                                                Mathf.FloorToInt(simData.giantsKilled[0] + simData.giantsKilled[1] + simData.giantsKilled[2]),
                                                Mathf.FloorToInt(simData.giantsKilled[0]),
                                                Mathf.FloorToInt(simData.giantsKilled[1]),
                                                Mathf.FloorToInt(simData.giantsKilled[2]),
                                                simData.hivesKilled,
                                                simData.arrowsShot,
                                                simData.bulletsShot,
                                                simData.granadesShot);
            // hh is only the hours part within a day, so play time past 24 hours wraps: 90061
            // seconds (1 day, 1 h, 1 min, 1 s) shows as 01:01:01.
            this.text2.text = Localize.Translate("TXT_stats2",
                                                 System.TimeSpan.FromSeconds(simData.timePlayed).ToString(@"hh\:mm\:ss"),
                                                 simData.unitsBorn,
                                                 simData.unitsDestroyed,
                                                 simData.vehiclesBorn,
                                                 simData.vehiclesDestroyed,
                                                 simData.buildingsBuilt,
                                                 simData.buildingsDestroyed,
                                                 libHousesNum);
        }

        private void OnEnable()
        {
            Show();
        }

        private void FixedUpdate()
        {
            Show();
        }
    }
}
