/*
 * Serializable state of one hive tentacle: its cell, health and an attack countdown. Advance is
 * fed the step time, and when the countdown runs out it looks for the closest unit within
 * attackRange. If it finds one, it records that unit's point, sets attacking, deals AttackStrength
 * damage and rearms for a random 10 to 20 seconds. If no unit is in range, it retries after 3
 * seconds. attackP and attacking are marked NonSerialized, so they are not saved.
 */
using System;
using UnityEngine;

namespace Brinetor {
    [Serializable]
    public class Tentacle {
        /// <summary>
        /// Shared tuning for every tentacle; each countdown is drawn between the minimum and
        /// maximum here.
        /// </summary>
        [NonSerialized]
        public static float minTimeToAttack = 10f;
        [NonSerialized] 
        public static float maxTimeToAttack = 20f;
        [NonSerialized]
        public static int attackRange = 8;

        public Point point;
        public float health;
        public float timeToAttack;
        [NonSerialized]
        public Point attackP;
        [NonSerialized]
        public bool attacking;

        public Tentacle(Point point, float health) {
            this.point = point;
            this.health = health;
            // Each new tentacle draws its own first countdown between the minimum and maximum.
            this.timeToAttack = SimRandom.Range(Tentacle.minTimeToAttack, Tentacle.maxTimeToAttack);
            this.attacking = false;
            this.attackP = null;
        }

        public void Advance(float stepTime) {
            timeToAttack -= stepTime;
            if (this.timeToAttack <= 0f) {
                Unit unit = SimManager.instance.sim.areas.FindClosestUnit(this.point, attackRange);
                if (unit == null) {
                    // With no unit in range, it checks again in 3 seconds rather than waiting a
                    // full random interval.
                    this.timeToAttack = 3f;
                    return;
                }
                this.timeToAttack = SimRandom.Range(Tentacle.minTimeToAttack, Tentacle.maxTimeToAttack);
                // attackP keeps the target's cell after the hit.
                this.attackP = unit.point;
                this.attacking = true;
                unit.Hurt(this.AttackStrength());
            }
        }

        public float AttackStrength() {
            return 100f;
        }
    }
}
