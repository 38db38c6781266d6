/*
 * Tracks one enemy attack as a point that walks across the grid toward a target tile and then
 * picks new targets. Advance runs once per simulation step. While the point sits on its target,
 * Advance counts down to Relocate, which asks the horde for a nearby attack point. While the point
 * is underway, Advance counts down only when enough enemies stand on the tile, then calls Move.
 * Move follows a coarse long path, taking its waypoints from the end of the list, and a fine short
 * path between them. The timeToRelocate field is shared by both phases, and each phase resets it.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class BugAttack : ISavable
    {
        public static int floodRange = 80;
        public static float minTimeToRelocate = 12;
        public static float maxTimeToRelocate = 16;
        public static int relocateJump = 10;


        public static int maxRelocateDistance = 128; // for 100 points, area is 314
        public Point point; // current point
        public Point moveFrom;
        public Point moveTo;
        public float timeToRelocate;
        public float life;

        /// <summary>
        /// The pathfinders are not serialized, and AfterLoad rebuilds only flood, so after loading
        /// both path fields are null and the next Move builds a fresh long path from moveFrom.
        /// </summary>
        [NonSerialized] public BloodPathfinder flood;
        [NonSerialized] public LongPathfinder longPF;
        [NonSerialized] public BugAttackPathfinder shortPF;

        /// <summary>
        /// Search radius passed to FindAttackPoint; it grows by relocateJump after each failed
        /// search and is not reset here, so two failures take it from 10 to 30.
        /// </summary>
        public int relocateDistance = 10;

        public BugAttack(Point from, Point to)
        {
            moveFrom = from;
            moveTo = to;
            point = moveFrom;
            longPF = null;
            shortPF = null;
            flood = new BloodPathfinder(this.point, floodRange, UnitBlueprint.MovementType.ground);
            life = 20 * 60; // min expected time of attak
        }

        public void AfterLoad()
        {
            flood = new BloodPathfinder(this.point, floodRange, UnitBlueprint.MovementType.ground);
        }

        public void BeforeSave() { }

        public static float moveWait = 25;
        public void Advance(float stepTime)
        {
            life -= stepTime;
            if (point == moveTo)
            {
                timeToRelocate -= stepTime;
                if (timeToRelocate < 0f)
                    Relocate();
            }
            else
            {
                // Enemy counts on the current tile are summed over all types; the timer runs only
                // when the sum reaches 100, or 50 when the tile's spitter entry is exactly zero.
                float enemiesInDanger = 0;
                float moveThreshold = 100;
                float[] ad;
                if (SimManager.instance.sim.simData.enemies.TryGetValue(point, out ad))
                {
                    for (int a = 0; a < ad.Length; a++)
                    {
                        enemiesInDanger += ad[a];
                        if (a == (int)Horde.EnemyType.spitter && ad[a] == 0)
                            moveThreshold = 50;
                    }
                }
                    if (enemiesInDanger >= moveThreshold)
                        timeToRelocate -= stepTime;
                // This check sits outside the threshold test, so a timer already at or below zero
                // moves the point even on a thinly held tile.
                if (timeToRelocate <= 0f)
                    Move();
            }
        }

        void Relocate()
        {
            // The new timer is drawn before the search, so a failed search still waits 12 to 16
            // seconds before retrying with the wider radius.
            this.timeToRelocate = SimRandom.Range(minTimeToRelocate, maxTimeToRelocate);
            Point nmp = SimManager.instance.sim.horde.FindAttackPoint(this.point, this.relocateDistance);
            // A found point equal to the current one counts as a failure and widens the radius.
            if (nmp != null && nmp != this.point)
            {
                moveFrom = this.point;
                moveTo = nmp;
                longPF = null;
                shortPF = null;
                return;
            }
            relocateDistance += relocateJump;
        }

        void Move()
        {
            // Each Move rearms the timer to moveWait, so with enough enemies present the point
            // takes one step about every 25 seconds.
            timeToRelocate = moveWait;

            if (longPF == null || longPF.longPath.Count == 0)
            {
                longPF = new LongPathfinder(moveFrom, moveTo, UnitBlueprint.MovementType.ground, 1024);
                if (longPF.longPath == null || longPF.longPath.Count == 0)
                {
                    SimManager.instance.sim.horde.RemoveBugAttack(point);
                    return;
                }
                // moveTo goes in at index 0 because waypoints are taken from the end of the list,
                // which makes it the last waypoint reached.
                longPF.longPath.Insert(0, moveTo);
                // Each waypoint adds 300 seconds, with a floor of 1200; 3 waypoints plus the
                // inserted target give 1200, and 6 give 1800.
                life = longPF.longPath.Count * 5 * 60; // min expecte time of attack
                SimManager.instance.sim.horde.timeToNextMoveAttack = SimRandom.Range(Horde.minTimeToNextMoveAttack, Horde.maxTimeToNextMoveAttack);
                if (life < 20 * 60)
                    life = 20 * 60; // min expected time of attak

            }

            // On reaching the current last waypoint, that waypoint is dropped and the short path
            // discarded, so the next short path leads to the following waypoint.
            if (point == longPF.longPath[longPF.longPath.Count - 1])
            {
                shortPF = null;
                longPF.longPath.RemoveAt(longPF.longPath.Count - 1);
            }

            // An empty list here means the point has just reached moveTo, which Advance then
            // treats as arrival.
            if (longPF.longPath.Count == 0)
                return;

            // The short path is kept across calls, so successive Moves keep consuming the same
            // path.
            if (shortPF == null)
                shortPF = new BugAttackPathfinder(point, longPF.longPath[longPF.longPath.Count - 1], UnitBlueprint.MovementType.ground, 2048);

            // let crawlers handle some attack
            for (int a = 0; a < 5; a++)
            {
                // Up to five trailing entries are removed per call, but one is always kept; a
                // 9-entry path drops to 4 entries, and the point moves to entry 3.
                if (shortPF.path.Count > 1)
                    shortPF.path.RemoveAt(shortPF.path.Count - 1);
            }

            // With one entry or none left, the point jumps straight to the current waypoint.
            if (shortPF.path.Count > 1)
                point = shortPF.path[shortPF.path.Count - 1];
            else
                point = longPF.longPath[longPF.longPath.Count - 1];
            moveFrom = point;

            this.flood = new BloodPathfinder(this.point, floodRange, UnitBlueprint.MovementType.ground);
         }

        /// <summary>
        /// Returns false only when the tile lies in an area whose enemy list is null or holds five
        /// or fewer; tiles outside any area always show.
        /// </summary>
        public bool ShoWskull() { // not showing skulls in islands with just a few enemies
            Area area = SimManager.instance.sim.areas.GetAreaFromWorldPoint(point);
            if (area != null)
                if (area.enemies == null || area.enemies.Count <= 5)
                    return false;
            return true;
        }
        public bool IsLongRange()
        {
            // True while long-path waypoints remain to be consumed.
            return longPF != null && longPF.longPath.Count > 0;
        }
    }
}
