/*
 * Keeps pooled UnitObject scene objects in step with the simulation's units inside the current
 * patch while the game is in ground view. Other code queues work through newBorns, toRemove and
 * UpdateEquipment, and Update drains those queues each frame, then scans one of 24 surrounding
 * areas for units not yet shown, refreshes health bars and, at low graphics detail, sets mesh
 * display modes in batches. SpawnUnit registers each view in both spawned, for lookup by unit ID,
 * and safeList, for index order; Remove, Clear and ReposTask undo that registration and return
 * objects to their pools. ReposTask spreads respawning after a move across frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;

namespace Brinetor
{
    public class UnitSpawner : MonoBehaviour
    {
        /// <summary>
        /// Parent transform handed to the pools when requesting unit objects.
        /// </summary>
        public Transform master;

        public SimManager simManager;
        public UnitManager unitManager;
        public Patch patch;

        /// <summary>
        /// Time budget in milliseconds that ReposTask may spend before it yields a frame.
        /// </summary>
        private long maxYield = 8;

        /// <summary>
        /// Views keyed by unit ID; each entry is also kept in safeList, so the two are always added
        /// to and removed from together.
        /// </summary>
        public Dictionary<int, UnitObject> spawned = new Dictionary<int, UnitObject>();
        public List<UnitObject> safeList = new List<UnitObject>();
        public Dictionary<Point, EnemyObject> spawnedBugs = new Dictionary<Point, EnemyObject>();

        /// <summary>
        /// Queues filled by other code and drained at the start of the next ground-view Update:
        /// newBorns are spawned with birth effects, toRemove are despawned.
        /// </summary>
        public List<Unit> newBorns = new List<Unit>();
        public List<Unit> toRemove = new List<Unit>();
        /// <summary>
        /// Units whose equipment changed, checked in Update against their current view.
        /// </summary>
        public List<Unit> newEquipments = new List<Unit>();

        /// <summary>
        /// Index into checkAreas advanced once per frame; starting at -1 makes the first scan use
        /// slot 0.
        /// </summary>
        private int areaIndx = -1;

        public static Point[] checkAreas;

        /// <summary>
        /// Units counted per tile during the current mesh batch pass; cleared when the pass wraps
        /// around.
        /// </summary>
        private Dictionary<Point, int> overcrowded = new Dictionary<Point, int>();

        /// <summary>
        /// At graphics detail 0 a tile shows at most this many ordinary units.
        /// </summary>
        private static int showingMaxUntisOnTile = 30;
        private int showMeshBatchLast = 0;
        /// <summary>
        /// Number of views whose mesh mode is set per frame.
        /// </summary>
        public int maxShowMeshBatchCount = 50;
        /// <summary>
        /// Camera zoom level from which non-animated meshes are used.
        /// </summary>
        public int animZoomLevel = 3;

        public int leftRight;
        public int up;
        public int down;

        /// <summary>
        /// Reused buffer for ReposTask.
        /// </summary>
        List<UnitObject> outsiders = new List<UnitObject>();

        void Start()
        {
            // Offsets are x from -3 to 2 and z from -2 to 1, times Area.areaSize, x outer, so slot
            // = (x+3)*4 + (z+2); e.g. x = -3, z = 1 lands in slot 3.
            checkAreas = new Point[24];
            int indx = 0;
            for (int x = -3; x < 3; x++)
            {
                for (int z = -2; z < 2; z++)
                {
                    checkAreas[indx] = new Point(x * Area.areaSize, z * Area.areaSize);
                    indx++;
                }
            }
        }

        void Update()
        {
            // Everything pauses outside ground view; queued units wait until it resumes.
            if (GameManager.instance.gameView != GameManager.GameView.ground) return;

            if (newBorns.Count > 0)
            {
                // SpawnUnit still ignores newborns that are out of bounds, already shown or dead.
                foreach (Unit newborn in newBorns)
                {
                    SpawnUnit(newborn, true);
                }
                newBorns.Clear();
            }

            if (toRemove.Count > 0)
            {
                foreach (Unit unit in toRemove)
                {
                    Remove(unit.ID);
                }
                toRemove.Clear();
            }

            if (newEquipments.Count > 0)
            {
                // A view whose type or armor no longer matches the unit is queued for removal
                // rather than updated, because SpawnUnit chose its pool by type and armor;
                // toRemove was already drained above, so it goes next frame, after which the area
                // scan can respawn it from the matching pool. Units without a view are skipped.
                for (int i = newEquipments.Count - 1; i >= 0; i--)
                {
                    if (spawned.TryGetValue(newEquipments[i].ID, out UnitObject unitObject))
                    {
                        if (unitObject.type != newEquipments[i].type)
                        {
                            toRemove.Add(newEquipments[i]);
                            continue;
                        }
                        if (newEquipments[i].HasEquipment(Mats.Type.veteranArmor) && unitObject.armorType != Mats.Type.veteranArmor)
                        {
                            toRemove.Add(newEquipments[i]);
                            continue;
                        }
                        if (newEquipments[i].HasEquipment(Mats.Type.eliteArmor) && unitObject.armorType != Mats.Type.eliteArmor)
                        {
                            toRemove.Add(newEquipments[i]);
                            continue;
                        }
                        unitObject.UpdateEquipment();
                    }
                }
                newEquipments.Clear();
            }

            // One area per frame: over 24 frames every offset around the patch origin is visited
            // once, spawning units not yet in spawned.
            if (patch.originPoint != null)
            {
                areaIndx++;
                if (areaIndx >= checkAreas.Length) areaIndx = 0;
                Point newPoint = patch.originPoint + checkAreas[areaIndx];
                Area area = simManager.sim.areas.GetAreaFromWorldPoint(newPoint);
                if (area != null && area.units != null)
                {
                    for (int i = area.units.Count - 1; i >= 0; i--)
                    {
                        // Skips an index that no longer exists if the area's list shrank during
                        // the loop.
                        if (i >= area.units.Count) continue;
                        if (!spawned.ContainsKey(area.units[i].ID))
                        {
                            SpawnUnit(area.units[i], false);
                        }
                    }
                }
            }

            for (int i = safeList.Count - 1; i >= 0; i--)
            {
                // Health bar gets current health and whether the unit is selected.
                safeList[i].HealthBar(safeList[i].unit.Health(), Select.instance.selectedUnits.Contains(safeList[i].unit));
            }

            // Detail 0 and 1 get mesh modes set here; higher detail leaves them untouched.
            if (Settings.instance.gameSettings.graphicsDetail < 2)
            {
                UnitObject.ShowingMesh showingMesh = UnitObject.ShowingMesh.animated;

                if (Ground.instance.groundCam.zoomLevel >= animZoomLevel)
                {
                    showingMesh = UnitObject.ShowingMesh.notAnimated;
                }

                // Starts a new pass once the batch reaches the end of safeList, restarting the
                // tile counts; e.g. 120 units with batch 50 cover 0–49, 50–99, 100–119, then
                // restart.
                if (showMeshBatchLast >= safeList.Count)
                {
                    showMeshBatchLast = 0;
                    overcrowded.Clear();
                }

                int maxIndex = showMeshBatchLast + maxShowMeshBatchCount;
                if (maxIndex >= safeList.Count) maxIndex = safeList.Count;

                // At detail 0 the first 30 units counted on a tile in a pass show normally and
                // later ones hide unless their blueprint's gimmeSpace is 3 or more; e.g. the 31st
                // unit gets count 31, which is above 30.
                if (Settings.instance.gameSettings.graphicsDetail == 0)
                {
                    for (int i = showMeshBatchLast; i < maxIndex; i++)
                    {
                        UnitObject uo = safeList[i];
                        Point point = uo.unit.point;
                        if (!overcrowded.ContainsKey(point))
                        {
                            overcrowded.Add(point, 1);
                            uo.showingMesh = showingMesh;
                        }
                        else
                        {
                            if (overcrowded.TryGetValue(point, out int indx))
                            {
                                indx++;
                                overcrowded[point] = indx;
                                if (indx > showingMaxUntisOnTile && uo.GetBlueprint().gimmeSpace < 3)
                                {
                                    uo.showingMesh = UnitObject.ShowingMesh.hiding;
                                }
                                else
                                {
                                    uo.showingMesh = showingMesh;
                                }
                            }
                            else
                            {
                                uo.showingMesh = showingMesh;
                            }
                        }
                    }
                }
                else
                {
                    // Detail 1 shows every unit with no per-tile limit.
                    for (int i = showMeshBatchLast; i < maxIndex; i++)
                    {
                        safeList[i].showingMesh = showingMesh;
                    }
                }
                showMeshBatchLast = maxIndex;
            }
        }

        /// <summary>
        /// Deferred so the check happens in the next Update.
        /// </summary>
        public void UpdateEquipment(Unit unit)
        {
            newEquipments.Add(unit);
        }

        /// <summary>
        /// Returns every view to its pool and clears spawned, safeList, newBorns and the tile
        /// counts, then deletes all children under each non-null blueprint's armor pool transforms;
        /// toRemove and newEquipments keep their entries.
        /// </summary>
        public void Clear()
        {
            foreach (UnitObject uo in spawned.Values)
            {
                uo.objectPool.Return(uo.gameObject);
            }
            spawned.Clear();
            safeList.Clear();

            newBorns.Clear();
            overcrowded.Clear();

            foreach (UnitBlueprint blueprint in unitManager.blueprints)
            {
                if (blueprint == null) continue;
                foreach (ObjectPool objectPool in blueprint.armorPools)
                {
                    Utils.DeleteChildren(objectPool.transform);
                }
            }
        }

        public void Repos(Vector3 newPos)
        {
            StartCoroutine(ReposTask(newPos));
        }

        /// <summary>
        /// Despawns views whose unit left the patch bounds, then respawns from the simulation's
        /// safe list, yielding a frame while the simulation runs and whenever more than maxYield ms
        /// passed since the last yield.
        /// </summary>
        IEnumerator ReposTask(Vector3 newPos)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            Point groundPoint = Grid.Vec3ToPoint(newPos);

            // Collected first, because removing from spawned while enumerating its values would
            // throw.
            outsiders.Clear();
            foreach (UnitObject uo in spawned.Values)
            {
                if (patch.OutOfBounds(uo.unit.point))
                {
                    outsiders.Add(uo);
                }
            }

            foreach (UnitObject uo in outsiders)
            {
                spawned.Remove(uo.unit.ID);
                safeList.Remove(uo);
                uo.objectPool.Return(uo.gameObject);
            }

            // Walks backwards; SpawnUnit skips units already shown, out of bounds or dead.
            for (int i = simManager.sim.safeListUnits.Count - 1; i >= 0; i--)
            {
                if (simManager.SimIsRunning())
                {
                    yield return null;
                }
                // The list may have shrunk while the coroutine waited across frames.
                if (i >= simManager.sim.safeListUnits.Count) continue;
                SpawnUnit(simManager.sim.safeListUnits[i], false);

                if (sw.ElapsedMilliseconds > maxYield)
                {
                    sw.Restart();
                    yield return null;
                }
            }
        }

        public void SpawnUnit(Unit unit, bool newBorn)
        {
            // No view is made for a unit outside the patch, already spawned, or with no health
            // left.
            if (patch.OutOfBounds(unit.point)) return;
            if (spawned.ContainsKey(unit.ID)) return;
            if (unit.Health() <= 0) return;

            Vector3 pos;
            // A stored world x above zero is used as the exact position; zero or less falls back
            // to the unit's grid point.
            if (unit.worldX > 0)
            {
                pos = new Vector3(unit.worldX, 0, unit.worldZ);
            }
            else
            {
                pos = Grid.PointToVec3(unit.point);
            }

            // Adds the patch's edge correction, computed from x, before requesting the object.
            pos += Ground.instance.patch.EdgeSituationAddVector(pos.x);

            // Pool chosen by unit type and armor index, so a change of either needs a respawn (see
            // Update).
            GameObject go = unitManager.blueprints[(int)unit.type].armorPools[unit.ArmorEquipmentIndex()].Request(master, pos);
            UnitObject uo = go.GetComponent<UnitObject>();

            uo.unit = unit;
            uo.transform.position = pos;
            uo.UpdateUnderline();

            // Restores selection visuals for a unit selected before its view existed.
            if (Select.instance.selectedUnits.Contains(unit))
            {
                uo.OnSelect();
            }

            uo.UpdateEquipment();

            // Add would throw on a duplicate ID; the ContainsKey check above prevents that.
            spawned.Add(unit.ID, uo);
            safeList.Add(uo);

            // Only newborns get the sound, a refresh of the house at their tile and the promote
            // effect.
            if (newBorn)
            {
                Sound.instance.PlayInterface(Sound.InterfaceType.newBorn);
                HouseObject house = Ground.instance.environs.GetHouse(unit.point);
                if (house != null) house.ForceUpdate();
                
                SFXManager.instance.promotes.Request(Ground.instance.promotesMaster, uo.transform.position);
            }
        }

        public void Remove(int ID)
        {
            // Unknown IDs are ignored.
            if (spawned.TryGetValue(ID, out UnitObject uo))
            {
                spawned.Remove(ID);
                uo.objectPool.Return(uo.gameObject);
                safeList.Remove(uo);
            }
        }

        public void ChangeUnderlineOverlay()
        {
            foreach (UnitObject u in spawned.Values)
            {
                u.UpdateSelector();
            }
        }

        public void UpdateSelector(Unit unit)
        {
            if (spawned.TryGetValue(unit.ID, out UnitObject uo))
            {
                uo.UpdateSelector();
            }
        }

        /// <summary>
        /// Returns on-screen, multi-selectable views of the same unit type; vehicles match
        /// regardless, others only when their ranged capability matches, e.g. a reference unit with
        /// zero ranged damage selects only melee units.
        /// </summary>
        public UnitObject[] AllSameUnitsAs(Unit unit)
        {
            List<UnitObject> uo = new List<UnitObject>();
            bool hasRanged = unit.RangedDamage(false) > 0;
            foreach (UnitObject u in spawned.Values)
            {
                // Position is flattened to y = 0 for the on-screen test.
                if (u.unit.type == unit.type && Select.instance.UnitIsMultiSelectable(u.unit) && Ground.instance.groundCam.OnScreen(new Vector3(u.transform.position.x, 0, u.transform.position.z)))
                {
                    if (u.GetBlueprint().isVehicle)
                    {
                        uo.Add(u);
                    }
                    else if (u.unit.RangedDamage(false) > 0 == hasRanged)
                    {
                        uo.Add(u);
                    }
                }
            }
            return uo.ToArray();
        }
    }
}
