/*
 * A Unity scene singleton that creates buildings for the simulation and answers lookups and
 * spatial queries over buildings and houses. AddBuilding picks a building class from the
 * blueprint's function flags and appends it to sim.buildingsToAdd instead of simData.buildings, so
 * GetBuilding searches both the committed dictionary and that pending list. Range queries visit
 * every area overlapping a padded square around a point and then filter by exact distance.
 * Whole-map lists and counts read sim.safeListBuildings through SimManager.instance rather than
 * the simManager field. Awake fills the static instance and shader property ID, which other code
 * may use only after it has run.
 */
using System.Linq;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor {
    public class BuildingManager : MonoBehaviour {

        /// <summary>
        /// Set in Awake, so if several BuildingManagers exist the last one to wake is the one that
        /// is kept.
        /// </summary>
        public static BuildingManager instance;

        public SimManager simManager;
        /// <summary>
        /// Indexed by (int)Building.Type in AddBuilding, so the array order must follow the enum
        /// order; FillResume skips null slots.
        /// </summary>
        public BuildingBlueprint[] blueprints;
        public List<Building.Type> orderOfStorages;
        public List<Building.Type> orderOfRoad;
        public List<Building.Type> orderOfWalls;
        public List<Building.Type> orderOfProduction;
        public List<Building.Type> orderOfCivic;

        public ObjectPool groudFloorPool;
        public ObjectPool constrSitePool;
        public ObjectPool tentPool;
        public ObjectPool demolishPool;

        /// <summary>
        /// Cached from the "_Construction_progress" shader property in Awake so material updates
        /// can pass an int ID instead of a string name.
        /// </summary>
        public static int constrMatPropertyID;

        public static float hitpointConstructMultipler = 60; //second per one hitpoint
        public static float maxConstructTime = 30;

        public int[] keepInStorageAmounts;
        public bool[] keepInStorageEnabled;

        public Point keepInStoragePoint;

        public Transform demolitionsMaster;

        public static int routeReach = 30;

        /// <summary>
        /// Scratch list reused by FindHouseToLiberate to avoid allocating on each call; its
        /// contents are only meaningful during one call.
        /// </summary>
        List<Point> libCandidates = new List<Point>();

        /// <summary>
        /// Runs before any Start, so instance and constrMatPropertyID are ready for other
        /// components' Start methods.
        /// </summary>
        private void Awake() {
            instance = this;
            constrMatPropertyID = Shader.PropertyToID("_Construction_progress");
        }

        /// <summary>
        /// The blueprint summary is only built and logged when running inside the editor.
        /// </summary>
        private void Start() {
            if (Application.isEditor) {
                FillResume();
            }
        }

        /// <summary>
        /// Writes one text block per non-null blueprint: type, hitpoints, tech, workers,
        /// construction materials with a positive amount, each production chain as "inputs -&gt;
        /// outputs, time", then the storage defaults for allowed materials and the sum of their
        /// limits. Everything goes out as a single Debug.Log. ConstructionMaterials() and
        /// storageDefaultValues are indexed up to MatManager.NumOfMatTypes(), so both must hold at
        /// least that many entries.
        /// </summary>
        private void FillResume() {

            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Machinefall building list");
            sb.AppendLine(" ");
            sb.AppendLine(" ");

            foreach (var pbp in blueprints) {

                if (pbp == null) continue;

                sb.AppendLine("------------------------------");

                sb.AppendLine(pbp.type.ToString());
                sb.AppendLine(" ");

                sb.AppendLine("Hitpoints: " + pbp.hitpoints.ToString());
                sb.AppendLine("Tech: " + pbp.dependentTech.ToString());
                sb.AppendLine("Workers: " + pbp.workerCapacity.ToString());
                sb.AppendLine(" ");

                sb.AppendLine("Construction");

                // The loop index is cast to Mats.Type for the label, which relies on the material
                // arrays being ordered like that enum.
                for (int i = 0; i < MatManager.NumOfMatTypes(); i++) {
                    if (pbp.ConstructionMaterials()[i] > 0) {
                        sb.AppendLine(" " + pbp.ConstructionMaterials()[i].ToString() + " " + ((Mats.Type)i).ToString());
                    }
                }

                if (pbp.production.Length > 0) {

                    sb.AppendLine(" ");
                    sb.AppendLine("Production");

                    foreach (var cbe in pbp.production) {

                        string s = " " + cbe.name + ": ";

                        foreach (var mai in cbe.input) {
                            s += mai.amount.ToString() + "x " + mai.matType.ToString() + " ";
                        }
                        s += " -> ";

                        foreach (var mai in cbe.output) {
                            s += mai.amount.ToString() + "x " + mai.matType.ToString() + " ";
                        }

                        s += ", time " + cbe.productionTime.ToString();

                        sb.AppendLine(s);
                    }

                }


                sb.AppendLine(" ");
                sb.AppendLine("Storage");
                sb.AppendLine("Storage capacity: " + pbp.storageCapacity.ToString());

                int totalStorage = 0;
                for (int i = 0; i < MatManager.NumOfMatTypes(); i++) {

                    // Only allowed slots are listed and summed. For example, two allowed materials
                    // with limits 50 and 30 print "Limit suma: 80", and the enabled flag only adds
                    // a word to the line.
                    if (pbp.storageDefaultValues[i].allowed) {

                        string s = " " + ((Mats.Type)i).ToString() + " " + pbp.storageDefaultValues[i].limit.ToString();
                        if (pbp.storageDefaultValues[i].enabled) {
                            s += " enabled";
                        }
                        sb.AppendLine(s);

                        totalStorage += pbp.storageDefaultValues[i].limit;
                    }
                }

                sb.AppendLine("Limit suma: " + totalStorage.ToString());
                sb.AppendLine(" ");
                sb.AppendLine(" ");
            }

            Debug.Log(sb.ToString());
        }

        /// <summary>
        /// An occupied point is rejected with null unless the new blueprint's canReplace list
        /// contains the existing building's type. On replacement this method does not remove the
        /// existing building; it only queues the new one.
        /// </summary>
        public Building AddBuilding(Point point, Building.Type type) {

            Building existingBuilding = GetBuilding(point);
            if (existingBuilding != null) {
                if (blueprints[(int)type].canReplace.Contains(existingBuilding.type)) {
                    // nothing to do
                } else return null;
            }

            // The function flags are tested in a fixed order and the first true one decides the
            // class. A blueprint with both functionField and functionFarm becomes a FieldBuilding,
            // functionLogistics gives a StorageBuilding, and no flag gives a plain Building. In
            // every branch the object goes into the pending list, not simData.buildings.
            if (blueprints[(int)type].functionRadar) {
                RadarBuilding radarBuilding = new RadarBuilding(point, type);
                simManager.sim.buildingsToAdd.Add(radarBuilding);
                return radarBuilding;
            }
            else if (blueprints[(int)type].functionField) {
                FieldBuilding fieldBuilding = new FieldBuilding(point, type);
                simManager.sim.buildingsToAdd.Add(fieldBuilding);
                return fieldBuilding;
            }
            else if (blueprints[(int)type].functionFarm) {
                FarmBuilding farmBuilding = new FarmBuilding(point, type);
                simManager.sim.buildingsToAdd.Add(farmBuilding);
                return farmBuilding;
            }
            else if (blueprints[(int)type].functionHospital) {
                HospitalBuilding hospitalBuilding = new HospitalBuilding(point, type);
                simManager.sim.buildingsToAdd.Add(hospitalBuilding);
                return hospitalBuilding;
            }
            else if (blueprints[(int)type].functionResourceCollector) {
                ResourceCollectorBuilding collectorBuilding = new ResourceCollectorBuilding(point, type);
                simManager.sim.buildingsToAdd.Add(collectorBuilding);
                return collectorBuilding;
            }
            else if (blueprints[(int)type].functionFactory) {
                FactoryBuilding factoryBuilding = new FactoryBuilding(point, type);
                simManager.sim.buildingsToAdd.Add(factoryBuilding);
                return factoryBuilding;
            } else if (blueprints[(int)type].functionCityHall) {
                CityHallBuilding cityHallBuilding = new CityHallBuilding(point, type);
                simManager.sim.buildingsToAdd.Add(cityHallBuilding);
                return cityHallBuilding;
            }
            else if (blueprints[(int)type].functionLaunchPad) {
                LaunchPadBuilding launchPadBuilding = new LaunchPadBuilding(point, type);
                simManager.sim.buildingsToAdd.Add(launchPadBuilding);
                return launchPadBuilding;
            }
            else if (blueprints[(int)type].functionLogistics) {
                StorageBuilding storageBuilding = new StorageBuilding(point, type);
                simManager.sim.buildingsToAdd.Add(storageBuilding);
                return storageBuilding;
            }
            else {
                Building building = new Building(point, type);
                simManager.sim.buildingsToAdd.Add(building);
                return building;
            }
        }

        /// <summary>
        /// Checks only the committed dictionary, so a building still waiting in buildingsToAdd
        /// gives false here even though GetBuilding returns it.
        /// </summary>
        public bool BuildingOnLoaction(Point point) {

            return simManager.sim.simData.buildings.ContainsKey(point);
        }

        /// <summary>
        /// Looks in the committed dictionary first and then in the pending list. With onlyStanding,
        /// a building whose Health() is exactly 0 is reported as absent. When the committed
        /// dictionary is empty, the method returns null before the pending list is scanned.
        /// </summary>
        public Building GetBuilding(Point point, bool onlyStanding = false) {
            if (point == null) return null;
            if (simManager.sim.simData.buildings == null) return null;
            if (simManager.sim.simData.buildings.Count == 0) return null;

            if (simManager.sim.simData.buildings.TryGetValue(point, out var building)) {
                if (onlyStanding && building.Health() == 0) return null;
                return building;
            }

            // The pending list is scanned from newest to oldest, so if two pending entries share a
            // point, the one added last is returned.
            for (int i = simManager.sim.buildingsToAdd.Count - 1; i >= 0; i--) {
                if (i >= simManager.sim.buildingsToAdd.Count) continue; //fail safe if removed during cycle
                if (simManager.sim.buildingsToAdd[i] != null) {
                    if (simManager.sim.buildingsToAdd[i].point == point) {
                        if (onlyStanding && simManager.sim.buildingsToAdd[i].Health() == 0) return null;
                        return simManager.sim.buildingsToAdd[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects the building, if any, on each point that Grid.Around9Points yields, keeping
        /// that point order. If nothing is found, the result is an empty array rather than null.
        /// </summary>
        public Building[] BuildingsAroundTile(Point point, bool onlyStanding) {

            Point[] points = Grid.Around9Points(point);
            List<Building> resultBuildings = new List<Building>();

            foreach (var p in points) {

                Building b = GetBuilding(p, onlyStanding);
                if (b != null) resultBuildings.Add(b);
            }

            return resultBuildings.ToArray();
        }

        /// <summary>
        /// Only committed buildings are found here; a point whose building is still pending is left
        /// alone, and teardown is left to Building.Destroy.
        /// </summary>
        public void Demolish(Point point) {
            if (simManager.sim.simData.buildings.TryGetValue(point, out var building)) {
                building.Destroy();
            }
        }

        //-1 not liberatable, 0 liberatable, 100 liberated
        public float Liberation(Point point) {

            // A null or non-city biome gives -1, and so does a city tile with no house record or
            // with a negative liberation. Otherwise the house's own value is returned, for example
            // 40 for a partly liberated house.
            Biome biome = Grid.instance.GetBiome(point);
            if (biome == null || biome.type != Biome.BiomeType.city) return -1; //means it can't be liberated

            if (simManager.sim.simData.houses.TryGetValue(point, out var house)) {
                if (house.liberation >= 0) return house.liberation;
                else return -1f;
            }

            return -1;
        }

        /// <summary>
        /// Walks the offset rings in Onions.onions from ring 0 outward, up to onionLayers rings, so
        /// onionLayers must not exceed the number of rings. Candidate tiles are city tiles whose
        /// house is below 100 liberation, plus city tiles with no house record at all. Returns null
        /// if no ring yields a candidate.
        /// </summary>
        public Point FindHouseToLiberate(Point fromPoint, int onionLayers) {

            libCandidates.Clear();

            for (int onioInd = 0; onioInd < onionLayers; onioInd++) {
                for (int i = 0; i < Onions.onions[onioInd].Length; i++) {

                    Point point = fromPoint + Onions.onions[onioInd][i];

                    Biome biome = Grid.instance.GetBiome(point);
                    if (biome == null) continue;
                    if (biome.type != Biome.BiomeType.city) continue;

                    if (simManager.sim.simData.houses.TryGetValue(point, out var house)) {

                        if (house.liberation < 100) {
                            libCandidates.Add(point);
                        }
                    } else {
                        libCandidates.Add(point);
                    }

                }

                // The check runs after each ring, so nearer rings win. If ring 0 has no candidate
                // and ring 1 has three, one of those three is picked with SimRandom and ring 2 is
                // never visited.
                if (libCandidates.Count > 0) {
                    return libCandidates[SimRandom.Range(0, libCandidates.Count)];
                }
            }

            return null;
        }

        /// <summary>
        /// The sample points run from maxRange plus one areaSize below the centre to the same
        /// distance above it, stepping by areaSize, so areas at the square's edges are reached even
        /// when area borders don't line up with the centre. With areaSize 10, maxRange 5 and
        /// around.x 23, x is sampled at 8, 18, 28 and 38.
        /// </summary>
        public Building[] FindBuildingsInRange(Point around, int maxRange) {

            List<Building> blds = new List<Building>();

            for (int xo = around.x - maxRange- Area.areaSize; xo <= around.x + maxRange + Area.areaSize; xo += Area.areaSize) {
                for (int yo = around.y - maxRange - Area.areaSize; yo <= around.y + maxRange + Area.areaSize; yo += Area.areaSize) {

                    // Sample points that fall outside any area give null and are skipped.
                    Area a = simManager.sim.areas.GetAreaFromWorldPoint(new Point(xo, yo));
                    if (a != null)
                        if (a.buildings != null) {
                            for (int i = a.buildings.Count - 1; i >= 0; i--) {

                                Building b = a.buildings[i];
                                // The range test is inclusive, so a building at exactly maxRange
                                // by Point.Distance is included.
                                if (Point.Distance(around, b.point) <= maxRange) {
                                    blds.Add(b);
                                }
                            }
                        }
                }
            }

            return blds.ToArray();
        }
        /// <summary>
        /// Same area sweep as the overload above, keeping only buildings of the given type.
        /// </summary>
        public Building[] FindBuildingsInRange(Point around, int maxRange, Building.Type type) {

            List<Building> blds = new List<Building>();

            for (int xo = around.x - maxRange - Area.areaSize; xo <= around.x + maxRange + Area.areaSize; xo += Area.areaSize) {
                for (int yo = around.y - maxRange - Area.areaSize; yo <= around.y + maxRange + Area.areaSize; yo += Area.areaSize) {

                    Area a = simManager.sim.areas.GetAreaFromWorldPoint(new Point(xo, yo));
                    if (a != null)
                        if (a.buildings != null) {

                            for (int i = a.buildings.Count-1; i>=0; i--) {

                                Building b = a.buildings[i];

                                if (b.type != type) continue;

                                if (Point.Distance(around, b.point) <= maxRange) {
                                    blds.Add(b);
                                }
                            }
                        }
                }
            }

            return blds.ToArray();
        }


        /// <summary>
        /// Returns the first matching building in scan order, which is not necessarily the nearest;
        /// returns null when none is in range.
        /// </summary>
        public Building FindBuildingInRange(Point around, int maxRange, Building.Type type) {

            for (int xo = around.x - maxRange - Area.areaSize; xo <= around.x + maxRange + Area.areaSize; xo += Area.areaSize) {
                for (int yo = around.y - maxRange - Area.areaSize; yo <= around.y + maxRange + Area.areaSize; yo += Area.areaSize) {

                    Area a = simManager.sim.areas.GetAreaFromWorldPoint(new Point(xo, yo));
                    if (a != null)
                        if (a.buildings != null) {

                            for (int i = a.buildings.Count - 1; i >= 0; i--) {
                                Building b = a.buildings[i];

                                if (b.type != type) continue;

                                if (Point.Distance(around, b.point) <= maxRange) {
                                    return b;
                                }
                            }
                        }
                }
            }

            return null;
        }

        /// <summary>
        /// Buildings of the type are enqueued with their distance as priority. The test is strictly
        /// less than maxRange, so a building at exactly maxRange is dropped here though the other
        /// range queries keep it.
        /// </summary>
        public Building[] FindClosestBuildingsInRange(Point around, int maxRange, Building.Type type) {

            Priority_Queue.SimplePriorityQueue<Building, float> pq = new Priority_Queue.SimplePriorityQueue<Building, float>();

            for (int xo = around.x - maxRange - Area.areaSize; xo <= around.x + maxRange + Area.areaSize; xo += Area.areaSize) {
                for (int yo = around.y - maxRange - Area.areaSize; yo <= around.y + maxRange + Area.areaSize; yo += Area.areaSize) {

                    Area a = simManager.sim.areas.GetAreaFromWorldPoint(new Point(xo, yo));
                    if (a != null)
                        if (a.buildings != null) {

                            for (int i = a.buildings.Count - 1; i >= 0; i--) {
                                Building b = a.buildings[i];

                                if (b.type != type) continue;

                                float dist = Point.Distance(around, b.point);
                                if (dist < maxRange) {
                                    pq.Enqueue(b, dist);
                                }
                            }
                        }
                }
            }

            return pq.ToArray();
        }
        /// <summary>
        /// Filters on the blueprint's functionCannon flag rather than on a building type, so every
        /// cannon type is matched.
        /// </summary>
        public Building[] FindCannonsInRange(Point around, int maxRange) {

            List<Building> blds = new List<Building>();

            for (int xo = around.x - maxRange - Area.areaSize; xo <= around.x + maxRange + Area.areaSize; xo += Area.areaSize) {
                for (int yo = around.y - maxRange - Area.areaSize; yo <= around.y + maxRange + Area.areaSize; yo += Area.areaSize) {

                    Area a = simManager.sim.areas.GetAreaFromWorldPoint(new Point(xo, yo));
                    if (a != null)
                        if (a.buildings != null) {

                            for (int i = a.buildings.Count - 1; i >= 0; i--) {
                                Building b = a.buildings[i];

                                if (!b.GetBlueprint().functionCannon) continue;

                                if (Point.Distance(around, b.point) <= maxRange) {
                                    blds.Add(b);
                                }
                            }
                        }
                }
            }

            return blds.ToArray();
        }

        /// <summary>
        /// Both type and status must match before the inclusive distance test.
        /// </summary>
        public Building[] FindBuildingsInRange(Point around, int maxRange, Building.Type type, Building.Status status) {

            List<Building> blds = new List<Building>();

            for (int xo = around.x - maxRange - Area.areaSize; xo <= around.x + maxRange + Area.areaSize; xo += Area.areaSize) {
                for (int yo = around.y - maxRange - Area.areaSize; yo <= around.y + maxRange + Area.areaSize; yo += Area.areaSize) {

                    Area a = simManager.sim.areas.GetAreaFromWorldPoint(new Point(xo, yo));
                    if (a != null)
                        if (a.buildings != null) {

                            for (int i = a.buildings.Count-1; i>=0; i--) {
                                Building b = a.buildings[i];

                                if (b.type != type) continue;
                                if (b.status != status) continue;

                                if (Point.Distance(around, b.point) <= maxRange) {
                                    blds.Add(b);
                                }
                            }
                        }
                }
            }

            return blds.ToArray();
        }

        /// <summary>
        /// Skips buildings with Health() at or below 0 and those whose blueprint does not set
        /// bugsAtack.
        /// </summary>
        public Building[] FindBuildingsForBugAttackInRange(Point around, int maxRange) {

            List<Building> blds = new List<Building>();

            for (int xo = around.x - maxRange - Area.areaSize; xo <= around.x + maxRange + Area.areaSize; xo += Area.areaSize) {
                for (int yo = around.y - maxRange - Area.areaSize; yo <= around.y + maxRange + Area.areaSize; yo += Area.areaSize) {

                    Area a = simManager.sim.areas.GetAreaFromWorldPoint(new Point(xo, yo));
                    if (a != null)
                        if (a.buildings != null) {

                            for (int i = a.buildings.Count - 1; i >= 0; i--) {
                                Building b = a.buildings[i];

                                if (b.Health() <= 0) continue;
                                if (!b.GetBlueprint().bugsAtack) continue;

                                if (Point.Distance(around, b.point) <= maxRange) {
                                    blds.Add(b);
                                }
                            }
                        }
                }
            }

            return blds.ToArray();
        }

        /// <summary>
        /// Walks safeListBuildings from end to start, so results come back in reverse list order.
        /// </summary>
        public Building[] AllBuildingsOfType(Building.Type type) {

            List<Building> blds = new List<Building>();

            for (int i = SimManager.instance.sim.safeListBuildings.Count - 1; i >= 0; i--) {
                if (SimManager.instance.sim.safeListBuildings[i].type == type) {

                    blds.Add(SimManager.instance.sim.safeListBuildings[i]);
                }
            }

            return blds.ToArray();
        }

        /// <summary>
        /// Selects by the blueprint's functionDepot flag, so every building type with that flag is
        /// included.
        /// </summary>
        public Building[] AllBuildingsDepotFunc() {

            List<Building> blds = new List<Building>();

            for (int i = SimManager.instance.sim.safeListBuildings.Count - 1; i >= 0; i--) {
                if (SimManager.instance.sim.safeListBuildings[i].GetBlueprint().functionDepot) {

                    blds.Add(SimManager.instance.sim.safeListBuildings[i]);
                }
            }

            return blds.ToArray();
        }

        /// <summary>
        /// A building counts as having a rally point when its rallyPoint differs from its own
        /// point; one whose rally point was never moved is left out.
        /// </summary>
        public Building[] AllRallyBuildings() {

            List<Building> rallies = new List<Building>();

            for (int i = SimManager.instance.sim.safeListBuildings.Count - 1; i >= 0; i--) {
                if (SimManager.instance.sim.safeListBuildings[i].rallyPoint != SimManager.instance.sim.safeListBuildings[i].point) {

                    rallies.Add(SimManager.instance.sim.safeListBuildings[i]);
                }
            }

            return rallies.ToArray();
        }

        /// <summary>
        /// Shared buffer cleared on each call; callers get a fresh array from ToArray, so their
        /// result is not changed by later calls.
        /// </summary>
        List<House> housesInRange = new List<House>();
        /// <summary>
        /// Areas hold house points, which are turned into House objects through GetHouse. With
        /// onlyLiberated, the test is liberation &gt; 0, so a house at 0 (liberatable but not
        /// started) is left out.
        /// </summary>
        public House[] FindHousesInRange(Point around, int maxRange, bool onlyLiberated) {

            housesInRange.Clear();

            for (int xo = around.x - maxRange - Area.areaSize; xo <= around.x + maxRange + Area.areaSize; xo += Area.areaSize) {
                for (int yo = around.y - maxRange - Area.areaSize; yo <= around.y + maxRange + Area.areaSize; yo += Area.areaSize) {

                    Area a = simManager.sim.areas.GetAreaFromWorldPoint(new Point(xo, yo));
                    if (a != null)
                        if (a.houses != null) {

                            for (int i = a.houses.Count-1; i>=0; i--) {
                                Point p = a.houses[i];

                                if (p == null) continue;

                                if (Point.Distance(around, p) <= maxRange) {
                                    House h = GetHouse(p);
                                    if (h != null) {
                                        if (onlyLiberated) {
                                            if (h.liberation > 0) housesInRange.Add(h);
                                        }
                                        else {
                                            housesInRange.Add(h);
                                        }
                                    }
                                }
                            }
                        }
                }
            }

            return housesInRange.ToArray();
        }
        /// <summary>
        /// Returns null for a null point or a point with no house record in simData.houses.
        /// </summary>
        public House GetHouse(Point point) {
            if (point == null) return null;
            if (simManager.sim.simData.houses.TryGetValue(point, out var house)) {
                return house;
            }

            return null;
        }

        /// <summary>
        /// Counts over safeListBuildings; a building only in the pending list is not counted unless
        /// that list also holds it.
        /// </summary>
        public int NumOfBuildings(Building.Type type) {
            int found = 0;
            for (int i = SimManager.instance.sim.safeListBuildings.Count - 1; i >= 0; i--) {
                if (SimManager.instance.sim.safeListBuildings[i].type == type) found++;
            }
            return found;
        }
        public int NumOfBuildings(Building.Type type, Building.Status status) {
            int found = 0;
            for (int i = SimManager.instance.sim.safeListBuildings.Count-1; i>=0; i--) {
                if (SimManager.instance.sim.safeListBuildings[i].type == type && SimManager.instance.sim.safeListBuildings[i].status == status) found++;
            }
            return found;
        }

        /// <summary>
        /// A building counts if its status is anywhere in statuses; an empty list gives 0.
        /// </summary>
        public int NumOfBuildings(Building.Type type, List<Building.Status> statuses) {
            int found = 0;
            for (int i = SimManager.instance.sim.safeListBuildings.Count - 1; i >= 0; i--) {
                if (SimManager.instance.sim.safeListBuildings[i].type == type && statuses.Contains(SimManager.instance.sim.safeListBuildings[i].status)) found++;
            }
            return found;
        }
    }
}
