/*
 * A spawn point adds enemies to its tile at fixed per-type rates for a limited time, with rates
 * and time taken from a randomly chosen template. Afterwards it periodically launches stationary
 * attacks at points the horde finds nearby. Advance runs once per simulation step and also reports
 * the area as cleared whenever no enemies remain on the tile.
 */
using UnityEngine;

namespace Brinetor
{
    [System.Serializable]
    public class BugSpawnPoint
    {
        public Point point;
        public float[] spawnRates;
        public float duration;
        public float timeToAttack;
        public BugSpawnPoint()
        {
            point = new Point();
            spawnRates = new float[EnemyManager.numOfEnemyTypes];
        }

        public void Init(Point point, int maxLevel)
        {
            this.point = point;
            // The clamp keeps maxLevel between 1 and the template count before it bounds the
            // random level.
            maxLevel = Mathf.Clamp(maxLevel, 1, EnemyManager.instance.spawnTemplates.Length);
            int level = SimRandom.Range(0, maxLevel);
            for (int a = 0; a < this.spawnRates.Length; a++)
            {
                this.spawnRates[a] = EnemyManager.instance.spawnTemplates[level].spawnRates[a];
            }
            this.duration = EnemyManager.instance.spawnTemplates[level].duration;
        }

        public void Advance(float stepTime, Horde horde)
        {
            // The attack timer is armed at 600 to 1000 seconds on the first spawning step, but it
            // only counts down after duration has run out.
            if (this.duration > 0)
            {
                this.duration -= stepTime;
                horde.AddOrRemoveEnemy(this.point, this.spawnRates);
                if (this.timeToAttack == 0)
                {
                    this.timeToAttack = SimRandom.Range(600f, 1000f);
                }
            }
            else
            {
                this.timeToAttack -= stepTime;
            }

            // Once the timer runs out an attack is started and the timer is set again.
            if (this.timeToAttack <= 0)
            {
                Point nmp = horde.FindAttackPoint(this.point, 64);
                // With no attack point found, the timer stays at or below zero, and the search
                // repeats on each step.
                if (nmp != null)
                {
                    horde.ClearBugAttacksAround(nmp, 64); // no attacks moving over it
                    horde.AttackStationary(nmp);
                    Debug.Log("attack");
                    this.timeToAttack = SimRandom.Range(600f, 1000f);
                }
            }

            // This check runs on every step, so EnemyEradicated is called again on each step while
            // the tile stays empty.
            if (horde.NumOfEnemies(this.point) < 1)
            {
                Area area = SimManager.instance.sim.areas.GetAreaFromWorldPoint(this.point);
                if (area != null)
                {
                    area.EnemyEradicated();
                }
            }
        }
    }
}
