/*
 * Keeps the hive as a map from grid points to Tentacle tiles and mirrors it into sim.areas, so
 * nests can be checked by area; it also drives the hive's growth on each simulation step. Advance
 * spawns enemies on every living tile. It then moves two random walkers: one strengthens existing
 * tiles, and the other lays new tiles until a size cap is reached. Spawn rate, growth speed, tile
 * cap and tile health cap each rise by a fixed amount for every nest point with no hive left
 * nearby. Once at most one nest is alive, a mother tile gets very high health, and giant guards
 * are topped up around it on later steps. InitHiveBases fills the nest list that InitExpand and
 * Advance depend on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Brinetor.Horde;

namespace Brinetor {
    public class Hive {
        public Horde horde;
        public Sim sim;
        public static float motherHealth = 100000f;
        /// <summary>
        /// Seconds of step time after which the grow walker is dropped and reseeded on a random
        /// tile; timeToresetExpand does the same for the expand walker.
        /// </summary>
        public static float timeToresetGrow = 50f;
        public static float timeToresetExpand = 100f;
        public static float giantGuardMotherDist = 50f;
        public static int numOfMotherGuards = 5;
        /// <summary>
        /// Current tile of the walker that strengthens existing tiles; null means it is reseeded on
        /// the next Advance. expandWarm is the walker that lays new tiles.
        /// </summary>
        private Point growWarm = null;
        private Point expandWarm = null;
        private float _timetoresetGrow = 0;
        private float _timetoresetExpand = 0;

        /// <summary>
        /// Round-robin cursor into the nest list, used on every other reseed of the expand walker.
        /// </summary>
        private int lastExpandWormIndex = 0;

        private bool expandSwitch = false;
        /// <summary>
        /// One-shot flag: the next Advance with a nonzero step clears it, drops both walkers and
        /// does nothing else.
        /// </summary>
        public bool nukeOff;

        public Hive(Sim sim) {
            this.sim = sim;
            nukeOff = false;
        }

        /// <summary>
        /// Health stacks on an existing tile, and only a new tile is registered with the areas, so
        /// each point is registered once.
        /// </summary>
        public void AddHive(Point point, float hiveValue) {
            if (sim.simData.hive.TryGetValue(point, out Tentacle ten)) {
                ten.health += hiveValue;
            } else {
                sim.simData.hive.Add(point, new Tentacle(point, hiveValue));
                sim.areas.RegisterHive(point);
            }
        }
        /// <summary>
        /// Removal and unregistering happen together, which keeps the area index that AliveHives
        /// and SpawnMother read in step with the dictionary. Points with no tile are ignored.
        /// </summary>
        public void Hurt(Point point, float damage) {
            if (sim.simData.hive.TryGetValue(point, out Tentacle ten)) {
                ten.health -= damage;
                if (ten.health <= 0) {
                    sim.simData.hive.Remove(point);
                    sim.areas.UnRegisterHive(point);
                    sim.simData.hivesKilled++;
                }
            }
        }
        public float HiveValue(Point point) {
            if (sim.simData.hive.TryGetValue(point, out Tentacle ten)) {
                return ten.health;
            }
            return 0;
        }

        public Tentacle GetTentacle(Point point) {
            if (sim.simData.hive.TryGetValue(point, out Tentacle ten)) {
                return ten;
            }
            return null;
        }

        public void Advance(float stepTime) {
            if (stepTime == 0) return;
            if (SimManager.instance.sim.hiveNestPoints.Count == 0) return;
            if (nukeOff) {
                nukeOff = false;
                growWarm = null;
                expandWarm = null;
                return;
            }
            // Once the killMother tech is complete, the hive stops spawning, growing and
            // expanding.
            if (Tech.TechProgress(Tech.TechType.killMother) == 1f) return;
            // The mother is placed first; guards are only topped up on later steps, once
            // motherPoint is set.
            if (sim.simData.motherPoint == null) SpawnMother(); else
                SpawnMotherGiants();
            //spawn enemies
            float spawnRate = HiveSpawnRate() * stepTime;
            foreach (var hive in sim.simData.hive) {
                // A tile with positive health adds spawnRate to each enemy type whose count there
                // is under half the blueprint's maxEnemiesOnTile. Because spawnRate already
                // includes stepTime, spawning scales with elapsed time.
                if (hive.Value.health <= 0) continue;
                for (int i = 0; i < EnemyManager.numOfEnemyTypes; i++) {
                    if (sim.horde.NumOfEnemies(hive.Key, i) < EnemyManager.instance.blueprints[i].maxEnemiesOnTile * 0.5f) {
                        sim.horde.AddEnemy(hive.Key, (EnemyType)i, spawnRate);
                    }
                }
            }

            _timetoresetGrow += stepTime;
            if (_timetoresetGrow > timeToresetGrow) {
                // The timer restarts between zero and half the period, so the next reset comes
                // after half to the full period; with 50 seconds, that is 25 to 50 seconds later.
                _timetoresetGrow = SimRandom.Range(0f, timeToresetGrow - (timeToresetGrow * 0.5f));
                growWarm = null;
            }

            _timetoresetExpand += stepTime;
            if (_timetoresetExpand > timeToresetExpand) {
                _timetoresetExpand = SimRandom.Range(0f, timeToresetExpand - (timeToresetExpand * 0.5f));
                expandWarm = null;
            }

            if (sim.simData.hive.Count > 0) {
                // Growth may push a tile's health up to this cap, which is the full MaxHiveHealth
                // value.
                var halfMaxHealth = MaxHiveHealth();
                // Example: with 3 nests and 1 still alive, tiles grow by 10 + 2 * 30 = 70 health
                // per second.
                var growSpeed = 10 + (SimManager.instance.sim.hiveNestPoints.Count - AliveHives()) * 30;
                if (growWarm == null) {
                    growWarm = sim.simData.hive.ElementAt(SimRandom.Range(0, sim.simData.hive.Count)).Key;
                }

                // The grow walker only moves onto neighbours that are already hive. If the random
                // neighbour is empty, or none is returned, it stays put and tries again next step.
                var around = Grid.Around8PointRandom(growWarm, UnitBlueprint.MovementType.ground);
                if (around != null) {
                    var hiveP = HiveValue(around);
                    if (hiveP > 0) {
                        // Tiles at or above the cap are not raised, but the walker still moves
                        // onto them.
                        if (hiveP < halfMaxHealth) {
                            sim.simData.hive[around].health += stepTime * growSpeed;
                        }
                        growWarm = around;
                    }
                }

                // Expansion halts while the tile count is at MaxHiveSize; tiles removed by Hurt
                // let it resume.
                if (sim.simData.hive.Count < MaxHiveSize()) {
                    if (expandWarm == null) {
                        // Reseeding alternates between the next nest in turn (if that nest tile
                        // still has health) and a random tile. A step spent reseeding lays no
                        // tile.
                        expandSwitch = !expandSwitch;
                        if (expandSwitch) {
                            // The cursor advances before it is read, so from its initial 0 the
                            // first nest used is index 1, wrapping to 0 after the last.
                            lastExpandWormIndex++;
                            if (lastExpandWormIndex == SimManager.instance.sim.hiveNestPoints.Count) {
                                lastExpandWormIndex = 0;
                            }
                            var nextHiveNest = SimManager.instance.sim.hiveNestPoints[lastExpandWormIndex];
                            var v = HiveValue(nextHiveNest);
                            if (v > 0) {
                                expandWarm = nextHiveNest;
                            } else {
                                expandWarm = sim.simData.hive.ElementAt(SimRandom.Range(0, sim.simData.hive.Count)).Key;
                            }
                        } else {
                            expandWarm = sim.simData.hive.ElementAt(SimRandom.Range(0, sim.simData.hive.Count)).Key;
                        }
                    } else {
                        var around2 = Grid.Around8PointRandom(expandWarm, UnitBlueprint.MovementType.ground);
                        if (around2 != null) {
                            // Stepping onto an existing tile only adds 10 health to it; an empty
                            // point becomes a new tile with 10 health.
                            AddHive(around2, 10);
                            expandWarm = around2;
                        }
                    }
                }

                foreach (var hive in sim.simData.hive.Values) {
                    hive.Advance(stepTime);
                }
            }
        }
        /// <summary>
        /// Tiles restored from saved data never went through AddHive, so each one is registered
        /// with the areas here.
        /// </summary>
        public void AfterLoad() {
            InitHiveBases();
            if (sim.simData.hive == null) {
                sim.simData.hive = new Dictionary<Point, Tentacle>();
            }
            sim.safeListHive = new List<Point>();
            foreach (var hive in sim.simData.hive) {
                sim.areas.RegisterHive(hive.Key);
            }
        }
        public int MaxHiveSize() {
            // Example: 3 nests with 1 alive allow 1000 + 2 * 400 = 1800 tiles.
            return 1000 + (SimManager.instance.sim.hiveNestPoints.Count - AliveHives()) * 400;
        }
        /// <summary>
        /// Seeds each nest with a 50-step random walk that lays or strengthens tiles by 10 health
        /// per step. Steps where no neighbour is returned leave the walk where it is.
        /// </summary>
        public void InitExpand() {
            if (sim.simData.startPoint == null) {
                Debug.Log("ddf");
                return;
            }
            foreach (var spawnPoint in sim.hiveNestPoints) {
                var lastHive = new Point(spawnPoint.x, spawnPoint.y);
                for (int i = 0; i < 50; i++) {
                    var around = Grid.Around8PointRandom(lastHive, UnitBlueprint.MovementType.ground);
                    if (around != null) {
                        AddHive(around, 10);
                        lastHive = around;
                    }
                }
            }
            nukeOff = false;
        }

        public void InitHiveBases() {
            if (sim.simData.startPoint == null) {
                Debug.Log("dd");
                return;
            }
            // Nest coordinates are floored to grid points, then the nest nearest the start point
            // is dropped from the list. Example: with distances 40, 12 and 90, index 1 is removed.
            sim.hiveNestPoints.Clear();
            for (int i = 0; i < EnemyManager.instance.hiveNests.Length; i++) {
                sim.hiveNestPoints.Add(new Point(Mathf.FloorToInt(EnemyManager.instance.hiveNests[i].x), Mathf.FloorToInt(EnemyManager.instance.hiveNests[i].y)));
            }
            float minDist = 1000000;
            int minDistIndex = -1;
            for (int i = 0; i < sim.hiveNestPoints.Count; i++) {
                var dist = Point.Distance(sim.simData.startPoint, sim.hiveNestPoints[i]);
                if (dist < minDist) {
                    minDist = dist;
                    minDistIndex = i;
                }
            }
            sim.hiveNestPoints.RemoveAt(minDistIndex);
        }
        /// <summary>
        /// A nest counts as alive when its own area, or any area offset by areaDIRS, holds a
        /// registered tile, so nearby hive keeps a nest alive even if its own tile is gone. The
        /// break counts each nest at most once.
        /// </summary>
        public int AliveHives() {
            var ret = 0;
            for (int i = 0; i < SimManager.instance.sim.hiveNestPoints.Count; i++) {
                var ap = Area.PointToArea(SimManager.instance.sim.hiveNestPoints[i]);
                var area = sim.areas.GetAreaByAreaPoint(ap);
                if (area != null && area.hives != null && area.hives.Count > 0) {
                    ret++;
                } else {
                    for (int j = 0; j < Areas.areaDIRS.Length; j++) {
                        var area2 = sim.areas.GetAreaByAreaPoint(ap + Areas.areaDIRS[j]);
                        if (area2 != null && area2.hives != null && area2.hives.Count > 0) {
                            ret++;
                            break;
                        }
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Applies the same test as AliveHives but returns the nests that pass it.
        /// </summary>
        public Point[] AliveHivesPoints() {
            var ret = new List<Point>();
            for (int i = 0; i < SimManager.instance.sim.hiveNestPoints.Count; i++) {
                var ap = Area.PointToArea(SimManager.instance.sim.hiveNestPoints[i]);
                var area = sim.areas.GetAreaByAreaPoint(ap);
                if (area != null && area.hives != null && area.hives.Count > 0) {
                    ret.Add(SimManager.instance.sim.hiveNestPoints[i]);
                } else {
                    for (int j = 0; j < Areas.areaDIRS.Length; j++) {
                        var area2 = sim.areas.GetAreaByAreaPoint(ap + Areas.areaDIRS[j]);
                        if (area2 != null && area2.hives != null && area2.hives.Count > 0) {
                            ret.Add(SimManager.instance.sim.hiveNestPoints[i]);
                            break;
                        }
                    }
                }
            }

            return ret.ToArray();
        }

        public float HiveSpawnRate() {
            // The difficulty's base rate plus 0.08 per dead nest; for example, 2 dead nests add
            // 0.16.
            return EnemyManager.instance.hiveSpawnRates[Settings.instance.gameSettings.difficulty] + (SimManager.instance.sim.hiveNestPoints.Count - AliveHives()) * 0.08f;
        }
        public float MaxHiveHealth() {
            // The difficulty's base plus 400 per dead nest; for example, 2 dead nests add 800.
            return EnemyManager.instance.maxHiveHealths[Settings.instance.gameSettings.difficulty] + (SimManager.instance.sim.hiveNestPoints.Count - AliveHives()) * 400;
        }
        private void SpawnMother() {
            // A mother is only chosen once at most one nest is still alive.
            if (AliveHives() > 1) {
                return;
            }
            // Nests are tried in list order. For each one, the nest tile is preferred, then the
            // first tile in its area, then the first tile in a neighbouring area, and the first
            // match wins.
            for (int i = 0; i < SimManager.instance.sim.hiveNestPoints.Count; i++) {
                if (HiveValue(SimManager.instance.sim.hiveNestPoints[i]) > 0) {
                    SpawnMotherP(SimManager.instance.sim.hiveNestPoints[i]);
                    return;
                } else {
                    var ap = Area.PointToArea(SimManager.instance.sim.hiveNestPoints[i]);
                    var area = sim.areas.GetAreaByAreaPoint(ap);
                    if (area != null && area.hives != null && area.hives.Count > 0) {
                        SpawnMotherP(area.hives[0]);
                        return;
                    } else {
                        for (int j = 0; j < Areas.areaDIRS.Length; j++) {
                            var area2 = sim.areas.GetAreaByAreaPoint(ap + Areas.areaDIRS[j]);
                            if (area2 != null && area2.hives != null && area2.hives.Count > 0) {
                                SpawnMotherP(area2.hives[0]);
                                return;
                            }
                        }
                    }
                }
            }
        }
        private void SpawnMotherP(Point point) {
            // The point must already be a key in the hive dictionary, because its health is set
            // through the indexer.
            sim.simData.motherPoint = point;
            sim.simData.hive[point].health = motherHealth;
        }
        private void SpawnMotherGiants() {
            if (sim.simData.motherPoint == null) return;
            // If the mother tile is no longer in the dictionary, no guards spawn, and motherPoint
            // stays set, so SpawnMother does not run again.
            if (sim.simData.hive.TryGetValue(sim.simData.motherPoint, out Tentacle ten)) {
                var health = ten.health;
                if (health == 0) return;
                int giantsAround = 0;
                foreach (var giant in sim.simData.giants) {
                    if (giant.Health() > 0 && Point.Distance(giant.point, sim.simData.motherPoint) < giantGuardMotherDist) {
                        giantsAround++;
                    }
                }
                // More guards are wanted as the mother loses health. At full health floor(5) = 5
                // gives 0, raised to 1; at 60000 floor(3) gives 2; at 10000 floor(0.5) gives 5.
                var giantsDsired = numOfMotherGuards - Mathf.FloorToInt((health / motherHealth) * numOfMotherGuards);
                if (giantsDsired < 1) giantsDsired = 1;

                if (giantsAround < giantsDsired) {
                    // At most one giant of a random type is added per step, at the mother point
                    // offset by SimRandom.RandomPoint(3).
                    sim.horde.giants.AddGiant((Giant.Type)SimRandom.Range(0, EnemyManager.instance.giantsBlueprints.Length), sim.simData.motherPoint + SimRandom.RandomPoint(3));
                }
            }
        }
    }
}
