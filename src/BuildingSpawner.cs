/*
 * Mirrors the simulation's buildings into pooled BuildingObjects under master while the ground
 * view is active. Each frame, Update plays collapse effects for queued demolitions, spawns queued
 * additions, then refreshes a slice of master's children, so all objects are refreshed over
 * several frames. spawned maps a grid point to its object and is the lookup used by the other
 * methods and by BuildingObject.Refresh. Repos rebuilds the set around a new center as a
 * coroutine, spread over frames by a time budget.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    public class BuildingSpawner : MonoBehaviour
    {
        /// <summary>
        /// Milliseconds ReposTask may spend before yielding to the next frame.
        /// </summary>
        long maxYield = 16;
        public Transform master;
        public SimManager simManager;
        public BuildingManager buildingManager;
        public InfoBoxes infoBoxes;
        public Patch patch;
        public Dictionary<Point, BuildingObject> spawned = new Dictionary<Point, BuildingObject>();
        public List<BuildingObject> demolitions = new List<BuildingObject>();
        List<Point> outsiders = new List<Point>();
        /// <summary>
        /// Index of master's child where the next refresh slice starts.
        /// </summary>
        private int lastRefresh;

        private void Update()
        {
            // Returning here leaves buildingsToDemolish untouched, so demolitions queued in
            // another view are handled once the ground view is back.
            if (GameManager.instance.gameView != GameManager.GameView.ground) { return; }

            //Ensure we sync buildings we have meant to remove
            if (simManager.sim.buildingsToDemolish.Count > 0)
            {
                for (int i = simManager.sim.buildingsToDemolish.Count - 1; i >= 0; i--)
                {
                    // Objects are looked up while their spawned entries still exist; buildings
                    // with no spawned object get no effect.
                    BuildingObject b = GetBuildingObject(simManager.sim.buildingsToDemolish[i]);
                    if (b != null)
                    {
                        demolitions.Add(b);
                    }
                }
            }
            simManager.sim.buildingsToDemolish.Clear();

            for (int i = demolitions.Count - 1; i >= 0; i--)
            {
                BuildingObject b = demolitions[i];
                if (b.building == null) { continue; }
                // The collapse effect is given the blueprint mesh, the object's transform and its
                // current material.
                buildingManager.demolishPool.Request(buildingManager.demolitionsMaster).GetComponent<DemolishObject>().Init(b.building.GetBlueprint().mesh, b.transform, b.meshRenderer.material);
                Sound.instance.PlaySoundEffect(Sound.SoundType.houseCollapse, b.transform.position);
            }
            demolitions.Clear();

            if (simManager.sim.buildingsToAdd.Count > 0)
            {
                for (int i = simManager.sim.buildingsToAdd.Count - 1; i >= 0; i--)
                {
                    // buildingsToAdd is not cleared here; SpawnBuilding skips points already in
                    // spawned, so repeated entries do nothing.
                    SpawnBuilding(simManager.sim.buildingsToAdd[i]);
                }
            }

            //Refresh spawned
            int chunk = Mathf.Clamp(spawned.Count / 10, 5, 50);
            // chunk is a tenth of spawned, clamped to 5..50: 20 objects give 5, 300 give 30, 1000
            // give 50. endAt is clamped to the last child. With no children it becomes -1, so the
            // loop is skipped and the cursor resets to 0.
            int endAt = lastRefresh + chunk;
            if (endAt >= master.childCount)
            {
                endAt = master.childCount-1;
            }
            if (GameManager.instance.gameView == GameManager.GameView.ground)
            {
                // Runs from endAt down to lastRefresh, and the boundary index is refreshed again
                // as the start of the next slice. Example with 12 children and chunk 5: 5..0, then
                // 10..5, then 11..10, then back to 0.
                for (int i = endAt; i >= lastRefresh; i--)
                {
                    master.GetChild(i).GetComponent<BuildingObject>().Refresh();
                }
            }
            if (endAt == master.childCount - 1)
            {
                lastRefresh = 0;
            }
            else { lastRefresh = endAt; }
        }

        /// <summary>
        /// Returns all spawned objects and collapse effects to their pools, then runs
        /// Utils.DeleteChildren on the demolition master and on each blueprint pool's transform.
        /// Null blueprint slots are skipped.
        /// </summary>
        public void Clear()
        {
            foreach (BuildingObject bo in spawned.Values)
            {
                bo.objectPool.Return(bo.gameObject);
            }
            buildingManager.demolishPool.ReturnAll(buildingManager.demolitionsMaster);
            demolitions.Clear();
            spawned.Clear();
            Utils.DeleteChildren(buildingManager.demolitionsMaster);
            foreach (BuildingBlueprint bp in buildingManager.blueprints)
            {
                if (bp != null)
                {
                    Utils.DeleteChildren(bp.objectPool.transform);
                }
            }
        }

        public void Repos(Vector3 newPos)
        {
            StartCoroutine(ReposTask(newPos));
        }

        IEnumerator ReposTask(Vector3 newPos)
        {
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            Point center = Grid.Vec3ToPoint(newPos);

            //Find the buildings that are not within bounds
            outsiders.Clear();
            // Objects with no building, or outside the patch around the new center, are collected
            // first.
            foreach (KeyValuePair<Point, BuildingObject> kv in spawned)
            {
                BuildingObject bo = kv.Value;
                if (bo.building == null || patch.OutOfBounds(bo.building.point))
                {
                    outsiders.Add(kv.Key);
                }
            }
            // Removal is done after the scan because a dictionary cannot be changed while it is
            // being enumerated. The key is kept, as an outsider's building may be gone.
            foreach (Point p in outsiders)
            {
                spawned[p].objectPool.Return(spawned[p].gameObject);
                spawned.Remove(p);
            }

            //Create the buildings that are new
            for (int x = center.x - patch.leftRight; x < center.x + patch.leftRight; x++)
            {
                for (int z = center.y - patch.down; z < center.y + patch.up; z++)
                {
                    // Covers x from center.x - leftRight up to but not including center.x +
                    // leftRight, and z from center.y - down up to but not including center.y + up,
                    // with Point.y as the z axis. SpawnBuilding(Point) skips points that have no
                    // building.
                    SpawnBuilding(new Point(x, z));
                    // After maxYield milliseconds the coroutine pauses until the next frame and
                    // restarts the stopwatch.
                    if (sw.ElapsedMilliseconds > maxYield)
                    {
                        sw.Restart();
                        yield return null;
                    }
                }
            }

            // The routes overlay is refreshed one frame after spawning finishes.
            yield return null;
            Overlays.instance.RefreshRoutesOverlay();
        }

        public void SpawnBuilding(Building building)
        {
            if (building == null) { return; }
            if (!spawned.ContainsKey(building.point))
            {
                // The pool comes from the blueprint indexed by building type, and the object is
                // placed at the cell position plus halfVec.
                BuildingObject bo = buildingManager.blueprints[(int)building.type].objectPool.Request(master, Grid.PointToVec3(building.point)+Utils.halfVec).GetComponent<BuildingObject>();
                bo.building = building;
                // The info box is attached before Refresh, so Refresh sees infoBox set and does
                // not request a second one.
                if (infoBoxes.showing && building.ShowInfoBox())
                {
                    bo.infoBox = infoBoxes.pool.Request(infoBoxes.master).GetComponent<InfoBox>();
                    bo.infoBox.building = building;
                    bo.infoBox.Show();
                }
                bo.Refresh();

                spawned.Add(building.point, bo);
                RectTransformRearranger.redraw = true;
            }
        }

        public void SpawnBuilding(Point point)
        {
            if (simManager.sim.simData.buildings.TryGetValue(point, out Building building))
            {
                SpawnBuilding(building);
            }
        }

        /// <summary>
        /// Looks up the building's point and returns null when nothing is spawned there; building
        /// itself must not be null.
        /// </summary>
        public BuildingObject GetBuildingObject(Building building)
        {
            if (spawned.TryGetValue(building.point, out BuildingObject bo))
            {
                return bo;
            }
            return null;
        }

        public BuildingObject GetBuildingObject(Point point)
        {
            if (spawned.TryGetValue(point, out BuildingObject bo))
            {
                return bo;
            }
            return null;
        }

        public void Remove(Point point)
        {
            if (spawned.TryGetValue(point, out BuildingObject bo))
            {
                spawned.Remove(point);
                bo.objectPool.Return(bo.gameObject);
            }
        }

        /// <summary>
        /// Linear scan of spawned objects of the given type for the one closest to the cell at the
        /// screen center. Buildings 10000 or more away are never picked, and null is returned when
        /// none qualifies.
        /// </summary>
        public BuildingObject NearestBuilding(Building.Type type)
        {
            float nearestDistance = 10000.0f;
            BuildingObject nearest = null;
            Point focus = Ground.instance.groundCam.ScreenCenter();
            foreach (BuildingObject b in spawned.Values)
            {
                if (b.building.type == type)
                {
                    float distance = Point.Distance(focus, b.building.point);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearest = b;
                    }
                }
            }
            return nearest;
        }
    }
}
