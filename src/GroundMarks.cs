/*
 * Draws temporary ground markers for building placement, routes and unit orders, taking every
 * marker from an object pool and parenting it under that kind's master transform. Each Show method
 * works out cells or world positions and requests pooled objects. Clear hands all non-overlay
 * pools back at once. Overlay segments use their own pools and only ClearOverlay returns them, so
 * they survive Clear. Most Show methods add to what is already drawn; ShowConstructionMarks,
 * ShowUnitsInLine and ShowSprayVecs call Clear themselves first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor {
    public class GroundMarks : MonoBehaviour {
        /// <summary>
        /// Set in Start, so other scripts that read it before this component starts find it null.
        /// </summary>
        public static GroundMarks instance;

        [Header("Circles")]
        public ObjectPool        markPool;
        public Transform         markMaster;

        [Header("Short line")]
        public ObjectPool lineShortPool;
        public Transform  lineShortMaster;

        [Header("Long line")]
        public ObjectPool lineDiagPool;
        public Transform  lineDiagMaster;

        [Header("Short arrow")]
        public ObjectPool lineArrowShortPool;
        public Transform  lineArrowShortMaster;
        
        [Header("Long arrow")]
        public ObjectPool lineArrowDiagPool;
        public Transform  lineArrowDiagMaster;

        [Header("Short overlay")]
        public ObjectPool lineOverlayShortPool;
        public Transform  lineOverlayShortMaster;

        [Header("Long overlay")]
        public ObjectPool lineOverlayDiagPool;
        public Transform  lineOverlayDiagMaster;

        [Header("Reach circlec")]
        public ObjectPool reachCirclePool;
        public Transform  reachCircleMaster;

        [Header("Ground BIG arrow")]
        public Transform    groundBIGarrow;
        public MeshRenderer groundBIGarrowRenderer;
        

        [Header("Block box")]
        public ObjectPool blockBoxPool;
        public Transform  blockBoxMaster;
        

        public SimManager simManager;

//COLORS
        public Color yellowColor;
        /// <summary>
        /// ShowConstructionMarks uses green for allowed cells, blue for resource or service cells,
        /// and red when the building's own cell has terrain outside allowedTerrain.
        /// </summary>
        public Color greenColor;
        public Color blueColor;
        public Color redColor;
        public Color greyColor;

        /// <summary>
        /// ShowLine adds the start cell of every segment it draws and, with addLast, the target
        /// point. Clear empties the list.
        /// </summary>
        List<Point> yellows = new List<Point>();

        /// <summary>
        /// Selects the pool pair that ShowLine draws from. Only arrow and overlay styles get
        /// material icons.
        /// </summary>
        public enum MarkLineStyle { line, arrow, overlay }

        /// <summary>
        /// Shared by all instances. ShowLine resets it to 0 for each path, and ShowArrowIcon
        /// advances it once per segment.
        /// </summary>
        private static int iconIndx;

    ///////////////////////////////////////////////////// PUBLIC FUNCTIONS

        public float marksHeight  = 0.03f;
        /// <summary>
        /// Overlay segments sit lower than regular marks: 0.02 against the default 0.03.
        /// </summary>
        public float overlayHeight = 0.02f;

        void Start() {
            instance = this;
        }

        /// <summary>
        /// Collects outgoing and incoming connections whose material is enabled in the building's
        /// storage, indexed by the connection's material type. It passes them to
        /// ShowConnectionLines with the shared route reach.
        /// </summary>
        public void ShowStorageConnections(StorageBuilding storageBuilding) {
            List<Connection> connections = new List<Connection>();
            foreach(Connection connection in storageBuilding.connections) {
                if(storageBuilding.storage.enabled[(int)connection.matType]) connections.Add(connection);
            }
            foreach(Connection connection in storageBuilding.inConnections) {
                if(storageBuilding.storage.enabled[(int)connection.matType]) connections.Add(connection);
            }

            ShowConnectionLines(storageBuilding.point, BuildingManager.routeReach, connections);
        }

        public void ShowConnectionLines(Point point, int maxSpread, List<Connection> connections) {
            List<Connection> finalConnections    = new List<Connection>();
            List<List<Mats.Type>> finalMatTypes  = new List<List<Mats.Type>>();

            List<int> junk = new List<int>();
            // Groups connections that share both the start building cell and the target cell. For
            // each i, myMatTypes collects i's type plus the type of every match, and each match
            // index goes into junk. i is kept only if an earlier index has not already junked it.
            // Example: A (wood) and B (stone) share both cells. At i=0 the group is [wood, stone],
            // 1 is junked and A is kept. At i=1, index 1 is already junked, so B is dropped.
            for(int i = 0; i < connections.Count; i++) {
                List<Mats.Type> myMatTypes = new List<Mats.Type>();
                myMatTypes.Add(connections[i].matType);

                for(int j = 0; j < connections.Count; j++) {
                    if(i != j && connections[i].building.point == connections[j].building.point && connections[i].toPoint == connections[j].toPoint) {
                        myMatTypes.Add(connections[j].matType);
                        junk.Add(j);
                    }
                }
                if(!junk.Contains(i)) {
                    finalConnections.Add(connections[i]);
                    finalMatTypes.Add(myMatTypes);
                }
            }
        }     
        /// <summary>
        /// Draws every non-null path with the same settings. Icon lists are paired with paths by
        /// index only when matList has exactly one entry per path. Otherwise each path gets a null
        /// list and so no icons.
        /// </summary>
        public void ShowLines(Point point, int maxSpread, Pathfinder[] lines, Color color, bool addLast, MarkLineStyle lineStyle, List<Mats.Type>[] matList) {
            for(int i = 0; i < lines.Length; i++) {
                if(lines[i] != null) {
                    if(matList == null || matList.Length != lines.Length) ShowLine(point, maxSpread, lines[i], color, addLast, lineStyle, null, null);
                    else ShowLine(point, maxSpread, lines[i], color, addLast, lineStyle, matList[i], null);
                }
            }
        }
        /// <summary>
        /// Draws one path as segment markers from the style's pools. Nothing is drawn when line is
        /// null, the style is unknown, or totalCosts exceeds maxSpread. A cost equal to maxSpread
        /// still draws.
        /// </summary>
        public void ShowLine(Point point, int maxSpread, Pathfinder line, Color color, bool addLast, MarkLineStyle lineStyle, List<Mats.Type> matList, Connection connection) {
            if(line == null) return;
            ObjectPool shortPool;
            ObjectPool diagPool;
            Transform  shortMaster;
            Transform  diagMaster;
            float height = marksHeight;

            switch(lineStyle) {
                case MarkLineStyle.line:
                    shortPool   = lineShortPool;
                    diagPool    = lineDiagPool;
                    shortMaster = lineShortMaster;
                    diagMaster  = lineDiagMaster;
                    break;
                case MarkLineStyle.arrow:
                    shortPool   = lineArrowShortPool;
                    diagPool    = lineArrowDiagPool;
                    shortMaster = lineArrowShortMaster;
                    diagMaster  = lineArrowDiagMaster;
                    break;
                case MarkLineStyle.overlay:
                    shortPool   = lineOverlayShortPool;
                    diagPool    = lineOverlayDiagPool;
                    shortMaster = lineOverlayShortMaster;
                    diagMaster  = lineOverlayDiagMaster;
                    height = overlayHeight;
                    break;
                default:
                    return;
            }

            if(line.totalCosts <= maxSpread) {
                // Restarts the icon cycle for each path, so icons do not continue on from the
                // previous line.
                iconIndx = 0;
                
                // A path of n points gives n-1 markers. Each marker sits on the centre of its
                // step's first cell at the same height as the next cell's centre, which it faces,
                // so it lies flat. Example: the step (3,4)->(4,5) places a marker at (3.5, h, 4.5)
                // facing (4.5, h, 5.5) and uses the diagonal pool.
                for(int i = 0; i < line.path.Count-1; i++) {
                    yellows.Add(line.path[i]);
                    if(Point.Diagonal(line.path[i], line.path[i+1])) {
                        GameObject marker = diagPool.Request(diagMaster);
                        marker.transform.position = new Vector3(line.path[i].x + 0.5f, height, line.path[i].y + 0.5f);
                        marker.transform.LookAt(new Vector3(line.path[i+1].x + 0.5f, height, line.path[i+1].y + 0.5f), Vector3.up);
                        ShowArrowIcon(marker, matList, connection, lineStyle);

                    } else {
                        GameObject marker = shortPool.Request(shortMaster);
                        marker.transform.position = new Vector3(line.path[i].x + 0.5f, height, line.path[i].y + 0.5f);
                        marker.transform.LookAt(new Vector3(line.path[i+1].x + 0.5f, height, line.path[i+1].y + 0.5f), Vector3.up);
                        ShowArrowIcon(marker, matList, connection, lineStyle);
                    }
                }
                // The circle goes on the point argument, not the last path cell. The two match
                // only when the caller passes the path's end.
                if(addLast) {
                    yellows.Add(point);
                    AddCircle(point, color);
                }
            }
        }

        /// <summary>
        /// Plain lines carry no icon. Arrows and overlays cycle through matList, one type per
        /// segment; the index moves forward before it is read, so the first segment shows entry 1
        /// when the list has more than one entry. A null matList sets no icon; matList must not be
        /// empty for these styles.
        /// </summary>
        void ShowArrowIcon(GameObject arrow, List<Mats.Type> matList, Connection connection, MarkLineStyle lineStyle) {
            if(lineStyle == MarkLineStyle.line || matList == null) return;
            
            iconIndx++;
            if(iconIndx >= matList.Count) iconIndx = 0;

            // Arrow and overlay prefabs must carry a MatArrow. The icon mesh comes from the
            // material blueprint indexed by the type's integer value.
            MatArrow matArrow = arrow.GetComponent<MatArrow>();
            matArrow.meshFilter.mesh = MatManager.instance.blueprints[(int)matList[iconIndx]].iconMesh;
            matArrow.matType = matList[iconIndx];
            matArrow.isOverlay = lineStyle == MarkLineStyle.overlay;
            // Null when the marker was drawn through ShowLines.
            matArrow.connection = connection;
        }
        
        /// <summary>
        /// Circles each cell in range whose biome is in biomes, skipping cells with no biome. The
        /// scan runs x from point.x-range to point.x+range-1 (exclusive upper bound), and likewise
        /// for y, keeping cells with Distance at most range. For example, range 2 at x=10 scans
        /// 8..11. With excludeBuildings, cells holding a building are skipped.
        /// </summary>
        public void ShowBiomes(Point point, int range, List<Biome.BiomeType> biomes, bool excludeBuildings, Color color) {
            for(int i = point.x - range; i < point.x + range; i++) {
                for(int j = point.y - range; j < point.y + range; j++) {
                    Point p = new Point(i, j);
                    if(Point.Distance(point, p) <= range) {
                        Biome biome = Grid.instance.GetBiome(p);
                        if(biome != null && biomes.Contains(biome.type)) {
                            if(excludeBuildings) {
                                if(!BuildingManager.instance.BuildingOnLoaction(p)) AddCircle(p, color);
                            } else {
                                AddCircle(p, color);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like ShowBiomes, but keeps only cells strictly inside range for which
        /// Grid.instance.Surrounded4ByAny returns true for edgeBiome.
        /// </summary>
        public void ShowBiomesOnEdge(Point point, int range, List<Biome.BiomeType> biomes, bool excludeBuildings, Color color, Biome.BiomeType edgeBiome) {
            for(int i = point.x - range; i < point.x + range; i++) {
                for(int j = point.y - range; j < point.y + range; j++) {
                    Point p = new Point(i, j);
                    if(Point.Distance(point, p) < range) {
                        Biome biome = Grid.instance.GetBiome(p);
                        // The grid query takes p shifted by offSet, while GetBiome takes p
                        // unshifted, so the two calls use different coordinate bases.
                        if(biome != null && biomes.Contains(biome.type) && Grid.instance.Surrounded4ByAny(p + Grid.instance.offSet, (byte)edgeBiome)) {
                            if(excludeBuildings) {
                                if(!BuildingManager.instance.BuildingOnLoaction(p)) AddCircle(p, color);
                            } else {
                                AddCircle(p, color);
                            }
                        }
                    }
                }
            }
        }
        
        



        /// <summary>
        /// Circles cells strictly inside range where Grid.instance.IsNarrowRiver holds at the
        /// offset-shifted cell, optionally skipping cells with buildings.
        /// </summary>
        public void ShowNarrowRivers(Point point, int range, bool excludeBuildings, Color color) {
            for(int i = point.x - range; i < point.x + range; i++) {
                for(int j = point.y - range; j < point.y + range; j++) {
                    Point p = new Point(i, j);
                    if(Point.Distance(point, p) < range && Grid.instance.IsNarrowRiver(p + Grid.instance.offSet)) {
                        if(excludeBuildings) {
                            if(!BuildingManager.instance.BuildingOnLoaction(p)) AddCircle(p, color);
                        } else {
                            AddCircle(p, color);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Circles cells whose building blueprint has functionLogistics. The break leaves only the
        /// inner j loop, so each column x gets at most one circle, at the lowest matching y, and
        /// the scan continues with the next column.
        /// </summary>
        public void ShowFunctionLogistics(Point point, int range) {
            for(int i = point.x - range; i < point.x + range; i++) {
                for(int j = point.y - range; j < point.y + range; j++) {
                    Point p = new Point(i, j);
                    if(Point.Distance(point, p) < range) {
                        Building building = BuildingManager.instance.GetBuilding(p, false);
                        if(building != null) {
                            if(building.GetBlueprint().functionLogistics) {
                                AddCircle(p, greenColor);
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Centres the circle on the grid cell at marksHeight. Reading Renderer.material gives this
        /// renderer its own material instance, so colouring one circle leaves the others unchanged.
        /// </summary>
        public void AddCircle(Point point, Color color) {
            GameObject marker = markPool.Request(markMaster);
            marker.transform.position = new Vector3(point.x + 0.5f, marksHeight, point.y + 0.5f);
            marker.GetComponent<MeshRenderer>().material.color = color;
        }
        /// <summary>
        /// Places the circle at an exact world position, height included, for callers working off
        /// the grid.
        /// </summary>
        public void AddCircle(Vector3 vec, Color color) {
            GameObject marker = markPool.Request(markMaster);
            marker.transform.position = vec;
            marker.GetComponent<MeshRenderer>().material.color = color;
        }
        /// <summary>
        /// Also empties yellows, so it matches what is on screen.
        /// </summary>
        public void Clear() {
            
            markPool.ReturnAll(markMaster);
            lineShortPool.ReturnAll(lineShortMaster);
            lineDiagPool.ReturnAll(lineDiagMaster);

            lineArrowShortPool.ReturnAll(lineArrowShortMaster);
            lineArrowDiagPool.ReturnAll(lineArrowDiagMaster);
            
            yellows.Clear();

            reachCirclePool.ReturnAll(reachCircleMaster);
            blockBoxPool.ReturnAll(blockBoxMaster);

            groundBIGarrowRenderer.enabled = false;
        }

        public void ClearOverlay() {
            lineOverlayShortPool.ReturnAll(lineOverlayShortMaster);
            lineOverlayDiagPool.ReturnAll(lineOverlayDiagMaster);
        }

        /// <summary>
        /// Rebuilds the placement preview for a building type at point. After clearing, it draws
        /// the type's own reach and ranged rings, then adds cell hints for each blueprint flag that
        /// applies; several flags can apply at once. Only one branch of the final else-if chain
        /// runs, choosing which nearby buildings' rings to show, with construction camp rings as
        /// the fallback. Block boxes within 20 cells are drawn last.
        /// </summary>
        public void ShowConstructionMarks(Point point, Building.Type type) {
            Clear();
            BuildingBlueprint blueprint  = BuildingManager.instance.blueprints[(int)type];

            if(blueprint.serviceReach > 0f) ShowServiceCircle(blueprint.serviceReach, point);
            if(blueprint.rangedRange > 0f)  ShowServiceCircle(blueprint.rangedRange, point);


            if(blueprint.buildOnEdge != Biome.BiomeType.none) ShowBiomesOnEdge(point, BuildingManager.routeReach, blueprint.allowedTerrain, true, greenColor, blueprint.buildOnEdge);

            
            if(blueprint.functionResourceCollector) {
                

                 // Only wood gatherers get a biome hint: tree and forest cells within
                 // serviceReach, shown in blue.
                 if(blueprint.gatherResource == Mats.Type.wood) {
                    List<Biome.BiomeType> biomes = new List<Biome.BiomeType>();
                    biomes.Add(Biome.BiomeType.tree);
                    biomes.Add(Biome.BiomeType.forest);
                    ShowBiomes(point, blueprint.serviceReach, biomes, true, blueColor);
                }

                // Applies to every resource collector: a red circle on the building's own cell
                // when its biome is not in allowedTerrain.
                Biome currentSpot = Grid.instance.GetBiome(point);
                if(currentSpot != null) {
                    if(!blueprint.allowedTerrain.Contains(currentSpot.type)) AddCircle(point, redColor);
                }
            }
            
           
            
            if(blueprint.functionBridge && blueprint.buildInRiver) {
                ShowNarrowRivers(point, BuildingManager.routeReach, true, greenColor);
            }

            // Fields show, in blue, the allowed cells inside the service reach of each farm within
            // route reach.
            if(blueprint.functionField) ShowBuildingService(point, BuildingManager.routeReach, Building.Type.farm, blueprint.allowedTerrain, blueColor);

            if(blueprint.functionFarm) {
                ShowBiomes(point, blueprint.serviceReach, blueprint.allowedTerrain, true, greenColor);
            }
            if(blueprint.functionRefugeeCamp) {
                ShowBiomes(point, blueprint.serviceReach, blueprint.allowedTerrain, true, greenColor);
            }
            if(blueprint.type == Building.Type.refugeeTent) {
                ShowBuildingService(point, BuildingManager.routeReach, Building.Type.refugeeCamp, blueprint.allowedTerrain, blueColor);
            }

           
           


            if(blueprint.functionMarketplace) {
                ShowBiomes(point, blueprint.serviceReach, new List<Biome.BiomeType> {Biome.BiomeType.city}, true, blueColor);

                // Marketplaces, cannons, city halls and refugee camps show rings of existing
                // buildings of the same kind. The search radius is Area.areaSize times 3 for the
                // first two and times 5 for the last two. Cannon rings use rangedRange.
                Building[] markets = BuildingManager.instance.FindBuildingsInRange(point, Area.areaSize*3, Building.Type.marketplace);
                foreach(Building market in markets) {
                    ShowServiceCircle(market.GetBlueprint().serviceReach, market.point);
                }
            } else if(blueprint.functionCannon) {
                Building[] towers = BuildingManager.instance.FindCannonsInRange(point, Area.areaSize*3);
                foreach(Building tower in towers) {
                    ShowServiceCircle(tower.GetBlueprint().rangedRange, tower.point);
                }
            } else if(blueprint.functionCityHall) {
                Building[] buildings = BuildingManager.instance.FindBuildingsInRange(point, Area.areaSize*5, Building.Type.cityHall);
                foreach(Building building in buildings) {
                    ShowServiceCircle(building.GetBlueprint().serviceReach, building.point);
                }
            } else if(blueprint.functionRefugeeCamp) {
                 Building[] buildings = BuildingManager.instance.FindBuildingsInRange(point, Area.areaSize*5, Building.Type.refugeeCamp);
                foreach(Building building in buildings) {
                    ShowServiceCircle(building.GetBlueprint().serviceReach, building.point);
                }
            } else {
                ShowConstructionCircles(point);
            }

            ShowBlockBoxes(point, 20);
        }

        /// <summary>
        /// Finds buildings of the given type within range of point and shows the given biome cells
        /// around each one. The radius is that type's blueprint serviceReach, not the found
        /// building's own value.
        /// </summary>
        void ShowBuildingService(Point point, int range, Building.Type type, List<Biome.BiomeType> biomes, Color color) {
            int circleSkill = BuildingManager.instance.blueprints[(int)type].serviceReach;
            for(int i = point.x - range; i < point.x + range; i++) {
                for(int j = point.y - range; j < point.y + range; j++) {
                    Point p = new Point(i, j);
                    if(Point.Distance(point, p) < range) {
                        Building building = BuildingManager.instance.GetBuilding(p, false);
                        if(building != null) {
                            if(building.type == type) {
                                ShowBiomes(p, circleSkill, biomes, true, color);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Places a block box at height 0 on each cell within range that ground units cannot cross
        /// or that holds a wall with moveHendicap above 100000. Offsets run from -range to range-1,
        /// so range 20 scans 40 by 40 cells before the distance filter.
        /// </summary>
        public void ShowBlockBoxes(Point point, int range) {
            for(int i = -range; i < range; i++) {
                for(int j = -range; j < range; j++) {
                    Point   pt   = point + new Point(i, j);
                    if (Point.Distance(pt, point) <= range) {
                        bool flag = false;
                        Building building = BuildingManager.instance.GetBuilding(pt, false);
                        if(building != null) {
                            if(building.GetBlueprint().functionWall && building.GetBlueprint().moveHendicap > 100000f) flag = true;
                        }
                        if (!UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, pt) || flag) blockBoxPool.Request(blockBoxMaster).transform.position = new Vector3(pt.x + 0.5f, 0, pt.y + 0.5f);
                    }
                }
            }
        }
        /// <summary>
        /// Null buildings leave null entries, which ShowLines skips, so indexes still line up with
        /// the buildings array.
        /// </summary>
        Pathfinder[] Lines(Point point, Building[] buildings) {
            Pathfinder[] finders = new Pathfinder[buildings.Length];
            for(int i = 0; i < buildings.Length; i++) {
                if(buildings[i] != null) {
                    finders[i] = new Pathfinder(point, buildings[i].point, UnitBlueprint.MovementType.ground, 2048);
                }
            }
            return finders;
        }

        /// <summary>
        /// The last from/to drawn. A repeat call with equal vectors returns early without clearing
        /// or redrawing.
        /// </summary>
        Vector3 _unitsFrom = Vector3.zero;
        Vector3 _unitsTo = Vector3.zero;
        public void ShowUnitsInLine(Vector3 from, Vector3 to) {
            if(from == _unitsFrom && to == _unitsTo) return;
            _unitsFrom = from;
            _unitsTo = to;
            Clear();
            // LineOfUnits must return at least three arrays. All three are drawn, with each
            // position's x and y becoming world x and z.
            Vector2[][] positions = UnitManager.instance.LineOfUnits(from, to);
            for(int u = 0; u < 3; u++) {
                for(int i = 0; i < positions[u].Length; i++) {
                    AddCircle(new Vector3(positions[u][i].x, marksHeight, positions[u][i].y), greenColor);
                }
            }
            groundBIGarrowRenderer.enabled = true;
            groundBIGarrow.position = from;
            groundBIGarrow.LookAt(to);
            // LookAt aims the arrow at to, and this half turn about the vertical axis reverses it,
            // so its forward axis points away from to.
            groundBIGarrow.Rotate(Vector3.up, 180f);
        }

        /// <summary>
        /// arrow must hold at least two entries. The big arrow is aimed from arrow[0] to arrow[1]
        /// at height 0, with no half turn, unlike ShowUnitsInLine.
        /// </summary>
        public void ShowSprayVecs(Vector2[][] inputVectors, Vector2[] arrow) {
            Clear();

            for(int i = 0; i < inputVectors.Length; i++) {
                for(int j = 0; j < inputVectors[i].Length; j++) {
                    AddCircle(new Vector3(inputVectors[i][j].x, marksHeight, inputVectors[i][j].y), greenColor);
                }
            }
            groundBIGarrowRenderer.enabled = true;
            groundBIGarrow.position = new Vector3(arrow[0].x, 0f, arrow[0].y);
            groundBIGarrow.LookAt(new Vector3(arrow[1].x, 0f, arrow[1].y));
        }


        /// <summary>
        /// The fallback preview for most building types: rings of construction camps within three
        /// area sizes.
        /// </summary>
        public void ShowConstructionCircles(Point aroundPoint) {
            Building[] buildings = BuildingManager.instance.FindBuildingsInRange(aroundPoint, Area.areaSize*3, Building.Type.constructionCamp);
            foreach(Building building in buildings) {
                ShowServiceCircle(building.GetBlueprint().serviceReach, building.point);
            }
        }

        /// <summary>
        /// Scales the ring to the full diameter, so halfCircle 5 gives a scale of 10 on every axis.
        /// The height is forced to marksHeight after the half-cell offset.
        /// </summary>
        public void ShowServiceCircle(int halfCircle, Point point) {
            Vector3   pos    = Grid.PointToVec3(point) + Utils.halfVec;
                      pos.y  = marksHeight;
            GameObject go    = reachCirclePool.Request(reachCircleMaster);
                      go.transform.position = pos;
            float     size   = (float)halfCircle*2f;
                      go.transform.localScale = new Vector3(size, size, size);
        }
    }

}
