/*
 * Tints a marker red, with an alpha that grows with the total enemy count the simulation stores
 * for the marker's grid point.
 */
using UnityEngine;

namespace Brinetor
{
    public class EnemySatObject : MonoBehaviour
    {
        /// <summary>
        /// Turns an enemy count into an alpha value; 50 enemies times 0.01 gives 0.5.
        /// </summary>
        public static float bugDivider = 0.01f;
        public Point point;
        public MeshRenderer matColored;

        public OrbitResize orbitResize;

        /// <summary>
        /// Starts at -1, which the clamped alpha can never equal, so the first update always writes
        /// the colour.
        /// </summary>
        float lastValue = -1;

        public void UpdateImage()
        {
            // A point with no entry in the enemies dictionary leaves the colour as it was.
            if (SimManager.instance.sim.simData.enemies.TryGetValue(point, out var list))
            {
                float summ = 0;
                for (int i = 0; i < EnemyManager.numOfEnemyTypes; i++)
                {
                    summ += list[i];
                }
                // Sums below 20 are raised to 0.2 so the marker stays visible, and sums of 100 or
                // more give full opacity.
                summ = Mathf.Clamp(summ * bugDivider, 0.2f, 1);
                // Writing .material creates a per-renderer material, so the colour is only
                // rewritten when the alpha has changed.
                if (summ != lastValue)
                {
                    matColored.material.color = new Color(1, 0, 0, summ);
                }
                lastValue = summ;
            }
        }
    }
}
