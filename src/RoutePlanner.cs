/*
 * Runs the interactive mode in which the player draws a supply route from a storage building to
 * the point under the mouse. StartRoutePlanning stores the source storage and material list and
 * enables the component. Update then previews the route each frame through LongRoute, which checks
 * the target, asks LongPathfinder for a path, samples it into arrow boxes and shows a ghost of any
 * new building. A left click commits through PlotRoutes, which builds or reuses depots, links them
 * for every material and assigns workers, or through PlotRoute for a direct link. Both end in
 * CancelRoutePlanning, which clears the preview and disables the component.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class RoutePlanner : MonoBehaviour
    {
        /// <summary>
        /// Static reference assigned in Start.
        /// </summary>
        public static RoutePlanner instance;

        /// <summary>
        /// Source storage of the route being planned; while it is null, Update returns at once.
        /// </summary>
        public StorageBuilding storage;
        /// <summary>
        /// Materials the route carries. Each arrow box gets its own copy, and every new or reused
        /// depot is enabled for them.
        /// </summary>
        private List<Mats.Type> matTypes;

        public Building.Type newLongCampType;

        /// <summary>
        /// Direction of the route: true chains the arrows from the source storage out to the mouse
        /// point, false from the mouse point back to the storage. It also decides which side calls
        /// AddConnection.
        /// </summary>
        public bool routeOut;

        /// <summary>
        /// Sampling step for the pathfinder result: only path indices that are multiples of this
        /// value become arrow points. Tab doubles it.
        /// </summary>
        public int routeReduction=2;
        /// <summary>
        /// Number of sampled points from the last preview; the Tab handler reads it to decide
        /// whether coarser sampling is still possible.
        /// </summary>
        public int longPathLength =4;
        /// <summary>
        /// When true, the preview skips sampling and draws one direct arrow.
        /// </summary>
        private bool noReduction=false;
        /// <summary>
        /// Set by Update when the storage type is inAndOutside.
        /// </summary>
        public bool dirChangeInfo=false;

        public RoutesOverlayButton routesOverlayButton;


        /// <summary>
        /// Disabling the component here keeps Update idle until StartRoutePlanning enables it.
        /// </summary>
        private void Start()
        {
            instance= this;
            enabled = false;
        }

        // Update is called once per frame
        void Update()
        {
            if (storage == null) return;
            // Runs every frame before the right-click toggle below. Storages limited to one
            // direction therefore have routeOut forced back on the next frame, and only
            // inAndOutside storages keep the player's choice.
            switch (storage.GetBlueprint().storageType)
            {
                case BuildingBlueprint.StorageType.onlyInside:
                    routeOut = false;
                    break;
                case BuildingBlueprint.StorageType.onlyOutside:
                    routeOut= true;
                    break;
                case BuildingBlueprint.StorageType.inAndOutside:
                    dirChangeInfo= true;
                    break;
            }
            

            // Only depot-capable storages get the long route preview; for the others, Update
            // handles only the cancel and direction keys.
            if (storage.GetBlueprint().functionDepot)
            {
                LongRoute();
            }
            
            
            // The shared EscResponse.alreadyCalled flag is checked and then set. An Escape press
            // already taken elsewhere does not cancel planning, and this one is marked as taken.
            if (Input.GetKeyDown(KeyCode.Escape) && !EscResponse.alreadyCalled)
            {
                EscResponse.alreadyCalled= true;
                CancelRoutePlanning();
            }



            if (Input.GetKeyDown(KeyCode.Tab))
            {
                // Worked sequence: starting at 2, Tab gives 4, then 8. Once the last sampled path
                // had fewer than 3 points, noReduction is set. The next Tab doubles again but then
                // resets the step to 2 and clears noReduction, which returns to the finest
                // sampling.
                routeReduction *= 2;

                if (noReduction)
                {
                    routeReduction = 2;
                    noReduction = false;
                }
                else if(longPathLength < 3) { noReduction = true; }
                else { noReduction = false; }
            }
            // A right-button release flips the direction, subject to the forcing above.
            if (Input.GetMouseButtonUp(1)) {

                routeOut=!routeOut;
                
            }
        }
        /// <summary>
        /// Builds the preview for the current mouse point and, on a left click, commits it. It
        /// first settles start point, end point, movement type and whether a new building must be
        /// placed (newType), clearing endPoint when the target is not allowed. It then checks
        /// passage, turns the path into arrow boxes, plots them and shows a ghost.
        /// </summary>
        private void LongRoute()
        {
            Point startPoint=null;
            Point endPoint = null;
            UnitBlueprint.MovementType movementType = UnitBlueprint.MovementType.ground;
            Building.Type newType = Building.Type.none;

            Point newPoint = GameManager.instance.PointUnderMouse();
            Building building = BuildingManager.instance.GetBuilding(newPoint);

            // specific cases
            if (storage.GetBlueprint().depotPointMove == UnitBlueprint.MovementType.ground || storage.GetBlueprint().depotPointMove == UnitBlueprint.MovementType.air)
            {
                // Ground and air depots route straight from the storage to the mouse point. An
                // empty tile means a new building of the storage's own type, allowed only on its
                // blueprint's terrain. An occupied tile is accepted only if it holds a depot.
                startPoint = storage.point;
                endPoint = newPoint;
                movementType = storage.GetBlueprint().depotPointMove;

                if (building == null)
                {
                    newType = storage.type;
                    Biome biome = Grid.instance.GetBiome(endPoint);
                    
                    if (biome == null || !BuildingManager.instance.blueprints[(int)newType].allowedTerrain.Contains(biome.type)) endPoint = null;
                }
                else if (!building.GetBlueprint().functionDepot)
                {
                    endPoint = null;
                }
            }
            // Water depots route between on-board water points. If the empty target tile has no
            // water point, the route falls back to ground movement ending in a plain depot.
            if (storage.GetBlueprint().depotPointMove == UnitBlueprint.MovementType.water)
            {
                startPoint = storage.point;
                endPoint = newPoint;
                movementType = UnitBlueprint.MovementType.water;

                if (building == null)
                {
                    startPoint= Point.OnBoardPoint(storage.point, UnitBlueprint.MovementType.water);
                    endPoint= Point.OnBoardPoint(newPoint, UnitBlueprint.MovementType.water);

                    if (endPoint != null)
                    {
                        Biome biome2 = Grid.instance.GetBiome(newPoint);
                        newType = storage.type;
                        if (biome2 == null || !BuildingManager.instance.blueprints[(int)newType].allowedTerrain.Contains(biome2.type)) endPoint = null;
                    }
                    else
                    {
                        startPoint = storage.point;
                        endPoint = newPoint;
                        movementType = UnitBlueprint.MovementType.ground;

                        newType = Building.Type.depot;
                        Biome biome = Grid.instance.GetBiome(endPoint);
                        if (biome == null || !BuildingManager.instance.blueprints[(int)newType].allowedTerrain.Contains(biome.type)) endPoint = null;
                    }                  
                }
                else
                {
                    // For an existing building, that building's own depotPointMove picks the
                    // endpoints and the movement type.
                    if (!building.GetBlueprint().functionDepot) endPoint = null;
                    if (building.GetBlueprint().depotPointMove == UnitBlueprint.MovementType.water)
                    {
                        startPoint = Point.OnBoardPoint(storage.point, UnitBlueprint.MovementType.water);
                        endPoint = Point.OnBoardPoint(building.point, UnitBlueprint.MovementType.water);
                        movementType = UnitBlueprint.MovementType.water;
                    }
                    if (building.GetBlueprint().depotPointMove == UnitBlueprint.MovementType.ground)
                    {
                        startPoint = storage.point;
                        endPoint = building.point; 
                        movementType = UnitBlueprint.MovementType.ground;
                    }
                    if (building.GetBlueprint().depotPointMove == UnitBlueprint.MovementType.air)
                    {
                        startPoint = storage.point;
                        endPoint = building.point;
                        movementType = UnitBlueprint.MovementType.air;
                    }
                }

            }

            // tidy map markers
            GroundMarks.instance.Clear();
            Construction.instance.HideAllGhosts();
            
            // endPoint is still null --> we are not supposed to build a depot, we search no further

            if (endPoint == null)
            {
                // A rejected target is marked with a red circle and the old route arrows are
                // hidden; the same happens below when Passage reports no way through.
                if(newPoint != null)
                {
                    GroundMarks.instance.AddCircle(newPoint, GroundMarks.instance.redColor);
                }
                LongArrows.instance.HideLongPlot();
                return;
            }
            // the search
            if (!LongPathfinder.Passage(startPoint, endPoint, movementType))
            {
                if (newPoint != null)
                {
                    GroundMarks.instance.AddCircle(newPoint, GroundMarks.instance.redColor);
                }
                LongArrows.instance.HideLongPlot();
                return;
            }
            // ok, we found a new connection

            if(storage.type == Building.Type.depot)CursorInfo.forceString = Localize.Translate("TXT_depotLongRouteRMB");
            else CursorInfo.forceString = Localize.Translate("RMB - invert direction");

            // Built with the same start, end and movement type that Passage accepted; its longPath
            // supplies the arrow points.
            LongPathfinder pathfinder = new LongPathfinder(startPoint, endPoint, movementType);

            List<LongArrows.BoxPair> caravan= new List<LongArrows.BoxPair>();

            

            // not enough points for optimization
            if (pathfinder.longPath.Count < 2 || movementType== UnitBlueprint.MovementType.water || noReduction)
            {

                // Direct case, used for water routes, for paths of under two points or when
                // noReduction is set: one arrow between the storage and the mouse point, its
                // direction chosen by routeOut.
                if (routeOut)
                {
                    LongArrows.BoxPair box = new LongArrows.BoxPair();
                    box.from = storage.point;
                    box.to = newPoint;
                    box.types = new List<Mats.Type>(matTypes);
                    box.building = storage;
                    caravan.Add(box);
                }
                else
                {
                    LongArrows.BoxPair box = new LongArrows.BoxPair();
                    box.from = newPoint;
                    box.to = storage.point;
                    box.types = new List<Mats.Type>(matTypes);
                    box.building = storage;
                    caravan.Add(box);
                }
                
            }
            else
            {
                List<Point> path =new List<Point>();

                // the space between plotted points can be reduced

                
                for (int i = 1; i < pathfinder.longPath.Count; i++)
                {
                    // Keeps the indices that are multiples of routeReduction, starting from 1, so
                    // index 0 is never taken. For example, a 10-point path with routeReduction 2
                    // keeps indices 2, 4, 6 and 8, giving 4 points and 3 boxes; with
                    // routeReduction 4 it keeps only 4 and 8.
                    if (i % routeReduction == 0)
                    {
                        path.Add(pathfinder.longPath[i]);
                    } 
                }
                // Stored for the Tab handler. For example, a 3-point path at routeReduction 2
                // keeps only index 2, so no box is built and noReduction is set below. This frame
                // then plots nothing, and the next frame draws the direct arrow.
                longPathLength = path.Count;


                // Each pair of neighboring sampled points becomes one box; routeOut only swaps
                // from and to.
                for (int j = 1; j < path.Count; j++)
                {

                    if (routeOut)
                    {
                        LongArrows.BoxPair box = new LongArrows.BoxPair();
                        box.from = path[j];
                        box.to = path[j - 1];
                        box.types = new List<Mats.Type>(matTypes);
                        box.building = storage;
                        caravan.Add(box);
                    }
                    else
                    {
                        LongArrows.BoxPair box = new LongArrows.BoxPair();
                        box.from = path[j - 1];
                        box.to = path[j];
                        box.types = new List<Mats.Type>(matTypes);
                        box.building = storage;
                        caravan.Add(box);
                    }
                    
                }
                // => we have a list "caravan" with a lot of boxes of points for the arrows (arrows almost all need only 2 points)              

                if (caravan.Count > 0)
                {
                    // close the loop
                    if (routeOut)
                    {
                        // With routeOut, the chain runs storage, last sampled point, then back
                        // along the path to the first sampled point, then the mouse point. One box
                        // from the storage is appended, and one toward the mouse point is inserted
                        // at the front.
                        LongArrows.BoxPair box = new LongArrows.BoxPair();
                        box.from = storage.point;
                        box.to = caravan[caravan.Count - 1].from;
                        box.types = new List<Mats.Type>(matTypes);
                        box.building = storage;
                        caravan.Add(box);

                        LongArrows.BoxPair box2 = new LongArrows.BoxPair();
                        box2.from = caravan[0].to;
                        box2.to = newPoint;
                        box2.types = new List<Mats.Type>(matTypes);
                        box2.building = storage;
                        caravan.Insert(0, box2); ;
                    }
                    else
                    {
                        // The inverse chain runs mouse point, first sampled point, along the path
                        // to the last sampled point, then storage. The mouse box goes at the front
                        // and the storage box at the end.
                        LongArrows.BoxPair box = new LongArrows.BoxPair();
                        box.from = newPoint;
                        box.to = caravan[0].from;
                        box.types = new List<Mats.Type>(matTypes);
                        box.building = storage;
                        caravan.Insert(0, box); ;

                        LongArrows.BoxPair box2 = new LongArrows.BoxPair();
                        box2.from = caravan[caravan.Count - 1].to;
                        box2.to = storage.point;
                        box2.types = new List<Mats.Type>(matTypes);
                        box2.building = storage;
                        caravan.Add(box2);
                    }  
                }
                else noReduction = true;

            }

            // show plotted arrows

            LongArrows.instance.PlotLongRoute(caravan);

            // A new building is set only when the target tile was empty, so this branch previews
            // and places one. Otherwise the click links to what is already there.
            if (newType != Building.Type.none)
            {
                // show ghosts of new depos
                if (GameManager.instance.gameView == GameManager.GameView.ground)
                {
                    // Ghost for the new type, shown only in ground view. It is placed at newPoint
                    // plus Utils.halfVec and turned toward an edge biome when its blueprint sets
                    // buildOnEdge.
                    BuildingObject ghost = Construction.instance.allGhosts[(int)newType];

                    ghost.meshRenderer.material = Construction.instance.greenMat;

                    ghost.gameObject.SetActive(true);
                    ghost.transform.position = Grid.PointToVec3(newPoint) + Utils.halfVec;
                    if (BuildingManager.instance.blueprints[(int)newType].buildOnEdge != Biome.BiomeType.none)
                    {
                        ghost.OrientOnEdge(newPoint, BuildingManager.instance.blueprints[(int)newType].buildOnEdge);
                    }
                    

                }


                // Clicks over UI are ignored, so menu clicks do not commit a route.
                if (Input.GetMouseButtonUp(0) && !MouseOverUI.IsMouseOverUI())
                {
                    // demolish existing depo
                    if (building != null)
                    {
                        Ground.instance.buildingSpawner.Remove(newPoint);
                        SimManager.instance.sim.buildingsToDestroy.Add(building);
                    }
                    PlotRoutes(caravan, newType, newPoint);
                    Construction.instance.HideAllGhosts();

                    Sound.instance.PlayInterface(6);
                }
            }
            else
            {
                if (Input.GetMouseButtonUp(0) && !MouseOverUI.IsMouseOverUI())
                {
                    // A port links directly to the clicked storage through PlotRoute; other
                    // storages go through PlotRoutes with no new end building.
                    if(storage.type == Building.Type.port)
                    {
                        PlotRoute(building as StorageBuilding);
                    }
                    else PlotRoutes(caravan, newType, newPoint);
                }
            }


        }


        /// <summary>
        /// Commits a route. Every box's from point gets a depot: an existing depot is reused, an
        /// empty point gets a new one, and any other building there is replaced. Each depot is
        /// enabled for the route's materials and linked to the previous one. The end point then
        /// gets a building of type endStation, all these storages are staffed, and planning ends.
        /// </summary>
        public void PlotRoutes(List<LongArrows.BoxPair> caravan, Building.Type endStation, Point endPoint)
        {
            

            StorageBuilding fromStorage=null;
            List<StorageBuilding> allStorages = new List<StorageBuilding>();
            List<Building> allOtherBuildings = new List<Building>();

            // storages along the path
            for (int i = 0; i < caravan.Count; i++)
            {
                
                Building building3 = BuildingManager.instance.GetBuilding(caravan[i].from);
                StorageBuilding storageBuilding = null;

                // New depots go through SyncNewDepo, so they carry only the route's materials at
                // the source's limits.
                if (building3 == null)
                {
                    storageBuilding = BuildingManager.instance.AddBuilding(caravan[i].from, Building.Type.depot) as StorageBuilding;
                    Ground.instance.buildingSpawner.SpawnBuilding(storageBuilding);

                    this.SyncNewDepo(storageBuilding);
                }
                else if (building3.GetBlueprint().functionDepot)
                {
                    storageBuilding = building3 as StorageBuilding;
                }else
                {
                    // not a depo, remove to replace
                    Ground.instance.buildingSpawner.Remove(caravan[i].from);
                    SimManager.instance.sim.buildingsToDestroy.Add(building3);

                    storageBuilding = BuildingManager.instance.AddBuilding(caravan[i].from, Building.Type.depot) as StorageBuilding;
                    Ground.instance.buildingSpawner.SpawnBuilding(storageBuilding);
                    this.SyncNewDepo(storageBuilding);
                }
                
                allStorages.Add(storageBuilding);
                for (int j = 0; j < matTypes.Count; j++)
                {
                    int num= (int)matTypes[j];

                    // Existing depots are only raised. A disabled material whose limit is below
                    // the source's is enabled at the source's limit, and any material enabled at
                    // the source is then enabled here too.
                    if (building3 != null)
                    {
                        if (!storageBuilding.storage.enabled[num] && storageBuilding.storage.GetLimit(matTypes[j]) < storage.storage.GetLimit(matTypes[j]))
                        {
                            storageBuilding.storage.enabled[num] = true;
                            storageBuilding.storage.ForceLimit(num, storage.storage.GetLimit(matTypes[j]));
                        }
                    }
                    
                    if (!storageBuilding.storage.enabled[num] && storage.storage.enabled[num])
                    {
                        storageBuilding.storage.enabled[num] = true;
                    }
                }

                // Links each storage to the one before it in caravan order, for every material;
                // routeOut decides which of the two calls AddConnection.
                if (fromStorage != null)
                {
                    for (int k = 0; k < matTypes.Count; k++)
                    {
                        if (routeOut) storageBuilding.AddConnection(fromStorage, matTypes[k]);
                        else fromStorage.AddConnection(storageBuilding, matTypes[k]);
                    }
                }
                fromStorage = storageBuilding;

            }

            // depo at the end of the path
            StorageBuilding endStorageBuilding = null;
            Building building4 = BuildingManager.instance.GetBuilding(endPoint);

            // Same build, reuse or replace rule as for the path points, except that a new building
            // takes endStation's type.
            if (building4 == null)
            {
                endStorageBuilding = BuildingManager.instance.AddBuilding(endPoint, endStation) as StorageBuilding;
                Ground.instance.buildingSpawner.SpawnBuilding(endStorageBuilding);
                this.SyncNewDepo(endStorageBuilding);
            }
            else if (building4.GetBlueprint().functionDepot)
            {
                endStorageBuilding = building4 as StorageBuilding;
            }
            else
            {
                // not a depo, remove to replace
                Ground.instance.buildingSpawner.Remove(endPoint);
                SimManager.instance.sim.buildingsToDestroy.Add(building4);

                endStorageBuilding = BuildingManager.instance.AddBuilding(endPoint, endStation) as StorageBuilding;
                Ground.instance.buildingSpawner.SpawnBuilding(endStorageBuilding);
                this.SyncNewDepo(endStorageBuilding);
            }

            // The end building is connected from the first path storage, not the last, whatever
            // the direction; with no path storage it is connected from the source storage.
            fromStorage = allStorages.Count > 0 ? allStorages[0] : storage;

            if (endStorageBuilding != null)
            {
                for (int j = 0; j < matTypes.Count; j++)
                {
                    int num = (int)matTypes[j];

                    if (building4 != null)
                    {
                        if (!endStorageBuilding.storage.enabled[num] && endStorageBuilding.storage.GetLimit(matTypes[j]) < storage.storage.GetLimit(matTypes[j]))
                        {
                            endStorageBuilding.storage.enabled[num] = true;
                            endStorageBuilding.storage.ForceLimit(num, storage.storage.GetLimit(matTypes[j]));
                        }
                    }

                    if (!endStorageBuilding.storage.enabled[num] && storage.storage.enabled[num])
                    {
                        endStorageBuilding.storage.enabled[num] = true;
                    }
                }
                if (fromStorage != null)
                {
                    for (int k = 0; k < matTypes.Count; k++)
                    {
                        fromStorage.AddConnection(endStorageBuilding, matTypes[k]);
                    }
                }
            }

            // When routing inward, the last path storage is also linked to the source storage.
            if (!routeOut && allStorages.Count > 0)
            {
                for (int k = 0; k < matTypes.Count; k++)
                {
                    allStorages[allStorages.Count - 1].AddConnection(storage, matTypes[k]);
                }
            }

            if (endStorageBuilding != null) allStorages.Add(endStorageBuilding);

            // The depot blueprint's worker capacity sets how many worker passes are made; each pass
            // tries to give every storage one more worker.
            for (int q = 0; q < BuildingManager.instance.blueprints[(int)Building.Type.depot].workerCapacity; q++)
            {
                for (int w = 0; w < allStorages.Count; w++)
                {
                    // A worker is searched for near the storage first, then near the source
                    // storage. A storage that finds none simply gets no worker in that pass.
                    Unit unit2 = SimManager.instance.sim.areas.FindWorker(allStorages[w].point, Construction.searchForWorkersDistance, allStorages[w]);

                    if (unit2 == null)
                    {
                        unit2 = SimManager.instance.sim.areas.FindWorker(storage.point, Construction.searchForWorkersDistance, allStorages[w]);
                    }
                    if (unit2 != null)
                    {
                        unit2.SetWorkplace(allStorages[w]);
                    }
                }
            }
            CancelRoutePlanning();
        }
        /// <summary>
        /// Direct link used for ports: connects storage and toStorage for every route material,
        /// with the direction set by routeOut. It then raises either side's limits to its blueprint
        /// minLimit where they are lower.
        /// </summary>
        public void PlotRoute(StorageBuilding toStorage)
        {

            // adapt connection mats

            if (routeOut)
            {
                for (int i = 0; i < matTypes.Count; i++)
                {
                    storage.AddConnection(toStorage, matTypes[i]);
                }
            }
            else
            {
                for (int i = 0; i < matTypes.Count; i++)
                {
                    toStorage.AddConnection(storage, matTypes[i]);
                }

            }

            // set new limits

            for (int i = 0; i < matTypes.Count; i++)
            {
                if (storage.storage.GetLimit(matTypes[i]) < storage.GetBlueprint().minLimit)
                {
                    storage.storage.SetLimit(matTypes[i], storage.GetBlueprint().minLimit);
                }
                if (toStorage.storage.GetLimit(matTypes[i]) < toStorage.GetBlueprint().minLimit)
                {
                    toStorage.storage.SetLimit(matTypes[i], toStorage.GetBlueprint().minLimit);
                }
            }

            // clean up
            Sound.instance.PlayInterface(2);
            CancelRoutePlanning();
        }

        /// <summary>
        /// When GameManager reports a demo, only depots may start planning. The material list is
        /// kept by reference rather than copied, and the sampling values are reset to their
        /// defaults.
        /// </summary>
        public void StartRoutePlanning(StorageBuilding storage, List<Mats.Type> matTypes)
        {
            if (GameManager.instance.isDemo && storage.type != Building.Type.depot) { return; }
            this.storage = storage;
            this.matTypes = matTypes;

            enabled = true;
            routeReduction = 2;
            longPathLength = 4;

            routesOverlayButton.SetRoutesOverlay(0);
        }

        /// <summary>
        /// Clears all preview marks, ghosts and arrows. Setting storage to null also makes Update
        /// return early until a new start.
        /// </summary>
        public void CancelRoutePlanning()
        {
            GroundMarks.instance.Clear();
            Construction.instance.HideAllGhosts();
            this.storage = null;
            enabled = false;

            LongArrows.instance.HideLongPlot();
            routeReduction = 2;
            longPathLength = 4;
        }
        


        /// <summary>
        /// Example: for a route carrying one material whose source limit is L, the new depot ends
        /// with only that material enabled, at limit L.
        /// </summary>
        private void SyncNewDepo(StorageBuilding newDepo)
        {
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                newDepo.storage.enabled[i] = false; // needed because storage always starts with all mats enabled
            }
            for (int i = 0; i < matTypes.Count; i++)
            {
                int num = (int)matTypes[i];
                newDepo.storage.enabled[num] = true;
                newDepo.storage.ForceLimit(num, storage.storage.GetLimit(matTypes[i]));
            }
        }
    }
}
