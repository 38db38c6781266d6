/*
 * Holds the simulation state of one giant enemy and advances it each step. Advance dispatches by
 * type to a stomper, floater or spider routine; a worm has no case and does nothing. Stompers and
 * spiders spawn minor enemies on their tile and fight any units or attackable building that share
 * it, once per unit of accumulated time; otherwise they walk a ground path through MoveGroud.
 * Floaters drop bugmines on a random target in their area and fly an air path. Paths are walked
 * from the last index toward index 0, with progress counting fractional steps, and WorldPos turns
 * that state into a smoothed position.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Brinetor {
    [System.Serializable]
    public class Giant : ISavable {
        public enum Type { stomper, floater, spider, worm }
        public Type type;
        public Point point;
        public int ID;
        /// <summary>
        /// Starts from the blueprint hitpoints in the constructor. 0 means dead, and Hurt clamps it
        /// so it never goes negative.
        /// </summary>
        float _health = 0;

        /// <summary>
        /// Fraction of the way from the current waypoint to the next. A step is taken each time it
        /// reaches 1, and WorldPos interpolates with it.
        /// </summary>
        public float progress;
        /// <summary>
        /// Melee strike timer: it grows by stepTime while fighting, and a strike triggers at 1
        /// before it resets to 0. It is not cleared when a fight ends, so the next fight can strike
        /// sooner.
        /// </summary>
        float aim=0;

        /// <summary>
        /// Waypoints are consumed from the end: pathIndex starts at Count - 1 and counts down. Null
        /// means a new target must be searched for.
        /// </summary>
        public List<Point> path;
        public int pathIndex;
        /// <summary>
        /// Recomputed every step by the stomper and spider routines, and set by the floater when it
        /// drops bugmines. GiantObject reads it to pick attack animations, and clears it for
        /// floaters after firing the tentacle.
        /// </summary>
        [System.NonSerialized]
        public bool inFight = false;
        /// <summary>
        /// Time accumulated since health reached zero; Advance removes the giant once this exceeds
        /// 1000.
        /// </summary>
        [System.NonSerialized]
        float timeDead = 0;
        /// <summary>
        /// Takes starting health from the blueprint for its type. The ID comes from incrementing
        /// the simulation's lastUnitID counter before reading it.
        /// </summary>
        public Giant(Type type, Point point)
        {
            this.type = type;
            this.point = point;
            _health = EnemyManager.instance.giantsBlueprints[(int)type].hitpoints;
            SimManager.instance.sim.simData.lastUnitID++;
            ID = SimManager.instance.sim.simData.lastUnitID;
        }

        /// <summary>
        /// Countdown to the floater's next bugmine drop. Starting at 0 makes the first call with a
        /// positive stepTime drop at once; after that it is reset to a random 10 to 20.
        /// </summary>
        float flyerAttackTimer = 0;

        /// <summary>
        /// Tile of the last bugmine drop, or null when no target was picked; GiantObject aims the
        /// tentacle at it.
        /// </summary>
        [System.NonSerialized]
        public Point attackP;

        /// <summary>
        /// Radius passed to FindAttackPoint. Failed searches raise it by 100, up to
        /// maxAttackSearchRange.
        /// </summary>
        [System.NonSerialized]
        int attackSearchRange = 100;
        [System.NonSerialized]
        static int maxAttackSearchRange = 400;
        /// <summary>
        /// Consecutive failed ground searches; after more than 20, the giant removes itself.
        /// </summary>
        [System.NonSerialized]
        int vainAttempts = 0;
        #region interface

        /// <summary>
        /// Restores the non-serialized search radius and fight flag, so a loaded giant searches and
        /// fights from a fresh state.
        /// </summary>
        public void AfterLoad()
        {
            attackSearchRange = 100;
            inFight = false;
        }
        public void BeforeSave()
        {

        }
        #endregion

        public float Health()
        {
            return _health;
        }

        /// <summary>
        /// A giant already at zero health ignores further hits, so Die runs only on the hit that
        /// first takes health to zero or below. Example: health 5 and hurt 8 give -3, which is
        /// clamped to 0, and then Die runs.
        /// </summary>
        public void Hurt(float hurt)
        {
            if (_health == 0)
            {
                return;
            }
            _health -= hurt;
            if (_health <= 0)
            {
                _health = 0;
                Die();
            }
        }

        public void Die()
        {
            // Cancels bug attacks within radius 5 of the giant's tile and counts the kill by type;
            // worm has no achievement case.
            SimManager.instance.sim.horde.ClearBugAttacksAround(point, 5);
            SimManager.instance.sim.simData.giantsKilled[(int)type]++;
            switch (type)
            {
                case Brinetor.Giant.Type.stomper:
                    SteamIntegration.instance.UnlockAchievement("ACH_STOMPER");
                    break;
                case Brinetor.Giant.Type.floater:
                    SteamIntegration.instance.UnlockAchievement("ACH_FLOATER");
                    break;
                case Brinetor.Giant.Type.spider:
                    SteamIntegration.instance.UnlockAchievement("ACH_SPIDER");
                    break;
            }
        }

        public void Advance(float stepTime)
        {
            // Dead giants stay in the simulation's list and do nothing until timeDead exceeds
            // 1000; then they remove themselves.
            if (_health <= 0)
            {
                timeDead += stepTime;
                if (timeDead > 1000)
                {
                    SimManager.instance.sim.horde.giants.RemoveGiant(this);
                }
                return;
            }
            switch (type)
            {
                case Type.stomper:
                    AdvanceStomper(stepTime);
                    break;
                case Type.floater:
                    AdvanceFlyer(stepTime);
                    break;
                case Type.spider:
                    AdvanceSpider(stepTime);
                    break;
            }
        }

        /// <summary>
        /// Spawns crawlers, then either fights what shares its tile or walks on. The fight check
        /// runs every step, so inFight turns false as soon as nothing is left to attack.
        /// </summary>
        public void AdvanceStomper(float stepTime)
        {
            if (Health() == 0)
            {
                inFight = false;
                return;
            }
            EnemyBlueprint bp = EnemyManager.instance.giantsBlueprints[(int)type];
            // Crawlers spawn only while the tile holds fewer enemies than the blueprint allows, in
            // an amount proportional to stepTime.
            if (SimManager.instance.sim.horde.NumOfEnemies(point) < bp.maxEnemiesOnTile)
            {
                SimManager.instance.sim.horde.AddEnemy(point, Horde.EnemyType.crawler, bp.minSpawnRate * stepTime);
            }
            inFight = false;
            List<Unit> unitsInFight = new List<Unit>(UnitManager.instance.UnitsOnTile(point,true));

            Building bu = BuildingManager.instance.GetBuilding(point,true);
            // A building whose blueprint disables bug attacks is treated as absent, so it neither
            // starts a fight nor takes damage.
            if(bu!=null && !bu.GetBlueprint().bugsAtack)
            {
                bu = null;
            }

            if (unitsInFight.Count > 0 || bu!=null)
            {
                inFight = true;
            }
            if (inFight)
            {
                // Strikes once per accumulated unit of time. Every other fighting step returns
                // here without moving, so a fighting stomper stays on its tile.
                aim += stepTime;
                if (aim < 1f)
                {
                    return;
                }
                aim = 0;
                float damage = bp.DamageMelee();
                if (bu != null)
                {
                    // The building's share is its health plus one, halved when defenders are
                    // present, and never more than the strike. Example: strike 10, building health
                    // 7 and one defender with health 2. The share of 8 halves to 4, the defender
                    // takes 2, and the remaining 4 goes back to the still-standing building.
                    float d = bu.Health() + 1;
                    if (bu.constructors != null)
                    {
                        // Builders in the construct action count as defenders: they halve the
                        // building's share and can take the remaining damage.
                        foreach (Unit u in bu.constructors)
                        {
                            if (u.CurrentActionType() == Action.Type.construct)
                            {
                                unitsInFight.Add(u);
                            }
                        }
                    }
                    if(unitsInFight.Count > 0)
                    {
                        d *= 0.5f;
                    }
                    if(d > damage)
                    {
                        d = damage;
                    }
                    
                    bu.Damage(d);
                    damage -= d;
                }
                if (damage > 0)
                {
                    // Units are hurt in list order, each taking at most its current health, until
                    // the strike is used up.
                    for (int i = 0; i < unitsInFight.Count; i++)
                    {
                        float d = unitsInFight[i].Health();
                        if (d > damage)
                        {
                            d = damage;
                        }
                        unitsInFight[i].Hurt(d);
                        damage -= d;
                        if (damage <= 0)
                        {
                            break;
                        }
                    }
                }
                if(damage > 0)//if damage is still > 0
                {
                    // Leftover damage after all units goes only to a building that still has
                    // health.
                    if(bu != null)
                    {
                        if (bu.Health() > 0)
                        {
                            bu.Damage(damage);
                        }
                    }
                }
                return;
            }
            // Reached only when not fighting; target search and movement happen in MoveGroud.
            MoveGroud(stepTime);
        }

        public void AdvanceFlyer(float stepTime)
        {
            if (Health() == 0)
            {
                return;
            }
            EnemyBlueprint bp = EnemyManager.instance.giantsBlueprints[(int)type];
            flyerAttackTimer -= stepTime;
            // Every 10 to 20 time units, the floater picks a target in its own area. It takes a
            // random unit if there are more than 5, else a random building if there is more than
            // one, else a random house if there is more than one.
            if (flyerAttackTimer < 0)
            {
                flyerAttackTimer = SimRandom.Range(10f, 20f);
                Area a = SimManager.instance.sim.areas.GetAreaFromWorldPoint(point);
                if (a == null)
                {
                    return;
                }
                // Cleared first so that a failed pick leaves no stale target for GiantObject's
                // tentacle.
                attackP = null;
                if (a.units != null && a.units.Count > 5)
                {
                    attackP = a.units.ElementAt(SimRandom.Range(0, a.units.Count)).point;
                }
                if(attackP==null && a.buildings != null && a.buildings.Count > 1)//accept only one building in area
                {
                    attackP = a.buildings.ElementAt(SimRandom.Range(0, a.buildings.Count)).point;
                }
                if(attackP==null && a.houses != null && a.houses.Count > 1)//accept only one house in area
                {
                    attackP = a.houses.ElementAt(SimRandom.Range(0, a.houses.Count));
                }
                // Bugmines are placed only on ground-walkable tiles. Here inFight is a one-shot
                // signal that GiantObject consumes and resets.
                if (attackP != null && UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, attackP))
                {
                    SimManager.instance.sim.horde.AddEnemy(attackP, Horde.EnemyType.bugmine, SimRandom.Range(80, 100f));
                    inFight = true;
                }
            }
            // The floater hovers in place while units are within range 1 and its own tile is
            // ground-walkable.
            if (UnitManager.instance.UnitsInVicinity(point,1) && UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, point))
            {
                return;
            }
            if (path == null)
            {
                // Flies toward a target found within attackSearchRange, using an air pathfinder
                // limited to 2048. An empty path widens the radius by 100, capped at 400, but a
                // missing target does not; the radius is never lowered here.
                Point p = SimManager.instance.sim.horde.FindAttackPoint(point, attackSearchRange);
                if(p == null)
                {
                    return;
                }
                Pathfinder pathfinder = new Pathfinder(point,p, UnitBlueprint.MovementType.air, 2048);
                if (pathfinder.path.Count == 0)
                {
                    pathfinder = null;
                    attackSearchRange += 100;
                    if(attackSearchRange > maxAttackSearchRange)
                    {
                        attackSearchRange = maxAttackSearchRange;
                    }
                    return;
                }
                path = new List<Point>(pathfinder.path);
                pathfinder = null;
                pathIndex = path.Count - 1;
                progress = 0;
            }
            // Progress resets to 0 rather than carrying the remainder, so at most one tile is
            // stepped per call. Example: speed 0.5 with stepTime 1 takes two calls per tile.
            progress += stepTime * bp.speed;
            if (progress < 1)
            {
                return;
            }
            progress = 0;
            pathIndex--;
            // Once past index 0 the path is finished; clearing it makes the next call search for a
            // new target.
            if (pathIndex < 0)
            {
                path = null;
                return;
            }
            point = path[pathIndex];
        }

        /// <summary>
        /// Ground movement shared by stompers and spiders. It finds a target with FindAttackPoint,
        /// paths there with BugAttackPathfinder, then steps one waypoint per unit of progress and
        /// attacks around each new tile.
        /// </summary>
        void MoveGroud(float stepTime)
        {
            if (path == null)
            {
                Point p = SimManager.instance.sim.horde.FindAttackPoint(point, attackSearchRange);
                // A missing target and an empty path both count as vain attempts and widen the
                // radius by 100, up to 400. The 21st consecutive failure removes the giant from
                // the horde.
                if(p == null)
                {
                    attackSearchRange += 100;
                    if (attackSearchRange > maxAttackSearchRange)
                    {
                        attackSearchRange = maxAttackSearchRange;
                    }
                    vainAttempts++;
                    if(vainAttempts > 20)
                    {
                        SimManager.instance.sim.horde.giants.RemoveGiant(this);
                    }
                    return;
                }
                BugAttackPathfinder pathfinder = new BugAttackPathfinder(point, p, UnitBlueprint.MovementType.ground, 2048);
                if (pathfinder.path.Count == 0 )
                {
                    pathfinder = null;
                    attackSearchRange += 100;
                    if (attackSearchRange > maxAttackSearchRange)
                    {
                        attackSearchRange = maxAttackSearchRange;
                    }
                    vainAttempts++;
                    if (vainAttempts > 20)
                    {
                        SimManager.instance.sim.horde.giants.RemoveGiant(this);
                    }
                    return;
                }
                path = new List<Point>();
                for (int i = 0; i < pathfinder.path.Count; i++)
                {
                    path.Add(pathfinder.path[i]);
                }
                pathfinder = null;
                pathIndex = path.Count - 1;
                progress = 0;
                // After a success the radius drops to 0, so the next search starts from the
                // smallest radius and regrows by 100 per failure.
                vainAttempts = 0;
                attackSearchRange = 0;
            }
            progress += stepTime * EnemyManager.instance.giantsBlueprints[(int)type].speed;
            if (progress < 1)
            {
                return;
            }
            progress = 0;
            // pathIndex drops to Count - 2 and the last entry is removed below, so the list
            // shrinks as the giant walks and pathIndex ends at Count - 1. Example: 5 waypoints at
            // index 4 become 4 waypoints, with index 3 as the new tile.
            pathIndex--;

            if (pathIndex < 0)
            {
                path = null;
                return;
            }
            path.RemoveAt(path.Count - 1); // trim path bug path creates one beyond goal
            // A waypoint more than one diagonal step away (square distance over 2) gets a detour
            // path appended. Because the list is read from the end, the detour is walked first. If
            // no detour is found, the giant stays where it is for this step.
            if (Point.SquareDist(point, path[pathIndex]) > 2)
            {
                BugAttackPathfinder p = new BugAttackPathfinder(point, path[pathIndex], UnitBlueprint.MovementType.ground, 2048);
                if (p.path.Count == 0)
                {
                    p = null;
                    return;
                }
                path.AddRange(p.path);
                p = null;
                pathIndex = path.Count - 1;
                progress = 0;
            }
            point = path[pathIndex];
            // Each new tile clears bug attacks within radius 5 and triggers AttackStationary
            // there.
            SimManager.instance.sim.horde.ClearBugAttacksAround(point, 5);
            SimManager.instance.sim.horde.AttackStationary(point);
        }

        /// <summary>
        /// Same as AdvanceStomper, except that it spawns spitters instead of crawlers.
        /// </summary>
        public void AdvanceSpider(float stepTime)
        {
            if (Health() == 0)
            {
                inFight = false;
                return;
            }
            EnemyBlueprint bp = EnemyManager.instance.giantsBlueprints[(int)type];
            if (SimManager.instance.sim.horde.NumOfEnemies(point) < bp.maxEnemiesOnTile)
            {
                SimManager.instance.sim.horde.AddEnemy(point, Horde.EnemyType.spitter, bp.minSpawnRate * stepTime);
            }
            inFight = false;
            List<Unit> unitsInFight = new List<Unit>(UnitManager.instance.UnitsOnTile(point,true));

            Building bu = BuildingManager.instance.GetBuilding(point,true);
            if (bu != null && !bu.GetBlueprint().bugsAtack)
            {
                bu = null;
            }

            if (unitsInFight.Count > 0 || bu != null)
            {
                inFight = true;
            }
            if (inFight)
            {
                aim += stepTime;
                if (aim < 1f)
                {
                    return;
                }
                aim = 0;
                float damage = bp.DamageMelee();
                if (bu != null)
                {
                    float d = bu.Health() + 1;
                    if (bu.constructors != null)
                    {
                        foreach (Unit u in bu.constructors)
                        {
                            if (u.CurrentActionType() == Action.Type.construct)
                            {
                                unitsInFight.Add(u);
                            }
                        }
                    }
                    if (unitsInFight.Count > 0)
                    {
                        d *= 0.5f;
                    }
                    if (d > damage)
                    {
                        d = damage;
                    }

                    bu.Damage(d);
                    damage -= d;
                }
                if (damage > 0)
                {
                    for (int i = 0; i < unitsInFight.Count; i++)
                    {
                        float d = unitsInFight[i].Health();
                        if (d > damage)
                        {
                            d = damage;
                        }
                        unitsInFight[i].Hurt(d);
                        damage -= d;
                        if (damage <= 0)
                        {
                            break;
                        }
                    }
                }
                if (damage > 0)//if damage is still > 0
                {
                    if (bu != null)
                    {
                        if (bu.Health() > 0)
                        {
                            bu.Damage(damage);
                        }
                    }
                }
                return;
            }
            MoveGroud(stepTime);
        }

        /// <summary>
        /// Interpolates by progress from the current waypoint toward the next, plus Utils.halfVec.
        /// It falls back to the tile centre when fighting, with no path, at the final waypoint, or
        /// when the tile is more than one diagonal step from path[pathIndex]. Example: progress
        /// 0.25 gives a point a quarter of the way to the next waypoint.
        /// </summary>
        public Vector3 WorldPos()
        {
            if (inFight || path == null || pathIndex < 1 || Point.SquareDist(point, path[pathIndex]) > 2)
            {
                return new Vector3(point.x + 0.5f, 0, point.y + 0.5f);
            }
            Vector3 a = Grid.PointToVec3(path[pathIndex]);
            Vector3 b = Grid.PointToVec3(path[pathIndex - 1]);
            return a + (b - a) * progress + Utils.halfVec;
        }
    }
}
