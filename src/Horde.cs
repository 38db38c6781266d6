/*
 * Simulates bugs as fractional counts per enemy type on each grid tile, stored in
 * sim.simData.enemies, and advances them once per simulation step. Advance first spawns bugs and
 * giants and merges bugs queued by AddEnemy. It then lets Strategize create and prune bug attacks,
 * advances attacks and giants, and has every occupied tile strike nearby targets and spread bugs
 * to neighbours. Moves and bugmine losses found while the enemy dictionary is being enumerated are
 * buffered in changes and applied only after that loop. Damage queued in killNuke is applied last,
 * and the public query helpers count bugs at or around points.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Brinetor {
    /// <summary>
    /// Holds the bug simulation logic and scratch buffers; the per-tile counts themselves live in
    /// sim.simData, each an array indexed by (int)EnemyType.
    /// </summary>
    public class Horde {
        /// <summary>
        /// In MoveToTile, a stack smaller than this does not follow a bug-attack flood into a tile
        /// that has no bugs of its type.
        /// </summary>
        public static float minEnemyMoveThreshold = 20;
        public static float minTimeToNextMoveAttack = 60f;
        public static float maxTimeToNextMoveAttack = 120f;
        Sim sim;
        /// <summary>
        /// bugActivityDist is the number of Onions.onions rings that SpawnBugs walks around each
        /// active area.
        /// </summary>
        [System.NonSerialized]
        static int bugActivityDist = 13;
        /// <summary>
        /// The values double as indexes into per-tile count arrays, blueprints and bugsKilled, so
        /// their order must match those arrays.
        /// </summary>
        public enum EnemyType { crawler, spitter, bugmine };
        public Giants giants;

        /// <summary>
        /// Per-tile deltas gathered by AdvanceEnemy and AttackMelee during the enemy loop. Advance
        /// applies them after the loop and then clears them, so AddOrRemoveEnemy never adds or
        /// removes keys while enemies is being enumerated.
        /// </summary>
        public Dictionary<Point, float[]> changes = new Dictionary<Point, float[]>();
        /// <summary>
        /// Created lazily by AddEnemy and merged at the start of the next Advance. The total
        /// overload of NumOfEnemies also counts it, so queued bugs are visible before that merge.
        /// </summary>
        Dictionary<Point, float[]> additions;
        /// <summary>
        /// around4 and around4amounts are parallel lists of candidate destination tiles and their
        /// weights. MoveToTile refills them for each enemy type, and they can hold up to eight
        /// entries.
        /// </summary>
        List<Point> around4 = new List<Point>();
        List<float> around4amounts = new List<float>();
        /// <summary>
        /// Slots 0 to 7 hold the eight neighbours and slot 8 holds the tile itself; AttackMelee
        /// relies on points[8] being the centre tile.
        /// </summary>
        Point[] dirs = new Point[9];
        /// <summary>
        /// Reusable target lists for AttackMelee, cleared at the start of each call.
        /// </summary>
        List<House> houseAttacks = new List<House>();
        List<Building> buildingAttacks = new List<Building>();
        List<Unit> unitAttacks = new List<Unit>();

        List<Point> toRemove = new List<Point>();
        /// <summary>
        /// Countdown used by Strategize before it looks for a new moving attack; it is reset to 3
        /// whenever it drops below zero.
        /// </summary>
        public float timeToNextMoveAttack;
        /// <summary>
        /// Round-robin cursor over activeAreas that SpawnBugs moves downward, wrapping to the last
        /// index.
        /// </summary>
        int lastpawnIndex;

        /// <summary>
        /// nextNewGiant is the giant type SpawnGiants will try next, cycling through
        /// giantsBlueprints, and nextGiantTimer is the countdown between spawn attempts.
        /// </summary>
        Giant.Type nextNewGiant;
        float nextGiantTimer;

        /// <summary>
        /// Damage queued per point that KillNuke applies through InflictDamage at the end of
        /// Advance.
        /// </summary>
        public Dictionary<Point, float> killNuke = new Dictionary<Point, float>();

        public Horde(Sim sim) {
            this.sim = sim;
            this.giants = new Giants();
        }

        public void Advance(float stepTime, SimData data) {
            SpawnBugs(stepTime);
            SpawnGiants(stepTime);

            // Queued bugs are merged before the empty-map check below, so bugs added to an
            // otherwise empty map still appear this step.
            if (additions != null && additions.Count > 0) {
                foreach (var pair in additions) {
                    AddOrRemoveEnemy(pair.Key, pair.Value);
                }

                additions.Clear();
            }

            // With no bugs and no giants there is nothing to strategize or move. Spawning has
            // already run, and KillNuke is skipped, so queued damage stays queued.
            if (data.enemies.Count == 0 && data.giants.Count == 0) {
                return;
            }

            Strategize(stepTime);

            // Backward iteration means that if an item is removed during its own Advance, the
            // remaining items are still visited.
            for (int i = data.bugAttacks.Count - 1; i >= 0; i--) {
                data.bugAttacks[i].Advance(stepTime);
            }

            for (int i = data.giants.Count - 1; i >= 0; i--) {
                data.giants[i].Advance(stepTime);
            }

            // AdvanceEnemy only edits array elements and the changes buffer, never the keys of
            // enemies, which keeps this enumeration valid.
            foreach (var pair in data.enemies) {
                AdvanceEnemy(pair.Key, pair.Value, stepTime);
            }

            // AddOrRemoveEnemy clamps each type at zero and drops tiles that end up empty, so
            // moves recorded from several source tiles combine here.
            foreach (var pair in changes) {
                AddOrRemoveEnemy(pair.Key, pair.Value);
            }
            changes.Clear();

            // Queued damage is applied after movement, so it hits the counts as they stand at the
            // end of the step.
            KillNuke();
        }

        /// <summary>
        /// Reads only committed counts; bugs still waiting in additions are not included, unlike
        /// the total overload below.
        /// </summary>
        public float NumOfEnemies(Point point, EnemyType enemyType) {
            if (!sim.simData.enemies.ContainsKey(point)) {
                return 0;
            } else {
                return sim.simData.enemies[point][(int)enemyType];
            }
        }

        public float NumOfEnemies(Point point, int enemyType) {
            if (!sim.simData.enemies.ContainsKey(point)) {
                return 0;
            } else {
                return sim.simData.enemies[point][enemyType];
            }
        }

        /// <summary>
        /// Sums all types from committed counts plus queued additions, so a tile whose only bugs
        /// are queued still counts as occupied.
        /// </summary>
        public float NumOfEnemies(Point point) {
            float num = 0f;
            if (sim.simData.enemies.TryGetValue(point, out var value)) {
                for (int i = 0; i < EnemyManager.numOfEnemyTypes; i++) {
                    num += value[i];
                }
            }
            if (sim.horde.additions != null && sim.horde.additions.TryGetValue(point, out value)) {
                for (int j = 0; j < EnemyManager.numOfEnemyTypes; j++) {
                    num += value[j];
                }
            }
            return num;
        }

        public bool EnemyPresent(Point point) {
            if (point == null) {
                return false;
            }

            return NumOfEnemies(point) > 0;
        }

        /// <summary>
        /// Checks the 3×3 block including the centre. The threshold here is more than 1 bug or hive
        /// value, so a tile holding only 0.8 bugs does not count, although EnemyPresent would
        /// report it.
        /// </summary>
        public bool EnemyPresentAround(Point point) {
            if (point == null) {
                return false;
            }

            for (int i = -1; i < 2; i++) {
                for (int j = -1; j < 2; j++) {
                    Point pp = point + new Point(i, j);
                    if (sim.horde.NumOfEnemies(pp) > 1 || SimManager.instance.sim.hive.HiveValue(pp) > 1) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks a (2·range+1)² square with the same threshold of more than 1. For example, range
        /// 2 scans 25 tiles and range 0 scans only the centre; a negative range scans nothing and
        /// returns false.
        /// </summary>
        public bool EnemyPresentAround(Point point, int range) {
            if (point == null) {
                return false;
            }

            for (int i = -range; i <= range; i++) {
                for (int j = -range; j <= range; j++) {
                    Point pp = point + new Point(i, j);
                    if (sim.horde.NumOfEnemies(pp) > 1 || SimManager.instance.sim.hive.HiveValue(pp) > 1) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike EnemyPresentAround, any positive bug count or hive value qualifies. The centre
        /// tile is included, and a null point gives an empty array.
        /// </summary>
        public Point[] EnemiesAround(Point point) {
            List<Point> points = new List<Point>();
            if (point == null) {
                return points.ToArray();
            }

            for (int i = -1; i < 2; i++) {
                for (int j = -1; j < 2; j++) {
                    Point pp = point + new Point(i, j);
                    if (sim.horde.NumOfEnemies(pp) > 0 || SimManager.instance.sim.hive.HiveValue(pp) > 0) {
                        points.Add(pp);
                    }
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// Handles one occupied tile for this step: it attacks first, and then, if no melee target
        /// was adjacent, spreads each enemy type toward weighted neighbours through the changes
        /// buffer.
        /// </summary>
        void AdvanceEnemy(Point point, float[] values, float stepTime) {
            // Neighbour lookups can yield null entries, and both MoveToTile and AttackMelee skip
            // those.
            dirs[0] = Grid.N_Point(point);
            dirs[1] = Grid.E_Point(point);
            dirs[2] = Grid.S_Point(point);
            dirs[3] = Grid.W_Point(point);
            dirs[4] = Grid.NE_Point(point);
            dirs[5] = Grid.NW_Point(point);
            dirs[6] = Grid.SE_Point(point);
            dirs[7] = Grid.SW_Point(point);
            dirs[8] = point;

            // Ranged attacks fire whether or not melee happened. Only melee stops movement, and
            // AttackMelee returns true whenever any target is adjacent, even if nothing on this
            // tile deals damage.
            bool anyMeleeAttack = AttackMelee(dirs, values, stepTime);
            AttackRanged(point, values, stepTime);

            if (anyMeleeAttack) {
                return;
            }

            // moveFlood becomes this tile's flood cost from the nearest bug attack, or stays -1
            // with no flood when no attack reaches the tile.
            float moveFlood = -1;
            BloodPathfinder floodMoveToEnemies = null;
            BugAttack nearestBugAttack = NearestBugAttack(point, out moveFlood);
            if (nearestBugAttack != null) {
                floodMoveToEnemies = nearestBugAttack.flood;
            }

            // num starts equal to values[enemy] and is then used as a budget that each outflow
            // below draws down.
            for (int enemy = 0; enemy < values.Length; enemy++) {
                float num = NumOfEnemies(point, enemy);
                if (num == 0) {
                    continue;
                }

                around4.Clear();
                around4amounts.Clear();
                // Only the eight neighbours are candidates; the tile itself in dirs[8] is never a
                // destination.
                MoveToTile(dirs[0], enemy, values[enemy], floodMoveToEnemies, moveFlood);
                MoveToTile(dirs[1], enemy, values[enemy], floodMoveToEnemies, moveFlood);
                MoveToTile(dirs[2], enemy, values[enemy], floodMoveToEnemies, moveFlood);
                MoveToTile(dirs[3], enemy, values[enemy], floodMoveToEnemies, moveFlood);
                MoveToTile(dirs[4], enemy, values[enemy], floodMoveToEnemies, moveFlood);
                MoveToTile(dirs[5], enemy, values[enemy], floodMoveToEnemies, moveFlood);
                MoveToTile(dirs[6], enemy, values[enemy], floodMoveToEnemies, moveFlood);
                MoveToTile(dirs[7], enemy, values[enemy], floodMoveToEnemies, moveFlood);

                if (around4.Count == 0) {
                    continue;
                }

                float sumAmount = 0;
                foreach (var item in around4amounts) {
                    sumAmount += item;
                }

                // Total outflow is count × speed × stepTime, shared in proportion to the weights.
                // For example, 50 crawlers with speed 0.2 and step 0.1 give 1.0 to move; weights
                // 0.1 and 0.3 sum to 0.4, so totalMove is 2.5 and the moves are 0.25 and 0.75.
                // Every weight MoveToTile records is at least 0.01, so sumAmount is never zero
                // here.
                float totalMove = values[enemy] * EnemyManager.instance.blueprints[enemy].speed * stepTime / sumAmount;
                for (int j = 0; j < around4.Count; j++) {
                    float m = totalMove * around4amounts[j];
                    // Once the remaining budget would reach zero or less, that move and every
                    // later candidate for this type are skipped.
                    num -= m;
                    if (num <= 0) {
                        break;
                    }

                    // Deltas accumulate on both the source and the destination, because several
                    // tiles may move bugs into the same destination in one step.
                    if (!changes.ContainsKey(point)) {
                        changes.Add(point, new float[EnemyManager.numOfEnemyTypes]);
                    }
                    changes[point][enemy] -= m;

                    if (!changes.ContainsKey(around4[j])) {
                        changes.Add(around4[j], new float[EnemyManager.numOfEnemyTypes]);
                    }
                    changes[around4[j]][enemy] += m;
                }
            }
        }

        /// <summary>
        /// Weighs one neighbour as a destination for one enemy type. A tile qualifies either by
        /// lying no farther along the attack flood than the current tile, or as an overflow outlet
        /// when the current tile is at its cap. Qualifying tiles are appended to around4 and
        /// around4amounts.
        /// </summary>
        void MoveToTile(Point moveTo, int enemyIndex, float enemyCount, BloodPathfinder floodAttack, float moveFlood) {
            if (moveTo != null && CanMoveTo(moveTo, enemyIndex)) {
                bool flag = false;
                float amount = 0;
                var enemyValues = NumOfEnemies(moveTo, enemyIndex);
                bool useFloodMove = floodAttack != null;
                // Stacks under minEnemyMoveThreshold do not spread into tiles that have no bugs of
                // this type by following the flood.
                if (enemyValues == 0 && enemyCount < minEnemyMoveThreshold) {
                    useFloodMove = false;
                }
                // The flood is not followed into a tile that would exceed the cap when combined if
                // the moving stack is smaller than the stack already there.
                if (((enemyValues + enemyCount) > EnemyManager.instance.blueprints[enemyIndex].maxEnemiesOnTile) && enemyCount < enemyValues) {
                    useFloodMove = false;
                }
                // Following the flood requires the destination to be in that attack's flood and to
                // cost no more than the current tile, so bugs move level with or toward lower
                // cost.
                if (useFloodMove && floodAttack.costSoFar.TryGetValue(moveTo, out var value) && moveFlood - value >= 0) {
                    flag = true;
                    // Stacks under 2 get weight 0.75. Larger stacks get 1% of their count clamped
                    // to 0.01–0.1; for example, 5 bugs give 0.05 and 30 bugs give 0.1.
                    if (enemyCount < 2) {
                        amount += 0.75f;
                    } else {
                        amount += Mathf.Clamp(enemyCount * 0.01f, 0.01f, 0.1f);
                    }
                }
                // A stack at or over its tile cap adds weight 0.1 toward neighbours holding fewer
                // bugs of the type, on top of any flood weight.
                if (enemyCount >= EnemyManager.instance.blueprints[enemyIndex].maxEnemiesOnTile && enemyValues < enemyCount) {
                    flag = true;
                    amount += 0.1f;
                }
                if (flag) {
                    around4.Add(moveTo);
                    around4amounts.Add(amount);
                }
            }
        }

        /// <summary>
        /// Collects targets on all nine tiles and splits this tile's melee and bugmine damage
        /// evenly among them. It returns whether any target was found.
        /// </summary>
        bool AttackMelee(Point[] points, float[] values, float stepTime) {
            float meleeDamage = 0;
            if (values[(int)EnemyType.crawler] > 0) {
                // Crawler melee scales with count, blueprint melee damage and step time; bugmine
                // explosion is count × step time, and the blueprint explosion multiplier is
                // applied per target below.
                meleeDamage = values[(int)EnemyType.crawler] * EnemyManager.instance.blueprints[(int)EnemyType.crawler].DamageMelee() * stepTime;
            }

            float explosionDamage = 0;
            if (values[(int)EnemyType.bugmine] > 0) {
                explosionDamage = values[(int)EnemyType.bugmine] * stepTime;
            }

            houseAttacks.Clear();
            buildingAttacks.Clear();
            unitAttacks.Clear();

            // Targets are houses with liberation above 0, living buildings whose blueprint has
            // bugsAtack set, and every unit returned for the tile.
            for (int i = 0; i < points.Length; i++) {
                if (points[i] == null) {
                    continue;
                }

                House h = BuildingManager.instance.GetHouse(points[i]);
                if (h != null && h.liberation > 0) {
                    houseAttacks.Add(h);
                }

                Building b = BuildingManager.instance.GetBuilding(points[i], true);
                if (b != null && b.Health() > 0 && b.GetBlueprint().bugsAtack) {
                    buildingAttacks.Add(b);
                }

                Unit[] units = sim.areas.FindUnitsOnPoint(points[i]);
                unitAttacks.AddRange(units);
            }

            var numOfTargets = houseAttacks.Count + buildingAttacks.Count + unitAttacks.Count;
            // Returning false here is what lets AdvanceEnemy move the bugs.
            if (numOfTargets == 0) {
                return false;
            }

            // Targets are adjacent but this tile has no crawlers or bugmines, for example spitters
            // only, so the tile still holds its position.
            if (meleeDamage == 0 && explosionDamage == 0) {
                return true;
            }

            // For example, 10 crawlers dealing 2 melee damage each over a 0.1 step give 2 damage;
            // with 4 targets each receives 0.5.
            meleeDamage /= numOfTargets;
            explosionDamage /= numOfTargets;

            foreach (var house in houseAttacks) {
                if (meleeDamage > 0.0f) {
                    house.Damage(meleeDamage);
                }
                if (explosionDamage > 0.0f) {
                    house.Damage(explosionDamage * EnemyManager.instance.blueprints[(int)EnemyType.bugmine].DamageExplosion());

                    // Bugmines are spent by exploding. The delta is assigned rather than added, so
                    // however many targets are hit, the tile records a single loss of
                    // explosionDamage bugmines.
                    if (!changes.ContainsKey(points[8])) {
                        changes.Add(points[8], new float[EnemyManager.numOfEnemyTypes]);
                    }
                    changes[points[8]][(int)EnemyType.bugmine] = -explosionDamage;
                }
            }

            foreach (var building in buildingAttacks) {
                if (meleeDamage > 0.0f) {
                    building.Damage(meleeDamage);
                }
                if (explosionDamage > 0.0f) {
                    building.Damage(explosionDamage * EnemyManager.instance.blueprints[(int)EnemyType.bugmine].DamageExplosion());

                    if (!changes.ContainsKey(points[8])) {
                        changes.Add(points[8], new float[EnemyManager.numOfEnemyTypes]);
                    }
                    changes[points[8]][(int)EnemyType.bugmine] = -explosionDamage;
                }
            }

            foreach (var unit in unitAttacks) {
                if (meleeDamage > 0.0f) {
                    unit.Hurt(meleeDamage);
                }
                if (explosionDamage > 0.0f) {
                    unit.Hurt(explosionDamage * EnemyManager.instance.blueprints[(int)EnemyType.bugmine].DamageExplosion());

                    if (!changes.ContainsKey(points[8])) {
                        changes.Add(points[8], new float[EnemyManager.numOfEnemyTypes]);
                    }
                    changes[points[8]][(int)EnemyType.bugmine] = -explosionDamage;
                }
            }

            return true;
        }

        /// <summary>
        /// For each present type with ranged damage, it hits everything within that type's fire
        /// range. It returns whether any type found a target.
        /// </summary>
        bool AttackRanged(Point point, float[] values, float stepTime) {
            bool attackedSomething = false;

            bool anyRanged = false;
            // This pre-scan skips the range queries entirely when no present type can shoot.
            for (int i = 0; i < values.Length; i++) {
                if (values[i] > 0) {
                    if (EnemyManager.instance.blueprints[i].DamageRanged() > 0) {
                        anyRanged = true;
                        break;
                    }
                }
            }

            if (anyRanged) {
                for (int i = 0; i < values.Length; i++) {
                    if (values[i] > 0) {
                        if (EnemyManager.instance.blueprints[i].DamageRanged() > 0) {
                            // The fire range is floored to whole tiles before the unit, building
                            // and house searches.
                            int range = Mathf.FloorToInt(EnemyManager.instance.blueprints[i].fireRange);
                            Unit[] units = sim.areas.FindUnitsInRange(point, range);
                            Building[] buildings = BuildingManager.instance.FindBuildingsForBugAttackInRange(point, range);
                            House[] houses = BuildingManager.instance.FindHousesInRange(point, range, true);

                            if (units.Length > 0 || buildings.Length > 0 || houses.Length > 0) {
                                attackedSomething = true;
                                // Each ranged type's damage over the step is divided over every
                                // unit, building and house within its floored fire range.
                                float damage = values[i] * EnemyManager.instance.blueprints[i].DamageRanged() * stepTime / (units.Length + buildings.Length + houses.Length);

                                foreach (var unit in units) {
                                    unit.Hurt(damage);
                                }

                                foreach (var building in buildings) {
                                    building.Damage(damage);
                                }

                                foreach (var house in houses) {
                                    house.Damage(damage);
                                }
                            }
                        }
                    }
                }
            }

            return attackedSomething;
        }

        /// <summary>
        /// Decides whether bugs of a type may step onto a tile. Roads that are not walls, fields
        /// and bridges that are not closed pass immediately, skipping the tile and house checks
        /// below. Any other building blocks unless its health is at or below 0.
        /// </summary>
        bool CanMoveTo(Point point, int enemyType) {
            Building building = BuildingManager.instance.GetBuilding(point, false);
            if (building != null) {
                var bp = building.GetBlueprint();
                bool blocking = false;
                if (bp.functionRoad && !bp.functionWall) {
                    return true;
                }

                if (bp.functionField) {
                    return true;
                }

                if (bp.functionBridge && building.status != Building.Status.closed) {
                    return true;
                }

                if (building.Health() <= 0) {
                    blocking = true;
                }

                if (!blocking) {
                    return false;
                }
            }

            // With no building, or a destroyed one, the blueprint's tile rules and liberated
            // houses still apply.
            if (!EnemyManager.instance.blueprints[enemyType].IsAlowedOnTile(point)) {
                return false;
            }

            House house = BuildingManager.instance.GetHouse(point);
            if (house != null && house.liberation > 0) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Splits damage evenly across the "values" present on the tile: each enemy type with a
        /// count, the hive and a giant. For example, damage 9 on 10 crawlers, 1 spitter and a giant
        /// gives 3 each: crawlers drop to 7, the spitter dies with only 1 absorbed, and the giant
        /// then takes 9 − 4 = 5. The hive and the giant each receive the full leftover rather than
        /// a share of it.
        /// </summary>
        public void InflictDamage(Point point, float damage) {
            float numOfValues = 0;
            if (sim.simData.enemies.ContainsKey(point)) {
                for (int i = 0; i < EnemyManager.numOfEnemyTypes; i++) {
                    if (sim.simData.enemies[point][i] > 0) {
                        numOfValues++;
                    }
                }
            }
            var hive = SimManager.instance.sim.hive.HiveValue(point);
            if (hive > 0) {
                numOfValues++;
            }
            Giant giant = SimManager.instance.sim.horde.giants.GetGiant(point);
            if (giant != null) {
                numOfValues++;
            }

            if (numOfValues == 0) {
                return;
            }

            // numOfValues is at least 1 here, so the division is defined.
            float averageDamage = damage / numOfValues;
            float totalDamage = 0;
            if (sim.simData.enemies.ContainsKey(point)) {
                for (int i = 0; i < EnemyManager.numOfEnemyTypes; i++) {
                    var enemies = sim.simData.enemies[point][i];
                    // Each type loses at most its own count, and the kill tally and platform
                    // statistic are credited with exactly the bugs removed.
                    if (enemies != 0) {
                        if (enemies > averageDamage) {
                            enemies -= averageDamage;
                            sim.simData.bugsKilled[i] += averageDamage;
                            SteamIntegration.instance.AddBugsKilled(averageDamage);
                            totalDamage += averageDamage;
                        } else {
                            sim.simData.bugsKilled[i] += enemies;
                            SteamIntegration.instance.AddBugsKilled(enemies);
                            totalDamage += enemies;
                            enemies = 0;
                        }

                        if (enemies < 0) {
                            enemies = 0;
                        }
                        // Counts are written directly and a tile emptied here is left in the
                        // dictionary; AddOrRemoveEnemy or Cleanup removes such tiles later.
                        sim.simData.enemies[point][i] = enemies;
                    }
                }
            }

            if (hive > 0) {
                SimManager.instance.sim.hive.Hurt(point, damage - totalDamage);
            }

            if (giant != null) {
                giant.Hurt(damage - totalDamage);
            }
        }

        /// <summary>
        /// Queues bugs for the next Advance instead of editing enemies directly, and repeated calls
        /// for a point accumulate.
        /// </summary>
        public void AddEnemy(Point point, EnemyType enemyType, float amount) {
            if (additions == null) {
                additions = new Dictionary<Point, float[]>();
            }

            if (!additions.ContainsKey(point)) {
                additions.Add(point, new float[EnemyManager.numOfEnemyTypes]);
            }

            additions[point][(int)enemyType] += amount;
        }

        /// <summary>
        /// A new tile is created and registered with the areas only for a positive amount. On an
        /// existing tile the count is clamped at zero, but the tile is not removed even if every
        /// type reaches zero.
        /// </summary>
        public void AddOrRemoveEnemy(Point point, EnemyType enemyType, float amount) {
            if (!sim.simData.enemies.ContainsKey(point)) {
                if (amount <= 0) {
                    return;
                }
                sim.simData.enemies.Add(point, new float[EnemyManager.numOfEnemyTypes]);
                sim.simData.enemies[point][(int)enemyType] = amount;
                sim.areas.RegisterEnemy(point);
                return;
            }

            float total = sim.simData.enemies[point][(int)enemyType];
            total += amount;
            if (total < 0) {
                total = 0;
            }
            sim.simData.enemies[point][(int)enemyType] = total;
        }

        /// <summary>
        /// Applies a whole per-type delta array. A missing tile is created only if some entry is
        /// positive, and non-positive entries are ignored for it. An existing tile has each type
        /// clamped at zero and is removed and unregistered once no type remains above zero.
        /// </summary>
        public void AddOrRemoveEnemy(Point point, float[] amounts) {
            if (!sim.simData.enemies.ContainsKey(point)) {
                bool empty = true;
                for (int i = 0; i < amounts.Length; i++) {
                    if (amounts[i] > 0) {
                        empty = false;
                        break;
                    }
                }

                if (empty) {
                    Debug.Log("attempting to add minus or zero bugs");
                    return;
                }

                sim.simData.enemies.Add(point, new float[EnemyManager.numOfEnemyTypes]);
                for (int i = 0; i < amounts.Length; i++) {
                    if (amounts[i] > 0) {
                        sim.simData.enemies[point][i] = amounts[i];
                    }
                }
                sim.areas.RegisterEnemy(point);
                return;
            }

            for (int i = 0; i < amounts.Length; i++) {
                if (amounts[i] != 0) {
                    float total = sim.simData.enemies[point][i];
                    total += amounts[i];
                    if (total <= 0) {
                        total = 0;
                    }
                    sim.simData.enemies[point][i] = total;
                }
            }

            bool remove = true;
            for (int i = 0; i < EnemyManager.numOfEnemyTypes; i++) {
                if (sim.simData.enemies[point][i] > 0) {
                    remove = false;
                    break;
                }
            }

            if (remove) {
                sim.simData.enemies.Remove(point);
                sim.areas.UnRegisterEnemy(point);
            }
        }

        /// <summary>
        /// Drops the tile and its area registration whatever counts it holds.
        /// </summary>
        public void NullEnemyPresenece(Point point) {
            sim.simData.enemies.Remove(point);
            sim.areas.UnRegisterEnemy(point);
        }

        /// <summary>
        /// Removes every tile on which each type is below 1, sweeping up fractional remnants; a
        /// tile holding [0.6, 0.3, 0] is removed. Keys are gathered first because removing them
        /// during the foreach would break the enumeration.
        /// </summary>
        public void Cleanup() {
            toRemove.Clear();
            foreach (var pair in sim.simData.enemies) {
                bool removeThis = true;
                for (int i = 0; i < EnemyManager.numOfEnemyTypes; i++) {
                    if (pair.Value[i] >= 1) {
                        removeThis = false;
                        break;
                    }
                }

                if (removeThis) {
                    toRemove.Add(pair.Key);
                }
            }

            foreach (var item in toRemove) {
                NullEnemyPresenece(item);
            }
            toRemove.Clear();
        }

        /// <summary>
        /// Restores state after loading: it creates spawnedAreas when it is null and re-registers
        /// each enemy tile with the areas.
        /// </summary>
        public void AfterLoad() {
            if (SimManager.instance.sim.simData.spawnedAreas == null) {
                SimManager.instance.sim.simData.spawnedAreas = new List<AreaPoint>();
            }

            foreach (var item in sim.simData.enemies) {
                sim.areas.RegisterEnemy(item.Key);
                sim.areas.GetAreaFromWorldPoint(item.Key);
            }

            foreach (var item in sim.simData.giants) {
                item.AfterLoad();
            }
            foreach (var item in sim.simData.bugAttacks) {
                item.AfterLoad();
            }

            // A bugsKilled array whose length does not match the number of types is replaced by a
            // zeroed one, so indexing by type stays in bounds.
            if (SimManager.instance.sim.simData.bugsKilled.Length != EnemyManager.numOfEnemyTypes) {
                SimManager.instance.sim.simData.bugsKilled = new float[EnemyManager.numOfEnemyTypes];
            }
        }

        /// <summary>
        /// A stationary attack is a BugAttack whose start and target are the same point.
        /// </summary>
        public void AttackStationary(Point point) {
            BugAttack attack = new BugAttack(point, point);
            sim.simData.bugAttacks.Add(attack);
        }

        public void AttackMoving(Point from, Point to) {
            BugAttack attack = new BugAttack(from, to);
            sim.simData.bugAttacks.Add(attack);
        }

        /// <summary>
        /// Picks a random target near fromPoint: living buildings not in bugsDontAttackBuildings,
        /// living units on ground-passable tiles, and liberated houses, each strictly closer than
        /// maxRange. Areas are sampled every areaSize over a box widened by one area on each side,
        /// so areas only partly inside the range are still visited. It returns null when no target
        /// is found.
        /// </summary>
        public Point FindAttackPoint(Point fromPoint, int maxRange) {
            List<Point> points = new List<Point>();

            for (int i = fromPoint.x - maxRange - Area.areaSize; i <= fromPoint.x + maxRange + Area.areaSize; i += Area.areaSize) {
                for (int j = fromPoint.y - maxRange - Area.areaSize; j <= fromPoint.y + maxRange + Area.areaSize; j += Area.areaSize) {
                    Area area = sim.areas.GetAreaFromWorldPoint(new Brinetor.Point(i, j));
                    if (area == null) {
                        continue;
                    }

                    if (area.buildings != null) {
                        for (int k = area.buildings.Count - 1; k >= 0; k--) {
                            var building = area.buildings[k];
                            if (building.Health() > 0 && !EnemyManager.instance.bugsDontAttackBuildings.Contains(building.type)) {
                                if (Point.Distance(fromPoint, building.point) < maxRange) {
                                    points.Add(building.point);
                                }
                            }
                        }
                    }

                    if (area.units != null) {
                        for (int k = area.units.Count - 1; k >= 0; k--) {
                            var unit = area.units[k];
                            if (unit.Health() > 0 && !points.Contains(unit.point) && UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, unit.point)) {
                                if (Point.Distance(fromPoint, unit.point) < maxRange) {
                                    points.Add(unit.point);
                                }
                            }
                        }
                    }

                    if (area.houses != null) {
                        for (int k = area.houses.Count - 1; k >= 0; k--) {
                            var point = area.houses[k];
                            var l = BuildingManager.instance.Liberation(point);
                            if (l > 0) {
                                if (Point.Distance(fromPoint, point) < maxRange) {
                                    points.Add(point);
                                }
                            }
                        }
                    }
                }
            }

            if (points.Count == 0) {
                return null;
            }

            return points[SimRandom.Range(0, points.Count)];
        }

        /// <summary>
        /// For every sampled area that has bugs, houses and a ground meeting point, one random
        /// house is gathered, and one of those houses is returned at random, or null. No distance
        /// check is made beyond the sampled box.
        /// </summary>
        public Point FindAttackMovePointFrom(Point toPoint, int maxRange) {
            List<Point> points = new List<Point>();
            for (int i = toPoint.x - maxRange - Area.areaSize; i <= toPoint.x + maxRange + Area.areaSize; i += Area.areaSize) {
                for (int j = toPoint.y - maxRange - Area.areaSize; j <= toPoint.y + maxRange + Area.areaSize; j += Area.areaSize) {
                    Area area = sim.areas.GetAreaFromWorldPoint(new Point(i, j));
                    if (area != null) {
                        if (area.enemies != null && area.enemies.Count > 0) {
                            if (area.houses != null && area.houses.Count > 0 && area.groundMeeting != null) {
                                points.Add(area.houses[SimRandom.Range(0, area.houses.Count)]);
                            }
                        }
                    }
                }
            }

            if (points.Count == 0) {
                return null;
            }

            return points[SimRandom.Range(0, points.Count)];
        }

        /// <summary>
        /// Returns the nearest live building with bugsAtack set or liberated house. maxRange is
        /// compared with the squared distance, so FindMoveAttack's 500 means a radius of about 22.4
        /// tiles, while the box scan still spans maxRange tiles.
        /// </summary>
        public Point FindMoveAttackPoint(Point fromPoint, int maxRange) {
            Point nearestPoint = null;
            int minDist = 1000000;

            for (int i = fromPoint.x - maxRange - Area.areaSize; i <= fromPoint.x + maxRange + Area.areaSize; i += Area.areaSize) {
                for (int j = fromPoint.y - maxRange - Area.areaSize; j <= fromPoint.y + maxRange + Area.areaSize; j += Area.areaSize) {
                    Area area = sim.areas.GetAreaFromWorldPoint(new Point(i, j));
                    if (area != null) {
                        if (area.buildings != null) {
                            for (int k = area.buildings.Count - 1; k >= 0; k--) {
                                var building = area.buildings[k];
                                if (building.Health() != 0) {
                                    if (building.GetBlueprint().bugsAtack) {
                                        int dist = Point.SquareDist(fromPoint, building.point);
                                        if (dist < maxRange && dist < minDist) {
                                            minDist = dist;
                                            nearestPoint = building.point;
                                        }
                                    }
                                }
                            }
                        }

                        if (area.houses != null) {
                            for (int k = area.houses.Count - 1; k >= 0; k--) {
                                var point = area.houses[k];
                                var l = BuildingManager.instance.Liberation(point);
                                if (l > 0) {
                                    int dist = Point.SquareDist(fromPoint, point);
                                    if (dist < maxRange && dist < minDist) {
                                        minDist = dist;
                                        nearestPoint = point;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return nearestPoint;
        }

        /// <summary>
        /// Tries one random bug tile as the source of a moving attack. The tile needs ground
        /// passability, more than 20 bugs, and no existing attack within squared distance 200,
        /// about 14.1 tiles. On success, element 0 is the source and element 1 the target;
        /// otherwise both are null.
        /// </summary>
        public Point[] FindMoveAttack() {
            Point[] points = new Point[2];
            if (sim.simData.enemies.Count == 0) {
                return points;
            }

            var keyValuePair = sim.simData.enemies.ElementAt(SimRandom.Range(0, sim.simData.enemies.Count));
            if (!UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, keyValuePair.Key)) {
                return points;
            }
            var numOfEnemies = NumOfEnemies(keyValuePair.Key);
            if (numOfEnemies <= 20) {
                return points;
            }

            for (int i = 0; i < sim.simData.bugAttacks.Count; i++) {
                if (Point.SquareDist(sim.simData.bugAttacks[i].point, keyValuePair.Key) < 200) {
                    return points;
                }
            }
            Point attackMovePoint = FindMoveAttackPoint(keyValuePair.Key, 500);
            if (attackMovePoint != null) {
                points[0] = keyValuePair.Key;
                points[1] = attackMovePoint;
            }
            return points;
        }

        /// <summary>
        /// Removes attacks whose squared distance to point is below squareRange, except an attack
        /// sitting exactly on point. Candidates are collected first so the list isn't modified
        /// while it is enumerated.
        /// </summary>
        public void ClearBugAttacksAround(Point point, int squareRange) {
            List<BugAttack> toRemove = new List<BugAttack>();
            foreach (var item in sim.simData.bugAttacks) {
                if (Point.SquareDist(point, item.point) < squareRange && item.point != point) {
                    toRemove.Add(item);
                }
            }

            foreach (var item in toRemove) {
                sim.simData.bugAttacks.Remove(item);
            }
        }

        /// <summary>
        /// Removes only the first attack found at the point, and returns right after Remove so the
        /// modified list is not enumerated further.
        /// </summary>
        public void RemoveBugAttack(Point point) {
            foreach (var item in sim.simData.bugAttacks) {
                if (item.point == point) {
                    sim.simData.bugAttacks.Remove(item);
                    return;
                }
            }
        }

        /// <summary>
        /// Runs the attack planning for one step: it starts a stationary attack at one blooded
        /// area, prunes finished attacks, and occasionally launches a moving attack. The last two
        /// stages wait for intro tech and unlock tech.
        /// </summary>
        public void Strategize(float stepTime) {
            List<Point> bloodedMeetingPoints = new List<Point>();
            foreach (var item in sim.areas.activeAreas.Values) {
                // Only short-range attacks within floodRange count as already covering a meeting
                // point here.
                if (item.IsBlooded() && item.groundMeeting != null && BugAttackInRange(item.groundMeeting, BugAttack.floodRange, false) == false) {
                    bloodedMeetingPoints.Add(item.groundMeeting);
                }
            }
            if (bloodedMeetingPoints.Count > 0) {
                // One uncovered meeting point is chosen at random per step. Nearby attacks are
                // cleared, with floodRange used as a squared distance, and a stationary attack is
                // then placed on a random target near it.
                int newAttackIndex = SimRandom.Range(0, bloodedMeetingPoints.Count);
                ClearBugAttacksAround(bloodedMeetingPoints[newAttackIndex], BugAttack.floodRange);
                Point attackPointFrom = FindAttackPoint(bloodedMeetingPoints[newAttackIndex], BugAttack.floodRange);
                if (attackPointFrom != null) {
                    AttackStationary(attackPointFrom);
                }
            }

            if (sim.simData.isIntro && !Tech.TechUnlocked(Tech.TechType.introSpawnGiant)) {
                return;
            }

            if (sim.simData.bugAttacks.Count > 0) {
                List<BugAttack> toRemove = new List<BugAttack>();
                foreach (var item in sim.simData.bugAttacks) {
                    // An attack is retired once it has relocated too far, once no area within half
                    // the flood range still has bugs, or once its life goes negative. Removal goes
                    // by point, which removes the first attack at that point.
                    if (item.relocateDistance >= BugAttack.maxRelocateDistance || BugsEradicated(item.point, BugAttack.floodRange / 2) || item.life < 0) {
                        toRemove.Add(item);
                    }
                }

                foreach (var item in toRemove) {
                    RemoveBugAttack(item.point);
                }
                toRemove.Clear();
            }

            // Moving attacks stay off until at least one enemy blueprint's unlock tech has been
            // researched.
            bool zeroMoveAttacks = true;
            foreach (var item in EnemyManager.instance.blueprints) {
                if (item.techUnlockAttacks != Tech.TechType.none) {
                    if (Tech.instance.TechIsUnlocked(item.techUnlockAttacks)) {
                        zeroMoveAttacks = false;
                        break;
                    }
                }
            }

            if (zeroMoveAttacks) {
                return;
            }

            // The countdown only runs while fewer than 2 attacks exist. Each time it expires it
            // resets to 3 whether or not a moving attack is found.
            if (sim.simData.bugAttacks.Count < 2) {
                timeToNextMoveAttack -= stepTime;
                if (timeToNextMoveAttack < 0) {
                    timeToNextMoveAttack = 3;

                    Point[] points = FindMoveAttack();
                    if (points[0] != null) {
                        AttackMoving(points[0], points[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Samples areas every areaSize across ±maxRange with no widening. Missing areas count as
        /// clear, so the result is true unless some sampled area still reports enemies.
        /// </summary>
        public bool BugsEradicated(Point aroundPoint, int maxRange) {
            for (int i = aroundPoint.x - maxRange; i <= aroundPoint.x + maxRange; i += Area.areaSize) {
                for (int j = aroundPoint.y - maxRange; j <= aroundPoint.y + maxRange; j += Area.areaSize) {
                    Area area = sim.areas.GetAreaFromWorldPoint(new Point(i, j));
                    if (area != null) {
                        if (!area.EnemyEradicated()) {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Drives spawning around three active areas per step, chosen round-robin from the end of
        /// activeAreas. For each one it visits the rings of offsets from Onions.onions up to
        /// bugActivityDist.
        /// </summary>
        void SpawnBugs(float stepTime) {
            if (sim.areas.activeAreas.Count == 0) {
                return;
            }

            if (sim.simData.isIntro) {
                return;
            }

            // Spawning stops for good once killMother progress reaches 1, and it also never runs
            // during the intro.
            if (Tech.TechProgress(Tech.TechType.killMother) == 1) {
                return;
            }

            for (int j = 0; j < 3; j++) {
                // The index walks downward and wraps to the last area, which also copes with
                // activeAreas shrinking. For example, with 5 areas and a cursor at 1, this step
                // visits indexes 0, 4 and 3.
                lastpawnIndex--;
                if (lastpawnIndex < 0 || lastpawnIndex >= sim.areas.activeAreas.Count) {
                    lastpawnIndex = sim.areas.activeAreas.Count - 1;
                }

                Area area = sim.areas.activeAreas.ElementAt(lastpawnIndex).Value;
                // A null area ends spawning for the whole step, not just this iteration.
                if (area == null) {
                    return;
                }

                for (int i = 0; i < bugActivityDist; i++) {
                    for (int k = 0; k < Onions.onions[i].Length; k++) {
                        AreaPoint onionPoint = area.areaPoint + new AreaPoint(Onions.onions[i][k].x, Onions.onions[i][k].y);
                        SimManager.instance.sim.areas.GetAreaByAreaPoint(onionPoint);
                        SpawnBugsInArea(onionPoint, stepTime);
                    }
                }
            }
        }

        /// <summary>
        /// Spawns at most one giant per attempt, cycling through giant types. When a type's
        /// military-strength or tech requirement is not met, it is skipped. When its requirements
        /// are met but SpawnGiant fails, the same type is retried on the next attempt.
        /// </summary>
        void SpawnGiants(float stepTime) {
            if (Tech.TechProgress(Tech.TechType.killMother) == 1) {
                return;
            }

            nextGiantTimer -= stepTime;
            // While alive giants are at the desired count the timer keeps falling below zero, so
            // the next attempt comes on the first step after a giant dies.
            if (nextGiantTimer < 0 && SimManager.instance.sim.horde.giants.NumOfAliveGiants() < DesiredGiants()) {
                nextGiantTimer = SimRandom.Range(10f, 20f);
                if (EnemyManager.instance.giantsBlueprints[(int)nextNewGiant].minMilitaryStrengthToSpawn <= Sim.militaryStrength && Tech.TechUnlocked(EnemyManager.instance.giantsBlueprints[(int)nextNewGiant].techUnlockAttacks)) {
                    if (giants.SpawnGiant(nextNewGiant)) {
                        nextNewGiant = nextNewGiant + 1;
                        if ((int)nextNewGiant >= EnemyManager.instance.giantsBlueprints.Length) {
                            nextNewGiant = Giant.Type.stomper;
                        }
                    }
                } else {
                    nextNewGiant = nextNewGiant + 1;
                    if ((int)nextNewGiant >= EnemyManager.instance.giantsBlueprints.Length) {
                        nextNewGiant = Giant.Type.stomper;
                    }
                }
            }
        }

        /// <summary>
        /// Before ironAge the result is 1. After ironAge it is 1 + (nest points − alive hives) +
        /// floor(militaryStrength / 10000) + difficulty; for example, 4 nests, 3 alive hives,
        /// strength 25000 and difficulty 1 give 1 + 1 + 2 + 1 = 5.
        /// </summary>
        public int DesiredGiants() {
            if (!Tech.TechUnlocked(Tech.TechType.ironAge)) {
                return 1;
            }

            return 1 + (SimManager.instance.sim.hiveNestPoints.Count - sim.hive.AliveHives()) + Mathf.FloorToInt(Sim.militaryStrength * 0.0001f) + Settings.instance.gameSettings.difficulty;
        }

        /// <summary>
        /// Only areas with houses spawn bugs. At difficulty 0 an area gets its initial spawn once
        /// and nothing more; at higher difficulties, areas already spawned keep growing through
        /// ContinueSpawnBugsInArea.
        /// </summary>
        void SpawnBugsInArea(AreaPoint areaPoint, float stepTime) {
            Area area = sim.areas.GetAreaByAreaPoint(areaPoint);

            if (area == null) {
                return;
            }

            if (area.houses == null) {
                return;
            }

            if (area.houses.Count == 0) {
                return;
            }

            if (Settings.instance.gameSettings.difficulty == 0) {
                if (!SimManager.instance.sim.simData.spawnedAreas.Contains(areaPoint)) {
                    InitialSpawnBugsInArea(area);
                }
            } else {
                if (SimManager.instance.sim.simData.spawnedAreas.Contains(areaPoint)) {
                    ContinueSpawnBugsInArea(area, stepTime);
                } else {
                    InitialSpawnBugsInArea(area);
                }
            }
        }

        /// <summary>
        /// Grows bugs on each house tile, but only if every existing area in the surrounding 3×3
        /// block of areas allows continued spawning. Types whose military-strength requirement is
        /// not met are skipped.
        /// </summary>
        void ContinueSpawnBugsInArea(Area area, float stepTime) {
            if (area.houses == null || area.houses.Count == 0) {
                return;
            }

            for (int i = area.areaPoint.x - 1; i < area.areaPoint.x + 2; i++) {
                for (int j = area.areaPoint.y - 1; j < area.areaPoint.y + 2; j++) {
                    AreaPoint aPoint = new AreaPoint(i, j);
                    Area areaSpread = sim.areas.GetAreaByAreaPoint(aPoint);
                    if (areaSpread != null) {
                        if (!areaSpread.CanContinueSpawnNewBugs()) {
                            return;
                        }
                    }
                }
            }

            for (int i = 0; i < area.houses.Count; i++) {
                for (int j = 0; j < EnemyManager.instance.blueprints.Length; j++) {
                    if (Sim.militaryStrength >= EnemyManager.instance.blueprints[j].minMilitaryStrengthToSpawn) {
                        float enemy = NumOfEnemies(area.houses[i], j);
                        // Growth stops at 90% of the tile cap; with a cap of 100, a tile holding
                        // 90 gets nothing more.
                        if (enemy >= EnemyManager.instance.blueprints[j].maxEnemiesOnTile * 0.9f) {
                            continue;
                        }

                        // Tiles with 1 or fewer bugs get a flat +1 so they can recover; larger
                        // stacks grow by a random rate × stepTime.
                        if (enemy <= 1) {
                            AddOrRemoveEnemy(area.houses[i], (EnemyType)j, 1);
                        } else {
                            AddOrRemoveEnemy(area.houses[i], (EnemyType)j, SimRandom.Range(EnemyManager.instance.blueprints[j].minSpawnRate * stepTime, EnemyManager.instance.blueprints[j].maxSpawnRate * stepTime));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tops up an area once toward a target size that grows with distance from the start point,
        /// then records the area in spawnedAreas. Houses that may not spawn bugs or that have a
        /// hive are skipped.
        /// </summary>
        void InitialSpawnBugsInArea(Area area) {
            if (!area.CanSpawnNewBugs()) {
                return;
            }

            area.EnemyTotalCount();

            // Scales linearly from atenuationLow at the start point to 1 at one map width away.
            // For example, with a low of 0.3 and half a map away, the factor is 0.5 × 0.7 + 0.3 =
            // 0.65.
            float distance = Point.Distance(sim.simData.startPoint, area.houses[0]) / Grid.mapWidth *
                (1 - EnemyManager.instance.atenuationLow[Settings.instance.gameSettings.difficulty]) + EnemyManager.instance.atenuationLow[Settings.instance.gameSettings.difficulty];

            float[] totalPerArea = new float[EnemyManager.numOfEnemyTypes];
            float[] averagePerHouse = new float[EnemyManager.numOfEnemyTypes];
            bool[] tooMany = new bool[EnemyManager.numOfEnemyTypes];
            var totalInArea = area.EnemyTypeCounts();
            for (int i = 0; i < EnemyManager.numOfEnemyTypes; i++) {
                // Each type's area target is the distance factor × its per-difficulty maxInArea,
                // spread evenly over the houses. Types already at target across the area are
                // skipped entirely.
                totalPerArea[i] = distance * EnemyManager.instance.blueprints[i].maxInArea[Settings.instance.gameSettings.difficulty];
                averagePerHouse[i] = totalPerArea[i] / area.houses.Count;
                tooMany[i] = totalInArea[i] >= totalPerArea[i];
            }

            for (int i = 0; i < area.houses.Count; i++) {
                if (!sim.areas.CanSpawnBugs(area.houses[i])) {
                    continue;
                }

                if (SimManager.instance.sim.hive.HiveValue(area.houses[i]) > 0) {
                    continue;
                }

                for (int j = 0; j < EnemyManager.instance.blueprints.Length; j++) {
                    if (tooMany[j]) {
                        continue;
                    }

                    if (Sim.militaryStrength >= EnemyManager.instance.blueprints[j].minMilitaryStrengthToSpawn) {
                        var enemies = NumOfEnemies(area.houses[i], j);
                        if (enemies >= averagePerHouse[j]) {
                            continue;
                        }

                        // Each house is filled to a random 75–100% of the per-house average. For
                        // example, with an average of 8 and 3 present, this adds 3 to 5.
                        var toAdd = (SimRandom.Range(averagePerHouse[j] * 0.75f, averagePerHouse[j])) - enemies;

                        if (toAdd > 0) {
                            AddOrRemoveEnemy(area.houses[i], (EnemyType)j, toAdd);
                        }
                    }
                }
            }

            if (!SimManager.instance.sim.simData.spawnedAreas.Contains(area.areaPoint)) {
                SimManager.instance.sim.simData.spawnedAreas.Add(area.areaPoint);
            }
        }

        /// <summary>
        /// Uses plain distance within range, inclusive. Long-range attacks are ignored unless
        /// includeLongRange is true.
        /// </summary>
        public bool BugAttackInRange(Point point, int range, bool includeLongRange) {
            foreach (var item in sim.simData.bugAttacks) {
                if (!includeLongRange) {
                    if (item.IsLongRange()) {
                        continue;
                    }
                }
                if (Point.Distance(point, item.point) <= range) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Chooses the attack whose flood reaches the point at the lowest cost and returns that
        /// cost in floodValue. When no flood covers the point, or every cost is 100000 or more, it
        /// returns null with floodValue −1.
        /// </summary>
        public BugAttack NearestBugAttack(Point point, out float floodValue) {
            float minDist = 100000;
            floodValue = -1;
            BugAttack attackNearestPosibibility = null;

            foreach (var item in sim.simData.bugAttacks) {
                if (item.flood.costSoFar.TryGetValue(point, out float value)) {
                    if (value < minDist) {
                        attackNearestPosibibility = item;
                        minDist = value;
                        floodValue = value;
                    }
                }
            }

            return attackNearestPosibibility;
        }

        /// <summary>
        /// Applies each queued damage entry through InflictDamage, then empties the queue so each
        /// entry hits once.
        /// </summary>
        public void KillNuke() {
            if (killNuke.Count > 0) {
                foreach (var item in killNuke) {
                    InflictDamage(item.Key, item.Value);
                }
                killNuke.Clear();
            }
        }
    }
}
