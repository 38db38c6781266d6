/*
 * Manages the simulation's list of giants in simData: adding them, removing them, looking them up
 * by reference, ID or tile, counting live ones and spawning new ones. SpawnGiant keeps a target
 * area and a search ring size between calls, and each call tries one square ring of areas around
 * the target. A failed ring widens the next call's ring until it passes 12; then the target is
 * dropped and a new one is picked. A spawned giant starts at the chosen area's ground meeting
 * point, carrying the path found there, so its first movement needs no search.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Brinetor {
    public class Giants {
        /// <summary>
        /// The constructor already assigns ID and health; the giant is then appended to
        /// simData.giants, which every lookup here searches.
        /// </summary>
        public Giant AddGiant(Giant.Type type, Point point)
        {
            Giant giant = new Giant(type, point);
            SimManager.instance.sim.simData.giants.Add(giant);
            return giant;
        }

        public bool RemoveGiant(Giant giant)
        {
            if(!SimManager.instance.sim.simData.giants.Contains(giant))
            {
                return false;
            }
            SimManager.instance.sim.simData.giants.Remove(giant);
            return true;
        }

        /// <summary>
        /// Scans from the end and removes only the matching giant with the highest index.
        /// </summary>
        public bool RemoveGiant(Point point)
        {
            for (int i = SimManager.instance.sim.simData.giants.Count - 1; i >= 0; i--)
            {
                if (SimManager.instance.sim.simData.giants[i].point == point)
                {
                    SimManager.instance.sim.simData.giants.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans from the end, so the most recently added match is returned; returns null when
        /// nothing matches.
        /// </summary>
        public Giant GetGiant(int ID)
        {
            for (int i = SimManager.instance.sim.simData.giants.Count - 1; i >= 0; i--)
            {
                if (SimManager.instance.sim.simData.giants[i].ID == ID)
                {
                    return SimManager.instance.sim.simData.giants[i];
                }
            }
            return null;
        }

        public Giant GetGiant(Point point)
        {
            for (int i = SimManager.instance.sim.simData.giants.Count - 1; i >= 0; i--)
            {
                if (SimManager.instance.sim.simData.giants[i].point == point)
                {
                    return SimManager.instance.sim.simData.giants[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Target area kept across SpawnGiant calls until the ring search gives up on it.
        /// </summary>
        Area attackA = null;
        /// <summary>
        /// Half-size of the square ring of area points searched around the target. It starts at 2
        /// and grows by one per failed call.
        /// </summary>
        int giantSearchGrow = 2;
        public bool SpawnGiant(Giant.Type type)
        {
            // Types whose blueprint tech is not unlocked never spawn.
            if (!Tech.TechUnlocked(EnemyManager.instance.giantsBlueprints[(int)type].techUnlockAttacks))
            {
                return false;
            }
            // A new target is drawn at random from the active areas that accept giant attacks; if
            // there are none, nothing spawns.
            if (attackA == null)
            {
                List<Area> attacableAreas = new List<Area>();
                foreach (Area a in SimManager.instance.sim.areas.activeAreas.Values)
                {
                    if (a.AttackableByGiant())
                    {
                        attacableAreas.Add(a);
                    }
                }
                if (attacableAreas.Count == 0)
                {
                    return false;
                }
                attackA = attacableAreas[SimRandom.Range(0, attacableAreas.Count)];
            }
            if (type == Giant.Type.stomper || type == Giant.Type.spider)
            {
                // Builds the ring at distance giantSearchGrow: top and bottom rows including
                // corners, then the side columns without them, 8 * giantSearchGrow points in all.
                // Example: grow 2 gives 10 + 6 = 16 area points.
                List<AreaPoint> opList = new List<AreaPoint>();
                for (int i = -giantSearchGrow; i <= giantSearchGrow; i++)
                {
                    opList.Add(attackA.areaPoint + new AreaPoint(i, giantSearchGrow));
                    opList.Add(attackA.areaPoint + new AreaPoint(i, -giantSearchGrow));
                }
                for (int i = -giantSearchGrow + 1; i < giantSearchGrow; i++)
                {
                    opList.Add(attackA.areaPoint + new AreaPoint(giantSearchGrow, i));
                    opList.Add(attackA.areaPoint + new AreaPoint(-giantSearchGrow, i));
                }
                Area closestArea = null;
                LongPathfinder pf = null;
                // Ring points are tried in random order. The first area that has a ground meeting
                // point, can take a new giant and has a ground long path to the target's meeting
                // point (limit 4096) is chosen.
                while (opList.Count > 0)
                {
                    int r = SimRandom.Range(0, opList.Count);
                    Area a = SimManager.instance.sim.areas.GetAreaByAreaPoint(opList[r]);
                    opList.RemoveAt(r);
                    if (a == null || a.groundMeeting == null)
                    {
                        continue;
                    }
                    if (!a.CanSpawnNewGiant())
                    {
                        continue;
                    }
                    pf = new LongPathfinder(a.groundMeeting, attackA.groundMeeting, UnitBlueprint.MovementType.ground, 4096);
                    if (pf.longPath.Count != 0)
                    {
                        closestArea = a;
                        break;
                    }
                }
                // A failed ring widens the next call's ring. Past 12, the ring resets to 2 and the
                // target is dropped.
                if (closestArea == null)
                {
                    giantSearchGrow++;
                    if (giantSearchGrow > 12)
                    {
                        giantSearchGrow = 2;
                        attackA = null;
                    }
                    return false;
                }
                Giant giant = AddGiant(type, closestArea.groundMeeting);
                // The copied path is walked from its last index, so MoveGroud starts stepping
                // without searching. A success resets the ring to 2 but keeps the target for later
                // spawns.
                giant.path = new List<Point>(pf.longPath);
                giant.pathIndex = giant.path.Count - 1;
                giantSearchGrow = 2;
                return true;
            }
            else if (type == Giant.Type.floater)
            {
                List<AreaPoint> opList = new List<AreaPoint>();
                for (int i = -giantSearchGrow; i <= giantSearchGrow; i++)
                {
                    opList.Add(attackA.areaPoint + new AreaPoint(i, giantSearchGrow));
                    opList.Add(attackA.areaPoint + new AreaPoint(i, -giantSearchGrow));
                }
                for (int i = -giantSearchGrow + 1; i < giantSearchGrow; i++)
                {
                    opList.Add(attackA.areaPoint + new AreaPoint(giantSearchGrow, i));
                    opList.Add(attackA.areaPoint + new AreaPoint(-giantSearchGrow, i));
                }
                Area closestArea = null;
                Pathfinder pf = null;
                while (opList.Count > 0)
                {
                    int r = SimRandom.Range(0, opList.Count);
                    Area a = SimManager.instance.sim.areas.GetAreaByAreaPoint(opList[r]);
                    opList.RemoveAt(r);
                    // As for ground giants, areas without a ground meeting point are skipped
                    // here.
                    if (a == null || a.groundMeeting == null)
                    {
                        continue;
                    }
                    if (!a.CanSpawnNewGiant())
                    {
                        continue;
                    }
                    // Floaters use the air pathfinder, but still start from and path between
                    // ground meeting points.
                    pf = new Pathfinder(a.groundMeeting, attackA.groundMeeting, UnitBlueprint.MovementType.air, 4096);
                    if (pf.path.Count != 0)
                    {
                        closestArea = a;
                        break;
                    }
                }
                if (closestArea == null)
                {
                    giantSearchGrow++;
                    if (giantSearchGrow > 12)
                    {
                        giantSearchGrow = 2;
                        attackA = null;
                    }
                    return false;
                }
                Giant giant = AddGiant(type, closestArea.groundMeeting);
                giant.path = new List<Point>(pf.path);
                giant.pathIndex = giant.path.Count - 1;
                giantSearchGrow = 2;
                return true;
            }
            // Any other type, such as worm, returns false after the target is chosen.
            return false;

        }

        /// <summary>
        /// Counts giants with health above 0; dead ones stay in the list until Giant.Advance
        /// removes them.
        /// </summary>
        public int NumOfAliveGiants()
        {
            int num = 0;
            foreach (Giant g in SimManager.instance.sim.simData.giants)
            {
                if (g.Health() > 0)
                {
                    num++;
                }
            }
            return num;
        }
    }
}
