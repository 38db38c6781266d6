using UnityEngine;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;
using System.Collections.Concurrent;
using Priority_Queue;
using System.IO;

namespace Brinetor
{
    public class Areas
    {
        /// <summary>
        /// The sim whose buildings and biomes are read while populating, and whose safe lists
        /// RegisterEnemy and RegisterHive update. Several queries further down read
        /// SimManager.instance.sim instead. The comment inside RunPopulate notes that while a new
        /// sim's constructor runs, that sim is not yet SimManager's.
        /// </summary>
        Sim sim;
        /// <summary>
        /// Cells in row-major order: the cell at column x and row y sits at index y * areasWidth +
        /// x. The constructor fills the array, and Populate later assigns to it whatever the
        /// background task returns.
        /// </summary>
        public Area[] areas;
        /// <summary>
        /// Eight neighbour offsets, starting at (1,0) and stepping through each diagonal and
        /// straight neighbour in turn up to (1,1); areaDIRS uses the same order.
        /// </summary>
        public static readonly Point[] DIRS = new Point[] { new Point(1, 0), new Point(1, -1), new Point(0, -1), new Point(-1, -1), new Point(-1, 0), new Point(-1, 1), new Point(0, 1), new Point(1, 1) };
        /// <summary>
        /// Cell-space copy of DIRS. Index d here is the index used for groundLinks[d] and
        /// groundLinkCosts[d]. Petal p is built around areaDIRS[p], so waterLinks[p] also refers to
        /// direction p.
        /// </summary>
        public static readonly AreaPoint[] areaDIRS = new AreaPoint[] { new AreaPoint(1, 0), new AreaPoint(1, -1), new AreaPoint(0, -1), new AreaPoint(-1, -1), new AreaPoint(-1, 0), new AreaPoint(-1, 1), new AreaPoint(0, 1), new AreaPoint(1, 1) };
        /// <summary>
        /// The same eight directions scaled by 4; the second entry, for example, is (4,-4).
        /// </summary>
        public static readonly AreaPoint[] areaDIRSx4 = new AreaPoint[] { new AreaPoint(4, 0), new AreaPoint(4, -4), new AreaPoint(0, -4), new AreaPoint(-4, -4), new AreaPoint(-4, 0), new AreaPoint(-4, 4), new AreaPoint(0, 4), new AreaPoint(4, 4) };
        /// <summary>
        /// Number of whole cells across the map, from integer division. If a map were 100 tiles
        /// wide and a cell 8 tiles, this would be 12, and tiles 96 to 99 would have no column of
        /// their own. It is static, so each new Areas overwrites it for every reader.
        /// </summary>
        public static int areasWidth;
        public static int areasHeight;
        /// <summary>
        /// Cells whose storage buildings need RefreshConnections. AddRefreshArea fills the list
        /// without duplicates, and RefreshAreas works through it and clears it.
        /// </summary>
        List<Area> areasToRefresh;
        /// <summary>
        /// FIFO of cells whose ground links must be recomputed. AddRelinkArea enqueues each cell at
        /// most once while it waits, and RelinkAreas dequeues up to 16 per call.
        /// </summary>
        Queue<Area> areasToRelink;
        /// <summary>
        /// Cells added by RegisterBuilding or RegisterUnit, keyed by cell point. UnRegisterBuilding
        /// and UnRegisterUnit remove a cell only when its building list and unit list are both
        /// empty. Moving a unit out through RegisterUnit leaves the old cell in place, and enemies
        /// and hives never touch this dictionary.
        /// </summary>
        public Dictionary<AreaPoint, Area> activeAreas;//active areas for simulation
        /// <summary>
        /// One list of cell offsets per direction. FindWaterLinks tries each list in order to find
        /// a water neighbour; FillPetals fills the lists at the start of population.
        /// </summary>
        public List<AreaPoint>[] petals = new List<AreaPoint>[8];
        /// <summary>
        /// True while the population task runs, and RelinkAreas returns at once while it is set. It
        /// is static, so every Areas instance shares it, and each constructor resets it to false.
        /// </summary>
        public static bool populatingAreas = false;

        /// <summary>
        /// Creates one empty cell per grid position, then starts population without waiting for it.
        /// Meeting tiles, links and house lists are therefore not ready when the constructor
        /// returns.
        /// </summary>
        public Areas(Sim sim)
        {
            populatingAreas = false;
            this.sim = sim;
            // Both sizes are set before the array is built, so areas.Length equals areasWidth *
            // areasHeight, which GetAreaByAreaPoint relies on for its bounds check.
            areasWidth = Grid.mapWidth / Area.areaSize;
            areasHeight = Grid.mapHeight / Area.areaSize;
            areas = new Area[areasWidth * areasHeight];
            for (int x = 0; x < areasWidth; x++)
            {
                for (int y = 0; y < areasHeight; y++)
                {
                    // Uses the same y * areasWidth + x layout that GetAreaByAreaPoint reads.
                    areas[y * areasWidth + x] = new Area(new AreaPoint(x, y));                    
                }
            }
            areasToRefresh = new List<Area>();
            areasToRelink = new Queue<Area>();
            activeAreas = new Dictionary<AreaPoint, Area>();            
            // Populate is async void, so this call returns as soon as the work is handed to
            // Task.Run, and nothing here waits for it.
            Populate();
        }

        /// <summary>
        /// Awaits RunPopulate and stores its result in areas. The task fills and returns the same
        /// array it was given. On its NullReferenceException path it returns null, and that null is
        /// what gets stored.
        /// </summary>
        public async void Populate()
        {
            areas = await RunPopulate(areas);
        }

        /// <summary>
        /// Builds petals[0] through petals[7], one for each entry of areaDIRS. It must run before
        /// any FindWaterLinks call, which indexes petals[p] for every p.
        /// </summary>
        public void FillPetals()
        {
            for (int p = 0; p < 8; p++)
            {
                // The stem is the direction itself and the centre is three cells out along it. For
                // p = 1, areaDIRS is (1,-1), so the stem is (1,-1) and the centre is (3,-3).
                FillPetal(p, areaDIRS[p], new AreaPoint(areaDIRS[p].x * 3, areaDIRS[p].y * 3));
            }
        }

        /// <summary>
        /// Collects the stem plus the 3 by 3 block of offsets around the centre, ten offsets in
        /// all, and stores them sorted ascending by Point.DistanceFromZero. FindWaterLinks tries
        /// them in that order. For direction (1,0) the block spans x 2 to 4 and y -1 to 1, so the
        /// block reaches four cells out.
        /// </summary>
        void FillPetal(int leave, AreaPoint stem, AreaPoint center)
        {
            List<AreaPoint> outList = new List<AreaPoint>();
            outList.Add(stem);
            for (int x = -1; x < 2; x++)
            {
                for (int y = -1; y < 2; y++)
                {
                    outList.Add(new AreaPoint(center.x + x, center.y + y));
                }
            }
            // OrderBy is stable, so offsets with equal DistanceFromZero keep their insertion
            // order: the stem first, then the block column by column from x - 1 to x + 1, each
            // column running from y - 1 to y + 1.
            petals[leave] = new List<AreaPoint>(outList.OrderBy(x => Point.DistanceFromZero(new Point (x.x, x.y))));
        }

        /// <summary>
        /// Runs on a thread-pool thread through Task.Run. It either computes meeting tiles and
        /// links and saves them, or loads them through LinkSaveLoad. Then it queues relinks around
        /// existing bridges, walls and depots, and records every city-biome tile in its cell's
        /// houses list. It changes the array passed in and returns that array, or returns null when
        /// a NullReferenceException escapes the work.
        /// </summary>
        async Task<Area[]> RunPopulate(Area[] areas)
        {

            return await Task.Run(() =>
            {
                // Set before any work starts, so RelinkAreas, called from elsewhere, leaves
                // areasToRelink alone while links here are still being written.
                populatingAreas = true;
                try
                {
                    // A single counter shared by all four progress loops and never reset between
                    // them. A log message appears each time the count of columns passes 50,
                    // counting across loop boundaries.
                    int onePercent = 0;
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                                       
                    // The compute branch needs the petals for FindWaterLinks; they are filled on
                    // the load branch as well.
                    FillPetals();
                    // Recomputes when Links.bytes is missing from the data path, or when Grid's
                    // relinkType is anything but none. Links are loaded only when no relink is
                    // requested and the saved file exists.
                    if (!File.Exists(PathsAndDirs.DataPath() + "Links.bytes") || Grid.instance.relinkType != Grid.RelinkType.none)
                    {
                        //iterate through the sim (game world)
                        for (int i = 0; i < areasWidth; i++)
                        {
                            onePercent++;
                            if (onePercent > 50)
                            {
                                // The percentage is the column index over areasWidth, floored:
                                // column 51 of 200 logs 25%.
                                UnityEngine.Debug.Log("Ground meet points " + Mathf.FloorToInt(((float)i / (float)areasWidth * 100f)).ToString() + "%");
                                onePercent = 0;
                            }
                            for (int j = 0; j < areasHeight; j++)
                            {
                                // Every cell gets a ground meeting tile or null. FindMeetingPoint
                                // returns null when none of its candidate tiles around the cell
                                // middle is passable for ground units.
                                areas[j * areasWidth + i].groundMeeting = FindMeetingPoint(areas[j * areasWidth + i], UnitBlueprint.MovementType.ground);
                            }
                        }
                        for (int i = 0; i < areasWidth; i++)
                        {
                            onePercent++;
                            if (onePercent > 50)
                            {
                                UnityEngine.Debug.Log("Water meet points " + Mathf.FloorToInt(((float)i / (float)areasWidth * 100f)).ToString() + "%");
                                onePercent = 0;
                            }
                            for (int j = 0; j < areasHeight; j++)
                            {
                                int id = j * areasWidth + i;
                                // Cells with a ground meeting tile always get a water search.
                                // Cells without one are searched only on every fourth column and
                                // row, so cell (8,12) is searched but (9,12) is not.
                                if (areas[id].groundMeeting == null)
                                {
                                    // Petal offsets from FillPetal reach up to four cells out, the
                                    // same spacing as this sampling grid.
                                    if (i % 4 == 0 && j % 4 == 0)
                                    {
                                        FindWaterMeetingPoints(areas[id]);
                                    }
                                }
                                else
                                {
                                    FindWaterMeetingPoints(areas[id]);
                                } 
                            }
                        }                        
                        UnityEngine.Debug.Log("Found meet points");

                        // Full-map bounds by default. A partial relink narrows only the two link
                        // passes below; the meeting tiles above were already recomputed for every
                        // cell.
                        int xFrom = 0;
                        int xTo = areasWidth;
                        int yFrom = 0;
                        int yTo = areasHeight;
                        if(Grid.instance.relinkType == Grid.RelinkType.partial)
                        {
                            xFrom = Grid.instance.x1 / Area.areaSize;
                            xTo = Grid.instance.x2 / Area.areaSize;
                            // The y bounds come from y2 and then y1, so the loop below runs only
                            // when y2 is the smaller tile row. Tile coordinates are divided down
                            // to cell indices, and the end bounds are exclusive.
                            yFrom = Grid.instance.y2 / Area.areaSize;
                            yTo = Grid.instance.y1 / Area.areaSize;
                        }

                        // Each cell in range gets its eight ground links and costs, indexed like
                        // areaDIRS. A link is the neighbour's ground meeting tile, or null.
                        for (int i = xFrom; i < xTo; i++)
                        {
                            onePercent++;
                            if (onePercent > 50)
                            {
                                // Progress is still measured against the whole width, so a partial
                                // region that starts past column 0 logs percentages of the map,
                                // not of the region.
                                UnityEngine.Debug.Log("Ground links " + Mathf.FloorToInt(((float)i / (float)areasWidth * 100f)).ToString() + "%");
                                onePercent = 0;
                            }
                            for (int j = yFrom; j < yTo; j++)
                            {
                                int id = j * areasWidth + i;
                                for (int d = 0; d < 8; d++)
                                {
                                    float cost = 0f;
                                    areas[id].groundLinks[d] = FindLinkGround(areas[id], areaDIRS[d], out cost);
                                    areas[id].groundLinkCosts[d] = cost;
                                }
                            }
                        }
                        UnityEngine.Debug.Log("Found ground links");

                        for (int i = xFrom; i < xTo; i++)
                        {
                            onePercent++;
                            if (onePercent > 50)
                            {
                                UnityEngine.Debug.Log("Water links " + Mathf.FloorToInt(((float)i / (float)areasWidth * 100f)).ToString() + "%");
                                onePercent = 0;
                            }
                            for (int j = yFrom; j < yTo; j++)
                            {
                                int id = j * areasWidth + i;
                                // Uses the same sampling rule as the water meeting tiles, so every
                                // cell that could have a water meeting tile is visited.
                                // FindWaterLinks returns false at once for cells without one.
                                if (areas[id].groundMeeting == null)
                                {
                                    if (i % 4 == 0 && j % 4 == 0)
                                    {
                                        FindWaterLinks(areas[id]);
                                    }
                                }
                                else
                                {
                                    FindWaterLinks(areas[id]);
                                }
                            }
                        }
                        UnityEngine.Debug.Log("Found water links");

                        LinkSaveLoad linkSaveLoad = new LinkSaveLoad();
                        // Saves the whole array, including cells outside a partial region, whose
                        // links keep the values they had when this task started.
                        linkSaveLoad.Save(areas);

                        UnityEngine.Debug.Log("meetPoints and ground links populated in " + sw.ElapsedMilliseconds);
                    }
                    else
                    {
                        LinkSaveLoad linkSaveLoad = new LinkSaveLoad();
                        // On this branch nothing is computed here; the cells are filled by
                        // LinkSaveLoad.Load.
                        linkSaveLoad.Load(areas);
                    }
                    // Bridges, walls and depots change what ground is passable, so the cells
                    // around each one are queued for relinking. RelinkAreas will not process that
                    // queue until this task has finished.
                    // These areas' own sim: a new sim is not yet SimManager's while its
                    // constructor starts this task.
                    if(sim.safeListBuildings != null && sim.safeListBuildings.Count > 0)
                    {
                        for (int b = sim.safeListBuildings.Count - 1; b >= 0; b--)
                        {
                            if(sim.safeListBuildings[b].GetBlueprint().functionBridge || sim.safeListBuildings[b].GetBlueprint().functionWall || sim.safeListBuildings[b].GetBlueprint().functionDepot)
                            {
                                AddRelinkArea(sim.safeListBuildings[b].point);
                            }
                        }
                    }
                  // Logged only in the editor; the count is the queue length at this point.
                  if(UnityEngine.Application.isEditor) UnityEngine.Debug.Log(String.Format("Relinking {0} areas", areasToRelink.Count));

                    //find houses
                    int housesNum = 0;
                    // Visits every tile of the map, so the cost grows with width times height.
                    // Each city-biome tile becomes an entry in its cell's houses list, and later
                    // house searches fetch the House object for that point through
                    // BuildingManager.
                    for (int x = 0; x < Grid.mapWidth; x++)
                    {
                        for (int y = 0; y < Grid.mapHeight; y++)
                        {
                            Point p = new Point(x, y);
                            // Passes this instance's sim, as the relink loop above does, rather
                            // than SimManager's.
                            Biome biome = Grid.instance.GetBiome(p, sim);
                            if(biome != null && biome.type == Biome.BiomeType.city)
                            {
                                // The null check covers tiles whose cell lookup fails, such as
                                // tiles past the last whole row.
                                Area area = GetAreaFromWorldPoint(p);
                                if (area != null)
                                {
                                    if (area.houses == null)
                                    {
                                        area.houses = new List<Point>();
                                    }
                                    area.houses.Add(p);
                                    housesNum++;
                                }
                            }
                        }
                    }
                    if(UnityEngine.Application.isEditor) UnityEngine.Debug.Log("house count: " + housesNum);

                    sw.Stop();                    
                    if(UnityEngine.Application.isEditor) UnityEngine.Debug.Log("Areas populated in " + sw.ElapsedMilliseconds);

                    // Cleared just before returning, so RelinkAreas may start on the queue filled
                    // above.
                    populatingAreas = false;
                    return areas;
                }                
                catch (NullReferenceException) //in case the Areas were loaded and reinitialized while processing
                {
                    // The flag is cleared on this path too, because RelinkAreas stays idle while
                    // it is set. The null returned here is what Populate stores in areas.
                    populatingAreas = false;
                    UnityEngine.Debug.Log("Task was cancelled.");
                    return null;
                }
            });
        }

        /// <summary>
        /// Returns the neighbour's ground meeting tile when a ground path joins the two cells'
        /// meeting tiles, with that path's cost in cost. It returns null with cost 0 when either
        /// cell lacks a meeting tile, when the neighbour lookup fails, or when no path is found.
        /// </summary>
        Point FindLinkGround(Area area, AreaPoint direction, out float cost)
        {
            cost = 0;
            if(area.groundMeeting == null)
            {
                return null;
            }
            // A neighbour across the left or right edge wraps to the other side through
            // GetAreaByAreaPoint. A row of -1 is clamped to row 0, and one past the last row gives
            // null.
            Area otherArea = GetAreaByAreaPoint(area.areaPoint + direction);
            if (otherArea == null)
            {
                return null;
            }
            if(otherArea.groundMeeting == null)
            {
                return null;
            }
            Pathfinder finder = new Pathfinder(area.groundMeeting, otherArea.groundMeeting, UnitBlueprint.MovementType.ground, 1024);
            // A path of more than one point counts as a link. The cost comes from the neighbour
            // tile's entry in the finder's costSoFar.
            if(finder.path.Count > 1)
            {
                cost = finder.costSoFar[otherArea.groundMeeting];
                return otherArea.groundMeeting;
            }
            return null;
        }

        /// <summary>
        /// For each of the eight petals, tries the petal's offsets in sorted order and keeps the
        /// first cell whose water meeting tile a water path reaches from this cell's tile. That
        /// tile and its cost go under index p. Petals that find no cell leave waterLinks[p] as it
        /// was. Returns whether any petal linked; RunPopulate ignores the result.
        /// </summary>
        bool FindWaterLinks(Area area)
        {
            if(area.waterMeeting == null)
            {
                return false;
            }
            bool foundAtLeastOne = false;
            for (int p = 0; p < 8; p++)
            {
                for (int pp = 0; pp < petals[p].Count; pp++)
                {
                    // Offsets reach up to four cells out, so a link can join cells on the
                    // every-fourth sampling grid.
                    Area otherArea = GetAreaByAreaPoint(area.areaPoint + petals[p][pp]);
                    if (otherArea == null)
                    {
                        continue;
                    }
                    if (otherArea.waterMeeting == null)
                    {
                        continue;
                    }
                    Pathfinder finder = new Pathfinder(area.waterMeeting, otherArea.waterMeeting, UnitBlueprint.MovementType.water, 512);
                    if (finder.path.Count > 1)
                    {
                        // The first success ends this petal, so a later offset is never tried once
                        // an earlier one links, even if the later one would be cheaper.
                        area.waterLinks[p] = otherArea.waterMeeting;
                        area.waterLinkCosts[p] = finder.costSoFar[otherArea.waterMeeting];
                        foundAtLeastOne = true;
                        break;
                    }
                }
            }

            return foundAtLeastOne;
        }

        //search concentric boxes around middle of area to find meeting point for units coming to area
        public Point FindMeetingPoint(Area area, UnitBlueprint.MovementType movement)
        {
            // Scores candidate tiles around the cell middle by how much open room surrounds them
            // and returns the roomiest, or null when no candidate tile is passable. Candidates are
            // the offsets in Onions.onions[0] to [5] added to the middle. The queue priority is
            // 1000 minus the free-tile count, so the largest count leaves the queue first.
            SimplePriorityQueue<Point> points = new SimplePriorityQueue<Point>();
            // Middle tile of the cell: if the cell were at column 3 and 8 tiles wide, x would be 3
            // * 8 + 4 = 28. With an odd size, integer division rounds the half down.
            Point areaMiddle = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2, area.areaPoint.y * Area.areaSize + Area.areaSize / 2);
            int minFreeTiles = 0;
            for (int d = 0; d < 6; d++)
            {
                for (int p = 0; p < Onions.onions[d].Length; p++)
                {
                    Point point = new Point(areaMiddle.x + Onions.onions[d][p].x, areaMiddle.y + Onions.onions[d][p].y);
                    // Inner offset lists get bigger boxes: for d = 0 the half-width goes up to 6,
                    // for d = 5 only up to 1.
                    int closeFreeTiles = FreeAreaAround(point, 7 - d, movement);
                    // minFreeTiles is 0, so any candidate whose own tile is passable qualifies.
                    // FreeAreaAround returns 0 exactly when the candidate tile itself is blocked,
                    // so the returned tile is always passable.
                    if (closeFreeTiles > minFreeTiles)
                    {
                        // 1000 - free stays positive, because the largest box, half-width 6, holds
                        // only 169 tiles.
                        points.Enqueue(point, 1000 - closeFreeTiles);
                    }
                }
            }
            if (points.Count == 0)
            {
                return null;
            }
            return points.Dequeue();
        }

        /// <summary>
        /// Grows a square around point one step at a time, with half-width 0 up to boxSize - 1,
        /// counting passable tiles in the whole square. It stops after the first square that
        /// contains a blocked tile and returns the largest count seen, which includes that last,
        /// partly blocked square. Example: a passable centre gives 1, an open 3 by 3 gives 9, and a
        /// 5 by 5 with one blocked tile gives 24 and ends the loop, so the result is 24.
        /// </summary>
        int FreeAreaAround(Point point, int boxSize, UnitBlueprint.MovementType movement)
        {
            int maxFreeTiles = 0;
            for (int d = 0; d < boxSize; d++)
            {
                int freeTilesInBox = 0;
                bool stopLooking = false;
                // The whole square is recounted at each half-width rather than just its new ring,
                // so each step costs (2d+1) squared CanMoveOver calls.
                for (int x = point.x - d; x <= point.x + d; x++)
                {
                    for (int y = point.y - d; y <= point.y + d; y++)
                    {
                        if (UnitManager.instance.CanMoveOver(movement, new Point(x, y)))
                        {
                            freeTilesInBox++;
                        }
                        else
                        {
                            stopLooking = true;
                        }
                    }
                }
                if (freeTilesInBox > maxFreeTiles)
                {
                    maxFreeTiles = freeTilesInBox;
                }
                if (stopLooking)
                {
                    break;
                }
            }
            return maxFreeTiles;
        }
        
        /// <summary>
        /// Returns the first ground-passable tile on the edges of growing squares around the cell
        /// middle, or null. For half-width d it checks the row at +d with x from -d to d - 1, then
        /// the row at -d, then the columns at -d and +d with y from -d + 1 to d - 2. At d = 0 every
        /// loop is empty, so the middle tile itself is never tested, and the scan stops below half
        /// the cell size.
        /// </summary>
        public Point FindGroundMeetingPointsOld(Area area)//search concentric boxes around middle of area to find meeting point for units coming to area
        {            
            for (int d = 0; d < Area.areaSize / 2; d++)
            {
                for (int x = -d; x < d; x++)
                {
                    Point point = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 + x, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 + d);
                    if (MeetingPoint(point, UnitBlueprint.MovementType.ground))
                    {
                        return point;
                    }
                }
                for (int x = -d; x < d; x++)
                {
                    Point point = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 + x, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 - d);
                    if (MeetingPoint(point, UnitBlueprint.MovementType.ground))
                    {
                        return point;
                    }
                }
                for (int y = -d + 1; y < d - 1; y++)
                {
                    Point point = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 - d, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 + y);
                    if (MeetingPoint(point, UnitBlueprint.MovementType.ground))
                    {
                        return point;
                    }
                }
                for (int y = -d + 1; y < d - 1; y++)
                {
                    Point point = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 + d, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 + y);
                    if (MeetingPoint(point, UnitBlueprint.MovementType.ground))
                    {
                        return point;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same edge scan as FindGroundMeetingPointsOld, for water, writing the hit into
        /// waterMeeting. Each inner loop breaks on a hit, and the check after the four loops ends
        /// the search. The later side loops of the same half-width still test their first tile and,
        /// if it passes, overwrite waterMeeting with it.
        /// </summary>
        void FindWaterMeetingPoints(Area area)
        {
            // Reset first, so a cell with no water tile in the scan ends with null rather than a
            // tile from an earlier search.
            area.waterMeeting = null;
            for (int d = 0; d < Area.areaSize / 2; d++)
            {
                for (int x = -d; x < d; x++)
                {
                    Point point = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 + x, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 + d);
                    if (MeetingPoint(point, UnitBlueprint.MovementType.water))
                    {
                        area.waterMeeting = point;
                    }
                    if (area.waterMeeting != null)
                    {
                        break;
                    }
                }
                for (int x = -d; x < d; x++)
                {
                    Point point = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 + x, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 - d);
                    if (MeetingPoint(point, UnitBlueprint.MovementType.water))
                    {
                        area.waterMeeting = point;                        
                    }
                    if (area.waterMeeting != null)
                    {
                        break;
                    }
                }
                for (int y = -d + 1; y < d - 1; y++)
                {
                    Point point = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 - d, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 + y);
                    if (MeetingPoint(point, UnitBlueprint.MovementType.water))
                    {
                        area.waterMeeting = point;
                    }
                    if (area.waterMeeting != null)
                    {
                        break;
                    }
                }
                for (int y = -d + 1; y < d - 1; y++)
                {
                    Point point = new Point(area.areaPoint.x * Area.areaSize + Area.areaSize / 2 + d, area.areaPoint.y * Area.areaSize + Area.areaSize / 2 + y);
                    if (MeetingPoint(point, UnitBlueprint.MovementType.water))
                    {
                        area.waterMeeting = point;
                    }
                    if (area.waterMeeting != null)
                    {
                        break;
                    }
                }

                if(area.waterMeeting != null)
                { 
                    break;
                }
            }
        }

        /// <summary>
        /// A tile is a meeting tile exactly when UnitManager reports that the movement type can
        /// cross it.
        /// </summary>
        bool MeetingPoint(Point point, UnitBlueprint.MovementType movementType)
        {
            return UnitManager.instance.CanMoveOver(movementType, point);
        }

        /// <summary>
        /// Maps a cell point to its cell. Columns wrap once: -1 becomes areasWidth - 1 and
        /// areasWidth becomes 0, so only columns from -areasWidth to 2 * areasWidth - 1 stay in
        /// their own row. The row is clamped to 0 through areasHeight. With areasWidth 10 and
        /// areasHeight 8, row -2 becomes row 0, and row 8 gives index 80 or more, past the 80
        /// entries, so the result is null.
        /// </summary>
        public Area GetAreaByAreaPoint(AreaPoint areaPoint)
        {
            int xx = areaPoint.x;
            if (xx < 0) { xx = areasWidth + xx; }
            // x at or past areasWidth wraps once back around the width.
            if (xx >= areasWidth) { xx -= areasWidth; }

            int id = Mathf.Clamp(areaPoint.y, 0, areasHeight) * areasWidth + xx;
            // The upper check catches the clamped row areasHeight. The lower check applies only
            // when the wrapped column is still negative.
            if (areas.Length <= id)
            {
                return null;
            }
            else if (id < 0)
            {
                return null;
            }
            return areas[id];
        }

        /// <summary>
        /// Goes through Area.PointToArea, which rounds down, so tiles -1 through -areaSize map to
        /// cell -1, and GetAreaByAreaPoint wraps that to the last column.
        /// </summary>
        public Area GetAreaFromWorldPoint(Point point)//point in world, not in matrix!
        {
            return GetAreaByAreaPoint(Area.PointToArea(point));
        }

        /// <summary>
        /// Adds the building to the cell of its tile, and also to the cell's constructionSites
        /// while it is under construction, then marks the cell active. The cell must exist, because
        /// the lookup result is used without a null check. The buildings list has no duplicate
        /// check, so registering twice lists the building twice, while constructionSites and
        /// activeAreas stay unique.
        /// </summary>
        public void RegisterBuilding(Building building)
        {
            Area area = GetAreaFromWorldPoint(building.point);
            if (area.buildings == null)
            {
                area.buildings = new List<Building>();
            }
            area.buildings.Add(building);
            if(building.status == Building.Status.construction)
            {                
                if (area.constructionSites == null)
                {
                    area.constructionSites = new List<Building>();
                }
                if (!area.constructionSites.Contains(building))
                {
                    area.constructionSites.Add(building);
                }
            }
            if (!activeAreas.ContainsKey(area.areaPoint))
            {                
                activeAreas.Add(area.areaPoint, area);
            }
        }

        /// <summary>
        /// Undoes RegisterBuilding by looking up the cell from the building's current point, so the
        /// building must still be at the tile it was registered at. One occurrence is removed, and
        /// the cell leaves activeAreas only when it now has no buildings and no units. The
        /// construction-site entry is removed whatever the building's status is now.
        /// </summary>
        public void UnRegisterBuilding(Building building)
        {
            Area area = GetAreaFromWorldPoint(building.point);
            // A cell that never had a buildings list logs and returns before touching activeAreas
            // or constructionSites.
            if (area.buildings == null)
            {
                UnityEngine.Debug.Log("Unregistered building error");
                return;
            }
            area.buildings.Remove(building);
            if (area.buildings.Count == 0)
            {
                if (area.units == null || area.units.Count == 0)
                {
                    activeAreas.Remove(area.areaPoint);
                }
            }
            if(area.constructionSites != null)
            {
                if(area.constructionSites.Contains(building))
                {
                    area.constructionSites.Remove(building);
                }
            }
        }

        /// <summary>
        /// Records an enemy tile both in its cell and in sim.safeListEnemies. The cell is not made
        /// active, so cells holding only enemies stay out of activeAreas.
        /// </summary>
        public void RegisterEnemy(Point point)
        {
            Area area = GetAreaFromWorldPoint(point);
            if (area.enemies == null)
            {
                area.enemies = new List<Point>();
            }
            area.enemies.Add(point);
            sim.safeListEnemies.Add(point);
        }

        /// <summary>
        /// Removes one matching point from the cell and from the sim's list, and hands the point to
        /// the enemy spawner's toRemove list. If the cell never had an enemy list, it logs and
        /// returns before the spawner or the sim list are touched.
        /// </summary>
        public void UnRegisterEnemy(Point point)
        {
            Area area = GetAreaFromWorldPoint(point);
            if (area.enemies == null)
            {
                UnityEngine.Debug.Log("Unregistered enemy error");
                return;
            }
            area.enemies.Remove(point);
            Ground.instance.enemySpawner.toRemove.Add(point);
            sim.safeListEnemies.Remove(point);
        }

        /// <summary>
        /// Same pattern as RegisterEnemy, for hive tiles, using the cell's hives list and
        /// sim.safeListHive.
        /// </summary>
        public void RegisterHive(Point point)
        {
            Area area = GetAreaFromWorldPoint(point);
            if (area.hives == null)
            {
                area.hives = new List<Point>();
            }
            area.hives.Add(point);
            sim.safeListHive.Add(point);
        }

        /// <summary>
        /// Same pattern as UnRegisterEnemy, for hives, with the point queued on the spawner's
        /// toRemoveHive list.
        /// </summary>
        public void UnRegisterHive(Point point)
        {
            Area area = GetAreaFromWorldPoint(point);
            if (area.hives == null)
            {
                UnityEngine.Debug.Log("Unregistered hive error");
                return;
            }
            area.hives.Remove(point);
            Ground.instance.enemySpawner.toRemoveHive.Add(point);
            sim.safeListHive.Remove(point);
        }

        /// <summary>
        /// Call this after the unit's point has moved, passing the cell point it was in before. The
        /// unit is removed from that cell, with a log if it was not listed there, and added to the
        /// cell of its current point; with no old cell, it is only added. A move within one cell
        /// removes and re-adds the unit, and the old cell stays in activeAreas even when left
        /// empty.
        /// </summary>
        public void RegisterUnit(Unit unit, AreaPoint oldArea = null)//old area is where it was BEFORE move
        {
            if(oldArea != null)
            {
                Area oldAreaObj = GetAreaByAreaPoint(oldArea);
                if (oldAreaObj.units == null || !oldAreaObj.units.Contains(unit))
                {
                    UnityEngine.Debug.Log("Register unit error");
                }
                else
                {
                    oldAreaObj.units.Remove(unit);
                }
            }
            Area area = GetAreaFromWorldPoint(unit.point);
            if (area.units == null)
            {
                area.units = new List<Unit>();
            }
            area.units.Add(unit);
            // Adding without an old cell has no Contains check, so doing it twice lists the unit
            // twice.
            if (!activeAreas.ContainsKey(area.areaPoint))
            {
                activeAreas.Add(area.areaPoint, area);
            }
        }
       
        /// <summary>
        /// Looks up the cell from the unit's current point, so that point must lie in the cell the
        /// unit was last registered in. One entry is removed, the unit is queued on the unit
        /// spawner's toRemove list, and the cell drops out of activeAreas once it has no units and
        /// no buildings.
        /// </summary>
        public void UnRegisterUnit(Unit unit)
        {
            Area area = GetAreaFromWorldPoint(unit.point);
            if (area.units == null)
            {
                UnityEngine.Debug.Log("Unregistered unit error");
                return;
            }
            area.units.Remove(unit);
            Ground.instance.unitSpawner.toRemove.Add(unit);
            if (area.units.Count == 0)
            {
                if (area.buildings == null || area.buildings.Count == 0)
                {
                    activeAreas.Remove(area.areaPoint);
                }
            }
        }

        /// <summary>
        /// Returns the building of the given type and status closest to fromPoint within maxRange,
        /// by squared distance, or null. The window loops sample one tile per cell from fromPoint -
        /// maxRange - areaSize to fromPoint + maxRange + areaSize. Stepping by exactly one cell
        /// size puts consecutive samples in consecutive cells, and the extra cell on each side
        /// reaches the cells at both ends of the range wherever fromPoint sits inside its cell.
        /// </summary>
        public Building FindClosestBuilding(Point fromPoint, Building.Type type, Building.Status status, int maxRange)
        {
            SimplePriorityQueue<Building> buildings = new SimplePriorityQueue<Building>();
            // If a cell were 8 tiles wide, fromPoint.x 20 with maxRange 5 would sample x 7, 15, 23
            // and 31, which are cells 0 to 3 and cover tiles 15 to 25, all that the range can
            // reach.
            for (int x = fromPoint.x - maxRange - Area.areaSize; x <= fromPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = fromPoint.y - maxRange - Area.areaSize; y <= fromPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {
                                if (building.type == type && building.status == status)
                                {
                                    // The cell scan covers more than the range, so the
                                    // straight-distance check decides membership. Squared distance
                                    // ranks candidates in the same order as distance.
                                    if (Point.Distance(fromPoint, building.point) <= maxRange)
                                    {
                                        buildings.Enqueue(building, Point.SquareDist(fromPoint, building.point));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (buildings.Count > 0)
            {
                Building building = buildings.Dequeue();
                return building;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Same search as the overload above without the type filter: the nearest building of the
        /// given status within maxRange.
        /// </summary>
        public Building FindClosestBuilding(Point fromPoint, Building.Status status, int maxRange)
        {
            SimplePriorityQueue<Building> buildings = new SimplePriorityQueue<Building>();
            for (int x = fromPoint.x - maxRange - Area.areaSize; x <= fromPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = fromPoint.y - maxRange - Area.areaSize; y <= fromPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {
                                if (building.status == status)
                                {
                                    if (Point.Distance(fromPoint, building.point) <= maxRange)
                                    {
                                        buildings.Enqueue(building, Point.SquareDist(fromPoint, building.point));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (buildings.Count > 0)
            {
                Building building = buildings.Dequeue();
                return building;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Returns every building of the type and status within maxRange. Buildings waiting in
        /// buildingsToAdd are checked separately from the cell lists and added too.
        /// </summary>
        public Building[] GetBuildings(Point aroundPoint, Building.Type type, int maxRange, Building.Status status)
        {
            List<Building> buildings = new List<Building>();
            for (int x = aroundPoint.x - maxRange - Area.areaSize; x <= aroundPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = aroundPoint.y - maxRange - Area.areaSize; y <= aroundPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {
                                if (building.type == type && building.status == status)
                                {
                                    float distance = Point.Distance(aroundPoint, building.point);
                                    if (distance <= maxRange)
                                    {
                                        buildings.Add(building);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The pending list is read from SimManager's sim, not from this instance's sim field.
            foreach(Building building in SimManager.instance.sim.buildingsToAdd)
            {
                if (building.type == type && building.status == status)
                {
                    float distance = Point.Distance(aroundPoint, building.point);
                    if (distance <= maxRange)
                    {
                        buildings.Add(building);
                    }
                }
            }
            return buildings.ToArray();
        }
        /// <summary>
        /// As above without the status filter; pending buildings of the type are included too.
        /// </summary>
        public Building[] GetBuildings(Point aroundPoint, Building.Type type, int maxRange)
        {
            List<Building> buildings = new List<Building>();
            for (int x = aroundPoint.x - maxRange - Area.areaSize; x <= aroundPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = aroundPoint.y - maxRange - Area.areaSize; y <= aroundPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {
                                if (building.type == type)
                                {
                                    float distance = Point.Distance(aroundPoint, building.point);
                                    if (distance <= maxRange)
                                    {
                                        buildings.Add(building);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            foreach (Building building in SimManager.instance.sim.buildingsToAdd)
            {
                if (building.type == type)
                {
                    float distance = Point.Distance(aroundPoint, building.point);
                    if (distance <= maxRange)
                    {
                        buildings.Add(building);
                    }
                }
            }
            return buildings.ToArray();
        }
                
        /// <summary>
        /// Every building in range whatever its type or status, without the pending list. The queue
        /// is keyed on distance and its contents are returned through ToArray.
        /// </summary>
        public Building[] GetBuildings(Point aroundPoint, int maxRange)
        {
            SimplePriorityQueue<Building> buildings = new SimplePriorityQueue<Building>();
            for (int x = aroundPoint.x - maxRange - Area.areaSize; x <= aroundPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = aroundPoint.y - maxRange - Area.areaSize; y <= aroundPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {   
                                float distance = Point.Distance(aroundPoint, building.point);
                                if (distance <= maxRange)
                                {
                                    buildings.Enqueue(building, distance);
                                }                                    
                            }
                        }
                    }
                }
            }
            return buildings.ToArray();
        }

        /// <summary>
        /// Buildings within maxRange whose blueprint has functionResourceCollector, cast to
        /// StorageBuilding with as.
        /// </summary>
        public StorageBuilding[] GetSuppliers(Point aroundPoint, int maxRange)
        {
            List<StorageBuilding> buildings = new List<StorageBuilding>();
            for (int x = aroundPoint.x - maxRange - Area.areaSize; x <= aroundPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = aroundPoint.y - maxRange - Area.areaSize; y <= aroundPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {
                                if(building.GetBlueprint().functionResourceCollector)
                                {
                                    if (Point.Distance(aroundPoint, building.point) <= maxRange)
                                    {
                                        buildings.Add(building as StorageBuilding);
                                    }
                                }
                                
                            }
                        }
                    }
                }
            }
            return buildings.ToArray();
        }

        /// <summary>
        /// Logistics buildings within maxRange that can exchange stock with a building of blueprint
        /// aroundBuilding. At least one of the two blueprints must have a storage type other than
        /// none, and they must not both be onlyOutside. A candidate then qualifies when some
        /// material index is allowed by aroundBuilding's default storage values and enabled in the
        /// candidate's storage; the break adds each candidate only once.
        /// </summary>
        public StorageBuilding[] GetConstructionMarks(BuildingBlueprint aroundBuilding, Point aroundPoint, int maxRange)
        {
            List<StorageBuilding> buildings = new List<StorageBuilding>();
            for (int x = aroundPoint.x - maxRange - Area.areaSize; x <= aroundPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = aroundPoint.y - maxRange - Area.areaSize; y <= aroundPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {
                                BuildingBlueprint blueprint = building.GetBlueprint();
                                if (blueprint.functionLogistics && Point.Distance(aroundPoint, building.point) <= maxRange)
                                {
                                    StorageBuilding sb = building as StorageBuilding;
                                    if(aroundBuilding.storageType != BuildingBlueprint.StorageType.none || blueprint.storageType != BuildingBlueprint.StorageType.none)
                                    {
                                        // For example, aroundBuilding with none and a candidate
                                        // with onlyOutside pass both tests, while two onlyOutside
                                        // blueprints fail this one.
                                        if(aroundBuilding.storageType != BuildingBlueprint.StorageType.onlyOutside || blueprint.storageType != BuildingBlueprint.StorageType.onlyOutside)
                                        {
                                            // If material 2 is allowed in aroundBuilding's
                                            // defaults and enabled in the candidate's storage, the
                                            // candidate is added and the loop stops there.
                                            for (int m = 0; m < aroundBuilding.storageDefaultValues.Length; m++)
                                            {
                                                if (aroundBuilding.storageDefaultValues[m].allowed && sb.storage.enabled[m])
                                                {
                                                    buildings.Add(sb);
                                                    break;
                                                }
                                            }
                                        }    
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return buildings.ToArray();
        }

        /// <summary>
        /// Radius in tiles used by CanSpawnBugs. It is static, so a change affects every instance.
        /// </summary>
        public static int minClearSpawnRange = 10;

        /// <summary>
        /// Picks one building for a constructor to work on: a construction site that still needs
        /// work, or a damaged building, both strictly within maxRange. Destroyed buildings are
        /// skipped, walls when an enemy stands on their tile, and other buildings when enemies are
        /// within 5 tiles. Candidates are ranked by ConstructionWeight, lowest first, and the
        /// winner is returned, or null.
        /// </summary>
        public Building FindConstructionSite(Point around, int maxRange, Unit forUnit)
        {
            SimplePriorityQueue<Building, int> buildings = new SimplePriorityQueue<Building, int>();
            for (int x = around.x - maxRange - Area.areaSize; x <= around.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = around.y - maxRange - Area.areaSize; y <= around.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));                    
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {
                                if(building.status != Building.Status.destroyed)
                                {
                                    if (building.GetBlueprint().functionWall)
                                    {
                                        if (SimManager.instance.sim.horde.EnemyPresent(building.point))
                                        {
                                            continue;
                                        }
                                    }
                                    else//building other than wall
                                    {
                                        if (SimManager.instance.sim.horde.EnemyPresentAround(building.point,5))
                                        {
                                            continue;
                                        }
                                    }
                                    if (building.status == Building.Status.construction)
                                    {
                                        // Construction sites count only when strictly closer than
                                        // maxRange and not marked passed.
                                        if (Point.Distance(around, building.point) < maxRange)
                                        {
                                            if (!building.constructionSite.passed)//is not bridge constured by the other side of the map
                                            {                                                
                                                // At health exactly 1 a site is offered at once when
                                                // all material has arrived and nobody is building
                                                // it. Otherwise it is offered only when a missing
                                                // material has supply nearby that the current
                                                // constructors cannot cover.
                                                if (building.Health() == 1f)//has health, but more resources are required to build upgrades
                                                {
                                                    if (building.constructionSite.AllMatsDelivered())
                                                    {
                                                        if (building.constructors == null || building.constructors.Count == 0)
                                                        {
                                                            buildings.Enqueue(building, ConstructionWeight(around, building, maxRange));
                                                            continue;//stop -- construction has all the material
                                                        }
                                                    }
                                                    // Per material, what the storages around 'around'
                                                    // hold, plus 1 when a gather spot is found. Only
                                                    // materials still missing at the site are non-zero.
                                                    int[] inRange = ConstrMatCountsInArea(around, building);
                                                    bool haveAllMats = true;
                                                    int deliveredAndComing = 0;
                                                    // Stops at the first needed material that is short,
                                                    // counting delivered and incoming loads, and that
                                                    // has supply in range. Materials after it add
                                                    // nothing to deliveredAndComing.
                                                    for (int i = 0; i < inRange.Length; i++)
                                                    {
                                                        if (building.GetBlueprint().ConstructionMaterials(building.point)[i] > 0)
                                                        {
                                                            int deliveredOrComing = building.constructionSite.DeliveredOrComingMat(i);
                                                            deliveredAndComing += deliveredOrComing;
                                                            if (deliveredOrComing < building.GetBlueprint().ConstructionMaterials(building.point)[i] && inRange[i] > 0)//delivered and units coming and supply buildings - each time a unit takes something from the supply building also counts for the need
                                                            {
                                                                haveAllMats = false;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    // Example: 10 wood needed and 4 delivered or coming,
                                                    // with stock nearby. haveAllMats is false, and the
                                                    // shortfall is 10 - 4 = 6. With a combined
                                                    // constructor capacity of 5 the site is queued; with
                                                    // 6 it is not, since the crew can already carry the
                                                    // rest. The total from AmountOfConstructionMats is
                                                    // set against a deliveredAndComing that summed only
                                                    // the materials up to the short one.
                                                    bool haveEnoughMats = !haveAllMats && building.ColectiveConstructorsCapacity() >= (building.GetBlueprint().AmountOfConstructionMats(building.point) - deliveredAndComing);
                                                    if (!haveAllMats && !haveEnoughMats)//for upgrades, more resources are nessecary
                                                    {                                                        
                                                        buildings.Enqueue(building, ConstructionWeight(around, building, maxRange));
                                                    }
                                                }else
                                                {
                                                    // Sites at any other health are offered only while
                                                    // nobody is building them.
                                                    if (building.constructors == null || building.constructors.Count == 0)
                                                    {
                                                        buildings.Enqueue(building, ConstructionWeight(around, building, maxRange));
                                                    }
                                                }
                                            }
                                        }
                                    }else if (building.Health() < building.GetBlueprint().hitpoints && Point.Distance(around, building.point) < maxRange)
                                    {
                                        // For damaged finished buildings, barbed wire is dropped
                                        // when its cell counts more than 200 enemies and otherwise
                                        // gets 50 added. Other non-wall buildings get 50 added
                                        // when their cell counts more than 200. Walls keep the
                                        // plain weight.
                                        int weight = ConstructionWeight(around, building, maxRange);
                                        if(building.type == Building.Type.barbedWire)
                                        {
                                            Area checkArea = SimManager.instance.sim.areas.GetAreaFromWorldPoint(building.point);
                                            if(checkArea != null && checkArea.EnemyTotalCount() > 200f)
                                            {
                                                continue;
                                            }else
                                            {
                                                weight += 50;
                                            }
                                        }else if(!building.GetBlueprint().functionWall)
                                        {
                                            Area checkArea = SimManager.instance.sim.areas.GetAreaFromWorldPoint(building.point);
                                            if (checkArea != null && checkArea.EnemyTotalCount() > 200f)
                                            {
                                                weight += 50;
                                            }
                                        }
                                        buildings.Enqueue(building, weight);
                                    }
                                }                                
                            }
                        }
                    }
                }
            }
            if (buildings.Count > 0)
            {
                Building building = buildings.Dequeue();
                return building;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Counts construction sites of one type strictly within maxRange with no enemy on their
        /// tile that still need work. A site at health exactly 1 is skipped once all material has
        /// arrived, and a site at any other health is skipped while it has constructors. Unlike
        /// FindConstructionSite, it does not check constructionSite.passed.
        /// </summary>
        public int ConstructionSites(Point around, int maxRange, Building.Type buildingType)
        {
            int count = 0;
            for (int x = around.x - maxRange - Area.areaSize; x <= around.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = around.y - maxRange - Area.areaSize; y <= around.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {
                                if (building.status != Building.Status.destroyed)
                                {
                                    if (building.type == buildingType)
                                    {
                                        // Only an enemy on the site's own tile excludes it;
                                        // enemies nearby do not.
                                        if (!SimManager.instance.sim.horde.EnemyPresent(building.point))
                                        {
                                            if (building.status == Building.Status.construction)
                                            {
                                                if (Point.Distance(around, building.point) < maxRange)
                                                {                                                    
                                                    if (building.Health() == 1f)//has health, but more resources are required to build upgrades
                                                    {
                                                        if (building.constructionSite.AllMatsDelivered())
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (building.constructors != null && building.constructors.Count > 0)
                                                        {
                                                            continue;
                                                        }
                                                    }
                                                    count++;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// FindConstructionSite limited to the listed building types, with three changes. Every
        /// type is skipped only when an enemy stands on its own tile. A site at health 1 is also
        /// offered when forUnit already carries material for it. Damaged finished buildings get the
        /// plain ConstructionWeight with no enemy-count adjustment.
        /// </summary>
        public Building FindConstructionSite(Point around, int maxRange, Unit forUnit, List<Building.Type> ofTypes)
        {
            SimplePriorityQueue<Building, int> buildings = new SimplePriorityQueue<Building, int>();
            for (int x = around.x - maxRange - Area.areaSize; x <= around.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = around.y - maxRange - Area.areaSize; y <= around.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {
                                if(ofTypes.Contains(building.type))
                                {
                                    if (building.status != Building.Status.destroyed)
                                    {
                                        if (!SimManager.instance.sim.horde.EnemyPresent(building.point))
                                        {
                                            if (building.status == Building.Status.construction)
                                            {
                                                if (Point.Distance(around, building.point) < maxRange)
                                                {
                                                    if (!building.constructionSite.passed)//is not bridge constured by the other side of the map
                                                    {
                                                        if (building.Health() == 1f)//has health, but more resources are required to build upgrades
                                                        {
                                                            if (building.constructionSite.AllMatsDelivered())
                                                            {
                                                                if (building.constructors == null || building.constructors.Count == 0)
                                                                {
                                                                    buildings.Enqueue(building, ConstructionWeight(around, building, maxRange));
                                                                    continue;//stop -- construction has all the material                                                
                                                                }
                                                            }
                                                            // A unit already holding suitable material is sent
                                                            // whatever the storages around hold.
                                                            if (forUnit.mats.ContainsMatForConstruction(building))
                                                            {
                                                                buildings.Enqueue(building, ConstructionWeight(around, building, maxRange));
                                                                continue;
                                                            }
                                                            int[] inRange = ConstrMatCountsInArea(around, building);
                                                            bool haveAllMats = true;
                                                            int deliveredAndComing = 0;
                                                            for (int i = 0; i < inRange.Length; i++)
                                                            {
                                                                if (building.GetBlueprint().ConstructionMaterials(building.point)[i] > 0)
                                                                {
                                                                    int deliveredOrComing = building.constructionSite.DeliveredOrComingMat(i);
                                                                    deliveredAndComing += deliveredOrComing;
                                                                    if (deliveredOrComing < building.GetBlueprint().ConstructionMaterials(building.point)[i] && inRange[i] > 0)//delivered and units coming and supply buildings - each time a unit takes something from the supply building also counts for the need
                                                                    {
                                                                        haveAllMats = false;
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                            bool haveEnoughMats = !haveAllMats && building.ColectiveConstructorsCapacity() >= (building.GetBlueprint().AmountOfConstructionMats(building.point) - deliveredAndComing);
                                                            if (!haveAllMats && !haveEnoughMats)//for upgrades, more resources are nessecary
                                                            {
                                                                buildings.Enqueue(building, ConstructionWeight(around, building, maxRange));
                                                            }
                                                        }else
                                                        {
                                                            if (building.constructors == null || building.constructors.Count == 0)
                                                            {
                                                                buildings.Enqueue(building, ConstructionWeight(around, building, maxRange));
                                                            }
                                                        }
                                                    }
                                                }
                                            }else if (building.Health() < building.GetBlueprint().hitpoints && Point.Distance(around, building.point) < maxRange)
                                            {
                                                buildings.Enqueue(building, ConstructionWeight(around, building, maxRange));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (buildings.Count > 0)
            {
                Building building = buildings.Dequeue();
                return building;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Lower is better. The weight is squared distance, plus 10 per constructor already
        /// assigned, plus 5 * maxRange scaled by the health fraction and floored. Example: a site 3
        /// and 4 tiles away gives 25, two constructors add 20, and maxRange 20 at 50 of 100
        /// hitpoints adds 50, for 95 in all. A healthier building or a busier site sinks in the
        /// queue.
        /// </summary>
        int ConstructionWeight(Point fromPoint, Building building, int maxRange)//force the fine as well to be considered
        {
            int weight = Point.SquareDist(fromPoint, building.point);
            if(building.constructors != null)
            {
                weight += building.constructors.Count * 10;//punish if another unit has already recieved the assigment - but if took super long, another unit can join
            }
            float fineBonus = (5f * maxRange) * (building.Health() / building.GetBlueprint().hitpoints);
            weight += Mathf.FloorToInt(fineBonus);
            return weight;
        }
        /// <summary>
        /// Finds the house within maxRange whose water is below House.ResourceNeed, preferring the
        /// lowest ground walking cost from point. A ground flood from point, built with maxRange
        /// and maxRange * 1.5, supplies the costs, and houses missing from its costSoFar are
        /// ignored. A house whose inhabitants[1] is not -1 costs 5 more.
        /// </summary>
        public House FindThirstyHouse(Point point, int maxRange, Unit forUnit)
        {
            SimplePriorityQueue<House, float> houses = new SimplePriorityQueue<House, float>();
            FloodUnitWalkPathfinder floodFinder = new FloodUnitWalkPathfinder(point, maxRange, maxRange * 1.5f, UnitBlueprint.MovementType.ground);
            for (int x = point.x - maxRange - Area.areaSize; x <= point.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = point.y - maxRange - Area.areaSize; y <= point.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if(area != null)
                    {
                        if(area.houses != null)
                        {
                            // House points come from the cell lists built during population.
                            // GetHouse may return null for a point, and such points are skipped.
                            for (int h = area.houses.Count - 1; h >= 0; h--)
                            {
                                House house = BuildingManager.instance.GetHouse(area.houses[h]);
                                if(house != null)
                                {
                                    if (house.water < House.ResourceNeed())
                                    {
                                        if (floodFinder.costSoFar.ContainsKey(house.point) && Point.Distance(point, house.point) <= maxRange)
                                        {
                                            float cost = floodFinder.costSoFar[house.point];
                                            if (house.inhabitants[1] != -1)
                                            {
                                                cost += 5f;
                                            }
                                            houses.Enqueue(house, cost);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (houses.Count > 0)
            {
                House house = houses.Dequeue();
                return house;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Like FindThirstyHouse, but for food, and only for houses whose inhabitants[1] is above
        /// -1. The 5-point penalty applies when inhabitants[2] is not -1.
        /// </summary>
        public House FindHungryHouse(Point point, int maxRange, Unit forUnit)
        {
            SimplePriorityQueue<House, float> houses = new SimplePriorityQueue<House, float>();
            FloodUnitWalkPathfinder floodFinder = new FloodUnitWalkPathfinder(point, maxRange, maxRange * 1.5f, UnitBlueprint.MovementType.ground);
            for (int x = point.x - maxRange - Area.areaSize; x <= point.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = point.y - maxRange - Area.areaSize; y <= point.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.houses != null)
                        {
                            for (int h = area.houses.Count - 1; h >= 0; h--)
                            {
                                House house = BuildingManager.instance.GetHouse(area.houses[h]);
                                if (house != null)
                                {
                                    if (house.inhabitants[1] > -1)//there are more than one inhabitant
                                    {
                                        if (house.food < House.ResourceNeed())
                                        {
                                            if (floodFinder.costSoFar.ContainsKey(house.point) && Point.Distance(point, house.point) <= maxRange)
                                            {
                                                float cost = floodFinder.costSoFar[house.point];
                                                if (house.inhabitants[2] != -1)
                                                {
                                                    cost += 5f;
                                                }
                                                houses.Enqueue(house, cost);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (houses.Count > 0)
            {
                House house = houses.Dequeue();
                return house;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Looks for a house with liberation below 100 and no enemy within 5 tiles, reached by the
        /// ground flood (built with maxRange and maxRange * 2) and within maxRange, cheapest walk
        /// first. Two passes feed one queue: houses listed in cells, then city tiles found by
        /// walking Onions.onions[0] to [maxRange - 1] around point. The second pass creates a House
        /// in simData.houses for any such tile that has none, so the search itself adds houses.
        /// </summary>
        public House FindRuinedHouse(Point point, int maxRange, Unit forUnit)
        {
            SimplePriorityQueue<House, float> houses = new SimplePriorityQueue<House, float>();
            FloodUnitWalkPathfinder floodFinder = new FloodUnitWalkPathfinder(point, maxRange, maxRange * 2f, UnitBlueprint.MovementType.ground);
            for (int x = point.x - maxRange - Area.areaSize; x <= point.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = point.y - maxRange - Area.areaSize; y <= point.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.houses != null)
                        {
                            for (int h = area.houses.Count - 1; h >= 0; h--)
                            {   
                                House house = BuildingManager.instance.GetHouse(area.houses[h]);
                                if (house != null)
                                {
                                    if (!SimManager.instance.sim.horde.EnemyPresentAround(house.point,5))
                                    {
                                        if(house.liberation < 100f)
                                        {
                                            if (floodFinder.costSoFar.ContainsKey(house.point) && Point.Distance(point, house.point) <= maxRange)
                                            {
                                                houses.Enqueue(house, floodFinder.costSoFar[house.point]);
                                            }
                                        }                                        
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Onions.onions must have at least maxRange entries for this loop to stay in bounds.
            for (int r = 0; r < maxRange; r++)
            {
                for (int p = 0; p < Onions.onions[r].Length; p++)
                {
                    Point currPoint = point + Onions.onions[r][p];
                    // GetBiome is called here without a sim, unlike the call in RunPopulate.
                    Biome biome = Grid.instance.GetBiome(currPoint);
                    if(biome != null)
                    {
                        if(biome.type == Biome.BiomeType.city)
                        {
                            if (floodFinder.costSoFar.ContainsKey(currPoint) && Point.Distance(point, currPoint) <= maxRange)
                            {
                                // Only tiles the flood reached and within straight range get a
                                // House created.
                                if (!SimManager.instance.sim.simData.houses.ContainsKey(currPoint))
                                {
                                    SimManager.instance.sim.simData.houses.Add(currPoint, new House(currPoint));
                                }
                                House house = BuildingManager.instance.GetHouse(currPoint);
                                if (house.liberation < 100f && !SimManager.instance.sim.horde.EnemyPresentAround(house.point, 5))
                                {
                                    houses.Enqueue(house, floodFinder.costSoFar[house.point]);
                                }
                            }
                        }
                    }
                }
            }
            if (houses.Count > 0)
            {
                House house = houses.Dequeue();                
                return house;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the reachable house within maxRange whose ragProduction is 0 or less, cheapest
        /// ground walk first, or null. The flood is built with maxRange and maxRange * 2.
        /// </summary>
        public House FindHouseWithRag(Point point, int maxRange, Unit forUnit)
        {
            SimplePriorityQueue<House, float> houses = new SimplePriorityQueue<House, float>();
            FloodUnitWalkPathfinder floodFinder = new FloodUnitWalkPathfinder(point, maxRange, maxRange * 2f, UnitBlueprint.MovementType.ground);
            for (int x = point.x - maxRange - Area.areaSize; x <= point.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = point.y - maxRange - Area.areaSize; y <= point.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.houses != null)
                        {
                            for (int h = area.houses.Count - 1; h >= 0; h--)
                            {
                                Point housePoint = area.houses[h];
                                House house = BuildingManager.instance.GetHouse(housePoint);
                                if (house != null)
                                {
                                    if (house.ragProduction <= 0f)
                                    {
                                        if (floodFinder.costSoFar.ContainsKey(house.point) && Point.Distance(point, house.point) <= maxRange)
                                        {
                                            float cost = floodFinder.costSoFar[house.point];
                                            houses.Enqueue(house, cost);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (houses.Count > 0)
            {
                House house = houses.Dequeue();
                return house;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Counts house tiles in the scanned cells that appear in the ground flood's costSoFar.
        /// There is no straight-distance check, so houses in the margin cells count whenever the
        /// flood reached them.
        /// </summary>
        public int NumOfHouses(Point point, int maxRange)
        {
            int num = 0;
            FloodUnitWalkPathfinder floodFinder = new FloodUnitWalkPathfinder(point, maxRange, maxRange * 1.5f, UnitBlueprint.MovementType.ground);
            for (int x = point.x - maxRange - Area.areaSize; x <= point.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = point.y - maxRange - Area.areaSize; y <= point.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.houses != null)
                        {
                            for (int h = area.houses.Count - 1; h >= 0; h--)
                            {
                                if(floodFinder.costSoFar.ContainsKey(area.houses[h]))
                                {
                                    num ++;
                                }
                            }
                        }
                    }
                }
            }
            
            return num;
        }

        /// <summary>
        /// Finds a StorageBuilding with health other than 0 that holds at least one available unit
        /// of matType, reached by the ground flood and within maxRange, cheapest walk first.
        /// Returns true and sets storage, or false with storage null.
        /// </summary>
        public bool LookForResourceInBuildings(Point aroundPoint, int maxRange, Mats.Type matType, out StorageBuilding storage)//has priority
        {
            storage = null;
            SimplePriorityQueue<StorageBuilding, float> buildings = new SimplePriorityQueue<StorageBuilding, float>();
            FloodUnitWalkPathfinder floodFinder = new FloodUnitWalkPathfinder(aroundPoint, maxRange, maxRange, UnitBlueprint.MovementType.ground);
            for (int x = aroundPoint.x - maxRange - Area.areaSize; x <= aroundPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = aroundPoint.y - maxRange - Area.areaSize; y <= aroundPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {
                                if (building is StorageBuilding)
                                {
                                    if (building.Health() != 0f)
                                    {
                                        StorageBuilding storageBuilding = building as StorageBuilding;
                                        if (storageBuilding.storage.NumOfMats(matType, MatContainer.MatAmountParam.available) > 0)
                                        {
                                            if (floodFinder.costSoFar.ContainsKey(storageBuilding.point) && Point.Distance(aroundPoint, storageBuilding.point) <= maxRange)
                                            {
                                                float cost = floodFinder.costSoFar[storageBuilding.point];
                                                buildings.Enqueue(storageBuilding, cost);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (buildings.Count > 0)
            {
                StorageBuilding building = buildings.Dequeue();
                storage = building;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as the overload above, but skips buildings of excludeBuildingType.
        /// </summary>
        public bool LookForResourceInBuildings(Point aroundPoint, int maxRange, Mats.Type matType, Building.Type excludeBuildingType, out StorageBuilding storage)//ignore excluded type (like construction site)
        {
            storage = null;
            SimplePriorityQueue<StorageBuilding, float> buildings = new SimplePriorityQueue<StorageBuilding, float>();
            FloodUnitWalkPathfinder floodFinder = new FloodUnitWalkPathfinder(aroundPoint, maxRange, maxRange, UnitBlueprint.MovementType.ground);
            for (int x = aroundPoint.x - maxRange - Area.areaSize; x <= aroundPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = aroundPoint.y - maxRange - Area.areaSize; y <= aroundPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {
                                if (building is StorageBuilding)
                                {
                                    if (building.Health() != 0f)
                                    {
                                        if (building.type != excludeBuildingType)
                                        {
                                            StorageBuilding storageBuilding = building as StorageBuilding;
                                            if (storageBuilding.storage.NumOfMats(matType, MatContainer.MatAmountParam.available) > 0)
                                            {
                                                if (floodFinder.costSoFar.ContainsKey(storageBuilding.point) && Point.Distance(aroundPoint, storageBuilding.point) <= maxRange)
                                                {
                                                    float cost = floodFinder.costSoFar[storageBuilding.point];
                                                    buildings.Enqueue(storageBuilding, cost);
                                                }
                                            }
                                        }  
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (buildings.Count > 0)
            {
                StorageBuilding building = buildings.Dequeue();
                storage = building;
                return true;
            }
            return false;
        }

        /// <summary>
        /// How LookForMaterial was resolved: nothing found, a storage building, or a gather tile.
        /// </summary>
        public enum FindResult
        {
            notFound,
            foundInBuilding,
            foundGather
        }
        
        /// <summary>
        /// Result of LookForMaterial. Only the field that matches findResult is set; the other is
        /// null.
        /// </summary>
        public struct MatFound
        {
            public FindResult findResult;
            public StorageBuilding building;
            public Point gather;
        }

        /// <summary>
        /// Chooses between fetching matType from a storage building and gathering it from the land,
        /// whichever scores lower. A building scores its ground walk cost minus a bonus of a third
        /// of its available stock, capped at forUnit's carry capacity. A gather tile scores the
        /// walk cost to the tile, or to the nearest reached tile when the flood did not reach it. A
        /// gather tile replaces the building only when strictly cheaper, so ties go to the
        /// building.
        /// </summary>
        public MatFound LookForMaterial(Point aroundPoint, int maxRange, Mats.Type matType, Unit forUnit = null)//has priority
        {
            // Starting best score; a gather tile costing 1,000,000 or more is never chosen.
            float minimumCost = 1000000f;
            MatFound result;
            result.findResult = FindResult.notFound;
            result.building = null;
            result.gather = null;
            SimplePriorityQueue<StorageBuilding, float> buildings = new SimplePriorityQueue<StorageBuilding, float>();            
            FloodUnitWalkPathfinder floodFinder = new FloodUnitWalkPathfinder(aroundPoint, maxRange, maxRange, UnitBlueprint.MovementType.ground);
            for (int x = aroundPoint.x - maxRange - Area.areaSize; x <= aroundPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = aroundPoint.y - maxRange - Area.areaSize; y <= aroundPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {
                                if (building is StorageBuilding)
                                {
                                    if (building.Health() != 0f)
                                    {
                                        StorageBuilding storageBuilding = building as StorageBuilding;
                                        int numOfMats = storageBuilding.storage.NumOfMats(matType, MatContainer.MatAmountParam.available);
                                        if (numOfMats > 0)
                                        {
                                            // Unlike LookForResourceInBuildings there is no
                                            // straight-distance check, so any storage in the
                                            // scanned cells that the flood reached is a candidate.
                                            if (floodFinder.costSoFar.ContainsKey(storageBuilding.point))
                                            {
                                                float cost = floodFinder.costSoFar[storageBuilding.point];
                                                int forUnitCriteria = 0;
                                                if (forUnit != null)
                                                {
                                                    // Example: 30 available with capacity 8 gives min(30
                                                    // / 3, 8) = 8, so a building 12 away scores 4. With
                                                    // 5 available the bonus is 1 and it scores 11, and
                                                    // with 2 available integer division gives a bonus of
                                                    // 0. Without a unit the bonus is always 0.
                                                    forUnitCriteria = Mathf.Clamp(numOfMats / 3, 0, forUnit.mats.capacity);
                                                }//having a high amount matters in choosing the building to go, but not too much
                                                if(cost - forUnitCriteria < minimumCost)
                                                {
                                                    minimumCost = cost - forUnitCriteria;
                                                }
                                                buildings.Enqueue(storageBuilding, cost - forUnitCriteria);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (buildings.Count > 0)
            {
                StorageBuilding building = buildings.Dequeue();
                result.findResult = FindResult.foundInBuilding;
                result.building = building;
                result.gather = null;                
            }
            // Scans every tile from aroundPoint - maxRange up to but not including aroundPoint +
            // maxRange, so the square is one tile shorter on the high side.
            if (MatManager.instance.blueprints[(int)matType].isGatherResource)
            {
                for (int x = aroundPoint.x - maxRange; x < aroundPoint.x + maxRange; x++)
                {
                    for (int y = aroundPoint.y - maxRange; y < aroundPoint.y + maxRange; y++)
                    {
                        Point point = new Point(x, y);
                        int amountLeft;
                        Biome biome = Grid.instance.GetBiome(point, out amountLeft);
                        if (biome != null)
                        {
                            if (biome.resource == matType)
                            {
                                if (amountLeft > 0)
                                {
                                    if (floodFinder.costSoFar.ContainsKey(point))
                                    {
                                        float cost = floodFinder.costSoFar[point];
                                        // Continuing the example, a building scoring 4 loses to a
                                        // gather tile costing 3 but beats one costing 4 or 5.
                                        if (cost < minimumCost)
                                        {
                                            minimumCost = cost;
                                            result.findResult = FindResult.foundGather;
                                            result.gather = point;
                                            result.building = null;
                                        }
                                    }else
                                    {
                                        // The reported gather point stays the resource tile
                                        // itself; only the cost comes from the closest reached
                                        // tile.
                                        Point close = floodFinder.NearestAccesible(point);
                                        if(close != null)
                                        {
                                            if(floodFinder.costSoFar.ContainsKey(close))
                                            {
                                                float cost = floodFinder.costSoFar[close];
                                                if (cost < minimumCost)
                                                {
                                                    minimumCost = cost;
                                                    result.findResult = FindResult.foundGather;
                                                    result.gather = point;
                                                    result.building = null;
                                                }
                                            }
                                        }
                                    } 
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the unit that should bring ammoType to aroundPoint, or null. Idle supply units
        /// carrying the ammo score their floored straight distance. Storage buildings holding it
        /// score their floored distance plus the weight of their chosen worker, and that worker is
        /// returned. The lowest score under 1000 wins, and on equal scores the first one found is
        /// kept.
        /// </summary>
        public Unit LookForAmmo(Point aroundPoint, int maxRange, Mats.Type ammoType)//has priority
        {
            int minFoundWeight = 1000;
            Unit closestSupplier = null;
            for (int x = aroundPoint.x - maxRange - Area.areaSize; x <= aroundPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = aroundPoint.y - maxRange - Area.areaSize; y <= aroundPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int k = area.units.Count - 1; k >= 0; k--)
                            {
                                Unit u = area.units[k];
                                if (u.Health() != 0f)
                                {
                                    // Units whose blueprint lists no ready supplies are never
                                    // picked.
                                    if (u.GetBlueprint().readySupplies.Count != 0)//not all of the units recieve supply
                                    {
                                        if(u.CurrentAction() == null)
                                        {
                                            if(!u.ActionTypeScheduled(Action.Type.supplyAmmo))
                                            {
                                                if(u.mats.NumOfMats(ammoType, MatContainer.MatAmountParam.stored) != 0)//may not keep materials
                                                {
                                                    // Distances are floored to whole tiles, so 4.9
                                                    // counts as 4, both against maxRange and in the
                                                    // weight.
                                                    int distance = Mathf.FloorToInt(Point.Distance(aroundPoint, u.point));
                                                    if (distance <= maxRange)
                                                    {
                                                        int unitWeight = distance;
                                                        if (unitWeight < minFoundWeight)
                                                        {
                                                            minFoundWeight = unitWeight;
                                                            closestSupplier = u;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (area.buildings != null)
                        {
                            for (int e = area.buildings.Count - 1; e >= 0; e--)
                            {
                                if (area.buildings[e] is StorageBuilding)
                                {
                                    StorageBuilding building = area.buildings[e] as StorageBuilding;
                                    if (building.Health() != 0f)
                                    {
                                        if (building.workers.Count != 0)
                                        {
                                            if(building.GetBlueprint().functionStorage)
                                            {
                                                int distance = 0;
                                                if (building.storage.NumOfMats(ammoType, MatContainer.MatAmountParam.available) > 0)
                                                {
                                                    distance = Mathf.FloorToInt(Point.Distance(aroundPoint, building.point));
                                                    if (distance <= maxRange)
                                                    {
                                                        // requestWeight accumulates over the loop and never
                                                        // drops, so the first worker that passes the checks
                                                        // is the one chosen: its weight is 10 when it is
                                                        // busy and 0 when idle. Example: workers [busy,
                                                        // idle] pick the busy one with weight 10, because
                                                        // the idle one also sees 10, and 10 is not below 10.
                                                        int lowestWorkersWeight = 1000;
                                                        int requestWeight = 0;
                                                        int bestWorkerIndex = -1;
                                                        for (int w = 0; w < building.workers.Count; w++)
                                                        {
                                                            if (!building.workers[w].ActionTypeScheduled(Action.Type.supplyAmmo))
                                                            {
                                                                if (building.workers[w].GetBlueprint().movementType != UnitBlueprint.MovementType.water)//ignore sailors
                                                                {
                                                                    if (building.workers[w].CurrentAction() != null)
                                                                    {
                                                                        requestWeight += 10;//they may be carrying something to the building, waste of actions
                                                                    }
                                                                    if (requestWeight < lowestWorkersWeight)
                                                                    {
                                                                        lowestWorkersWeight = requestWeight;
                                                                        bestWorkerIndex = w;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // A building whose workers are all scheduled for
                                                        // ammo supply or move on water offers no one and is
                                                        // passed over.
                                                        if (bestWorkerIndex != -1)
                                                        {
                                                            int unitWeight = distance + lowestWorkersWeight;
                                                            if (unitWeight < minFoundWeight)
                                                            {
                                                                minFoundWeight = unitWeight;
                                                                closestSupplier = building.workers[bestWorkerIndex];
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (closestSupplier != null)
            {
                return closestSupplier;
            }
            return null;
        }

        /// <summary>
        /// Finds the nearest open StorageBuilding within maxRange that is allowed to hold matType
        /// and has room for at least matAmount, or null.
        /// </summary>
        public StorageBuilding LookForMatDeposit(Point aroundPoint, int maxRange, Mats.Type matType, int matAmount)
        {
            SimplePriorityQueue<StorageBuilding, int> buildings = new SimplePriorityQueue<StorageBuilding, int>();
            for (int x = aroundPoint.x - maxRange - Area.areaSize; x <= aroundPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = aroundPoint.y - maxRange - Area.areaSize; y <= aroundPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building in area.buildings)
                            {
                                if (building is StorageBuilding)
                                {
                                    StorageBuilding storageBuilding = building as StorageBuilding;
                                    // Permission comes from the blueprint's default storage
                                    // values, not from the building's current storage settings.
                                    if (storageBuilding.GetBlueprint().storageDefaultValues[(int)matType].allowed)
                                    {
                                        if (storageBuilding.status == Building.Status.open)
                                        {
                                            if (storageBuilding.storage.NumOfMats(matType, MatContainer.MatAmountParam.freeStorage) >= matAmount)
                                            {
                                                // Ranks by squared distance, while the reach check
                                                // uses the straight distance.
                                                int distance = Point.SquareDist(building.point, aroundPoint);
                                                if (Point.Distance(building.point, aroundPoint) <= maxRange)
                                                {
                                                    buildings.Enqueue(storageBuilding, distance);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (buildings.Count > 0)
            {
                StorageBuilding building = buildings.Dequeue();
                return building;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Tells whether any material the construction site still lacks can be had near
        /// aroundPoint. It first checks for a storage within ActionConstruct.lookForMatRange
        /// holding some of it, then for a gather spot found by FindNearestResource within
        /// MatManager.resourceSearchDistance. It returns false for buildings not under
        /// construction, without a site, or lacking nothing.
        /// </summary>
        public bool ConstrMatsInArea(Point aroundPoint, Building building)
        {
            List<Mats.Type> types = new List<Mats.Type>();
            BuildingBlueprint blueprint = building.GetBlueprint();                                    
            if (building.status != Building.Status.construction)
            {
                return false;
            }
            if(building.constructionSite == null)
            {
                return false;
            }
            // A material counts as missing when the blueprint needs some and fewer have been
            // delivered. Loads on their way are not counted here.
            for (int h = 0; h < blueprint.ConstructionMaterials(building.point).Length; h++)
            {
                if (blueprint.ConstructionMaterials(building.point)[h] > 0 && building.constructionSite.delivered[h] < blueprint.ConstructionMaterials(building.point)[h])
                {
                    types.Add((Mats.Type)h);
                }
            }
            if (types.Count == 0)
            {
                return false;
            }

            // The window uses ActionConstruct.lookForMatRange, not a range from the caller.
            for (int x = aroundPoint.x - ActionConstruct.lookForMatRange - Area.areaSize; x <= aroundPoint.x + ActionConstruct.lookForMatRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = aroundPoint.y - ActionConstruct.lookForMatRange - Area.areaSize; y <= aroundPoint.y + ActionConstruct.lookForMatRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building2 in area.buildings)
                            {
                                if (building2 is StorageBuilding)
                                {
                                    if(Point.Distance(aroundPoint, building2.point) <= ActionConstruct.lookForMatRange)
                                    {                                        
                                        StorageBuilding storageBuilding = building2 as StorageBuilding;
                                        foreach (Mats.Type mat in types)
                                        {
                                            if (storageBuilding.storage.NumOfMats(mat, MatContainer.MatAmountParam.available) > 0)
                                            {
                                                return true;
                                            }
                                        }
                                    }                                    
                                }
                            }
                        }
                    }
                }
            }

            // Only gatherable materials get the land search, and each one runs a fresh flood fill.
            foreach (Mats.Type mat in types)
            {
                if(MatManager.instance.blueprints[(int)mat].isGatherResource)
                {
                    if (FindNearestResource(aroundPoint, mat, MatManager.resourceSearchDistance) != null)
                    {
                        return true;
                    }
                }                    
            }
            return false;
        }

        /// <summary>
        /// For each still-missing material, totals the available stock in storages within
        /// ActionConstruct.lookForMatRange, and adds 1 more for a gatherable material when a spot
        /// is found nearby. Example: two storages holding 3 and 4 stone plus a reachable stone spot
        /// give 8 at the stone index. Materials that are not missing stay 0.
        /// </summary>
        public int[] ConstrMatCountsInArea(Point aroundPoint, Building building)
        {            
            // Sized by the number of material types, so callers index it with (int)Mats.Type. In
            // the early returns it comes back all zero.
            int[] counts = new int[MatManager.NumOfMatTypes()];
            List<Mats.Type> types = new List<Mats.Type>();
            BuildingBlueprint blueprint = building.GetBlueprint();
            if (building.status != Building.Status.construction)
            {
                return counts;
            }
            if (building.constructionSite == null)
            {
                return counts;
            }
            for (int h = 0; h < blueprint.ConstructionMaterials(building.point).Length; h++)
            {
                if (blueprint.ConstructionMaterials(building.point)[h] > 0 && building.constructionSite.delivered[h] < blueprint.ConstructionMaterials(building.point)[h])
                {
                    types.Add((Mats.Type)h);
                }
            }
            if (types.Count == 0)
            {
                return counts;
            }

            for (int x = aroundPoint.x - ActionConstruct.lookForMatRange - Area.areaSize; x <= aroundPoint.x + ActionConstruct.lookForMatRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = aroundPoint.y - ActionConstruct.lookForMatRange - Area.areaSize; y <= aroundPoint.y + ActionConstruct.lookForMatRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            foreach (Building building2 in area.buildings)
                            {
                                if (building2 is StorageBuilding)
                                {
                                    if (Point.Distance(aroundPoint, building2.point) <= ActionConstruct.lookForMatRange)
                                    {
                                        StorageBuilding storageBuilding = building2 as StorageBuilding;
                                        foreach (Mats.Type mat in types)
                                        {
                                            counts[(int)mat] += storageBuilding.storage.NumOfMats(mat, MatContainer.MatAmountParam.available);                                            
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            foreach (Mats.Type mat in types)
            {
                if (MatManager.instance.blueprints[(int)mat].isGatherResource)
                {
                    if (FindNearestResource(aroundPoint, mat, MatManager.resourceSearchDistance) != null)
                    {
                        counts[(int)mat] ++;
                    }
                }
            }
            return counts;
        }

        /// <summary>
        /// Calls RefreshConnections on every storage building in the queued cells, then empties the
        /// list. A cell queued several times since the last call is handled once, because
        /// AddRefreshArea keeps the list unique.
        /// </summary>
        public void RefreshAreas()//refreshing connections is might be a bit cpu intensive, so I do it after list refresh
        {
            foreach (Area area in areasToRefresh)
            {
                if (area.buildings != null)
                {
                    foreach (Building building in area.buildings)
                    {
                        if (building is StorageBuilding)
                        {
                            (building as StorageBuilding).RefreshConnections();
                        }
                    }
                }
            }
            areasToRefresh.Clear();
        }

        /// <summary>
        /// Queues each cell in the window around aroundPoint, covering range tiles plus one cell on
        /// every side, for the next RefreshAreas. List.Contains makes each insert a linear scan.
        /// </summary>
        public void AddRefreshArea(Point aroundPoint, int range)
        {
            for (int x = aroundPoint.x - range - Area.areaSize; x <= aroundPoint.x + range + Area.areaSize; x += Area.areaSize)
            {
                for (int y = aroundPoint.y - range - Area.areaSize; y <= aroundPoint.y + range + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (!areasToRefresh.Contains(area))
                        {
                            areasToRefresh.Add(area);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the eight ground links of up to 16 queued cells per call, oldest first. It
        /// does nothing while population runs, so the cells RunPopulate queues wait until its links
        /// exist.
        /// </summary>
        public void RelinkAreas()
        {           
            if(populatingAreas)
            {   
                return;
            }
            for (int t = 0; t < 16; t++)//16 links per tick, giving priority for set up areas
            {
                if (areasToRelink.Count == 0)
                {
                    return;
                }
                Area area = areasToRelink.Dequeue();
                // Only ground links are rebuilt. A relinked cell keeps its meeting tile and its
                // water links, so links still start and end at tiles chosen during population.
                for (int d = 0; d < 8; d++)
                {
                    float cost = 0f;
                    area.groundLinks[d] = FindLinkGround(area, areaDIRS[d], out cost);
                    area.groundLinkCosts[d] = cost;
                }
            }
        }

        /// <summary>
        /// Queues the 3 by 3 block of cells around the cell of aroundPoint, sampling one tile per
        /// cell at -areaSize, 0 and +areaSize on each axis. The neighbours are included because
        /// their ground links end at this cell's meeting tile.
        /// </summary>
        public void AddRelinkArea(Point aroundPoint)
        {
            for (int x = aroundPoint.x - Area.areaSize; x <= aroundPoint.x + Area.areaSize; x += Area.areaSize)
            {
                for (int y = aroundPoint.y - Area.areaSize; y <= aroundPoint.y + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        // Queue.Contains keeps a cell from being queued twice while it waits, at
                        // the cost of a linear scan each time.
                        if(!areasToRelink.Contains(area))
                        {
                            areasToRelink.Enqueue(area);
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// True once RelinkAreas has emptied the queue.
        /// </summary>
        public bool AllAreasRelinked()
        {
            return areasToRelink.Count == 0;
        }

        /// <summary>
        /// Nearest living unit within maxRange that is not riding in a vehicle, by straight
        /// distance, or null.
        /// </summary>
        public Unit FindClosestUnit(Point fromPoint, int maxRange)
        {
            SimplePriorityQueue<Unit> units = new SimplePriorityQueue<Unit>();
            for (int x = fromPoint.x - maxRange - Area.areaSize; x <= fromPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = fromPoint.y - maxRange - Area.areaSize; y <= fromPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int u = area.units.Count - 1; u >= 0; u--)
                            {
                                Unit unit = area.units[u];
                                if(unit.Health() != 0f)
                                {
                                    if (unit.inVehicle == null)//is not in vehicle
                                    {
                                        float distance = Point.Distance(unit.point, fromPoint);
                                        if (distance <= maxRange)
                                        {
                                            units.Enqueue(unit, distance);
                                        }
                                    }
                                }                                
                            }
                        }
                    }

                }
            }
            if (units.Count > 0)
            {
                Unit unit = units.Dequeue();
                return unit;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Nearest unit of the given type within maxRange, by straight distance. Health and vehicle
        /// status are not checked.
        /// </summary>
        public Unit FindClosestUnit(Point fromPoint, int maxRange, Unit.Type type)
        {
            SimplePriorityQueue<Unit> units = new SimplePriorityQueue<Unit>();
            for (int x = fromPoint.x - maxRange - Area.areaSize; x <= fromPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = fromPoint.y - maxRange - Area.areaSize; y <= fromPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int u = area.units.Count - 1; u >= 0; u--)
                            {
                                Unit unit = area.units[u];
                                if(unit.type == type)
                                {
                                    float distance = Point.Distance(unit.point, fromPoint);
                                    if (distance <= maxRange)
                                    {
                                        units.Enqueue(unit, distance);
                                    }
                                }
                            }
                        }
                    }

                }
            }
            if (units.Count > 0)
            {
                Unit unit = units.Dequeue();
                return unit;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Nearest unit with no workplace and no queued actions within maxRange, by straight
        /// distance. Health is not checked.
        /// </summary>
        public Unit FindClosestFreeUnit(Point fromPoint, int maxRange)
        {
            SimplePriorityQueue<Unit> units = new SimplePriorityQueue<Unit>();
            for (int x = fromPoint.x - maxRange - Area.areaSize; x <= fromPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = fromPoint.y - maxRange - Area.areaSize; y <= fromPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int u = area.units.Count - 1; u >= 0; u--)
                            {
                                Unit unit = area.units[u];
                                if ((unit.GetWorkplace() == null) && unit.actions.Count <= 0)
                                {                                    
                                    float distance = Point.Distance(unit.point, fromPoint);
                                    if (distance <= maxRange)
                                    {
                                        units.Enqueue(unit, distance);
                                    }
                                }
                            }
                        }
                    }

                }
            }
            if (units.Count > 0)
            {
                Unit unit = units.Dequeue();
                return unit;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Nearest uncrewed unit of the given vehicle type within maxRange. It checks the cell
        /// lists and then the units still pending in SimManager's sim.unitsToAdd.
        /// </summary>
        public Unit FindClosestFreeVehicle(Point fromPoint, int maxRange, Unit.Type vehicle)
        {
            SimplePriorityQueue<Unit> units = new SimplePriorityQueue<Unit>();
            for (int x = fromPoint.x - maxRange - Area.areaSize; x <= fromPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = fromPoint.y - maxRange - Area.areaSize; y <= fromPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int u = area.units.Count - 1; u >= 0; u--)
                            {
                                Unit unit = area.units[u];
                                if(unit.type == vehicle)
                                {
                                    if ((unit.crew == null || unit.crew.Count <= 0))
                                    {
                                        float distance = Point.Distance(unit.point, fromPoint);
                                        if (distance <= maxRange)
                                        {
                                            units.Enqueue(unit, distance);
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            //look for units to add too
            foreach (Unit unit in SimManager.instance.sim.unitsToAdd)
            {
                // Pending units go through the same type, crew and range checks.
                if(unit.type == vehicle)
                {
                    if ((unit.crew == null || unit.crew.Count <= 0))
                    {
                        float distance = Point.Distance(unit.point, fromPoint);
                        if (distance <= maxRange)
                        {
                            units.Enqueue(unit, distance);
                        }
                    }
                }
            }
            if (units.Count > 0)
            {
                Unit unit = units.Dequeue();
                return unit;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Buffer shared by FindUnitsInRange and FindUnitsOnPoint. Each call clears it and returns
        /// a ToArray copy, so an array already handed out is unaffected by later calls.
        /// </summary>
        List<Unit> unitsInRange = new List<Unit>();
        /// <summary>
        /// Every living unit within maxRange of fromPoint, in cell scan order.
        /// </summary>
        public Unit[] FindUnitsInRange(Point fromPoint, int maxRange)
        {
            unitsInRange.Clear();
            for (int x = fromPoint.x - maxRange - Area.areaSize; x <= fromPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = fromPoint.y - maxRange - Area.areaSize; y <= fromPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int u = area.units.Count - 1; u >= 0; u--)
                            {
                                Unit unit = area.units[u];
                                if (unit.Health() > 0)
                                {
                                    if (Point.Distance(fromPoint, unit.point) <= maxRange)
                                    {
                                        unitsInRange.Add(unit);
                                    }
                                }
                            }
                        }
                    }

                }
            }
            return unitsInRange.ToArray();
        }

        /// <summary>
        /// Living units whose point equals point under ==, found through that tile's cell only.
        /// </summary>
        public Unit[] FindUnitsOnPoint(Point point)
        {
            unitsInRange.Clear();
            Area area = GetAreaFromWorldPoint(point);
            if (area != null)
            {
                if (area.units != null)
                {
                    for (int u = area.units.Count - 1; u >= 0; u--)
                    {
                        Unit unit = area.units[u];
                        if (unit.Health() > 0)
                        {
                            if (unit.point == point)
                            {
                                unitsInRange.Add(unit);
                            }
                        }
                    }
                }
            }

            return unitsInRange.ToArray();
        }

        /// <summary>
        /// Reused buffer for FindTargetsInRange, cleared on each call and copied out.
        /// </summary>
        List<Point> targetsInRange = new List<Point>();
        /// <summary>
        /// Collects the points of living units, living buildings and houses with liberation above 0
        /// within maxRange. A tile can appear more than once when several of these stand on it.
        /// </summary>
        public Point[] FindTargetsInRange(Point fromPoint, int maxRange)
        {
            targetsInRange.Clear();
            for (int x = fromPoint.x - maxRange - Area.areaSize; x <= fromPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = fromPoint.y - maxRange - Area.areaSize; y <= fromPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int u = area.units.Count - 1; u >= 0; u--)
                            {
                                Unit unit = area.units[u];
                                if (unit.Health() > 0)
                                {
                                    if (Point.Distance(fromPoint, unit.point) <= maxRange)
                                    {
                                        targetsInRange.Add(unit.point);
                                    }
                                }
                            }
                        }

                        if(area.buildings != null)
                        {
                            for (int b = area.buildings.Count - 1; b >= 0; b--)
                            {
                                Building building = area.buildings[b];
                                if (building.Health() > 0)
                                {
                                    if (Point.Distance(fromPoint, building.point) <= maxRange)
                                    {
                                        targetsInRange.Add(building.point);
                                    }
                                }
                            }
                        }

                        if(area.houses != null)
                        {
                            for (int b = area.houses.Count - 1; b >= 0; b--)
                            {
                                House house = BuildingManager.instance.GetHouse(area.houses[b]);
                                if (house != null)
                                {
                                    if (house.liberation > 0f)
                                    {
                                        if (Point.Distance(fromPoint, area.houses[b]) <= maxRange)
                                        {
                                            targetsInRange.Add(area.houses[b]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return targetsInRange.ToArray();
        }

        /// <summary>
        /// Picks the injured non-vehicle unit within maxRange that a healer should treat, lowest
        /// weight first. The weight is distance plus the health fraction times 100, with 50 more
        /// each for having a medic, being a housekeeper, or not being Wounded. Example: 6 tiles at
        /// 30 of 100 hitpoints gives 36, or 86 with a medic. A unit on foot is skipped when its
        /// action forbids healing or enemies are around; a unit in a vehicle counts only while the
        /// vehicle has no actions, without the action check.
        /// </summary>
        public Unit FindUnitToHeal(Point fromPoint, int maxRange, Unit forUnit)
        {
            SimplePriorityQueue<Unit> units = new SimplePriorityQueue<Unit>();
            for (int x = fromPoint.x - maxRange - Area.areaSize; x <= fromPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = fromPoint.y - maxRange - Area.areaSize; y <= fromPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int u = area.units.Count - 1; u >= 0; u--)
                            {
                                Unit unit = area.units[u];
                                // Vehicles themselves are never candidates, only the units riding
                                // in them.
                                if (!unit.FullHealth() && !unit.GetBlueprint().isVehicle)
                                {                                   
                                    float distance = Point.Distance(unit.point, fromPoint);
                                    if (distance <= maxRange)
                                    {
                                        Action.Type unitActionType = unit.CurrentActionType();
                                        if (unit.inVehicle == null)
                                        {
                                            if (!Action.DontHealMe(unitActionType))
                                            {
                                                if (!SimManager.instance.sim.horde.EnemyPresentAround(unit.point))
                                                {
                                                    float weight =  distance + ((unit.Health() / unit.GetBlueprint().hitpoints) * 100f);//she will do this initial check of multiple units
                                                    if (unit.medic != null)
                                                    {
                                                        weight += 50f;
                                                    }
                                                    if (unit.type == Unit.Type.housekeeper)
                                                    {
                                                        weight += 50f;
                                                    }   
                                                    if(!unit.Wounded())
                                                    {
                                                        weight += 50f;
                                                    }
                                                    units.Enqueue(unit, weight);
                                                }
                                            }
                                        }
                                        else if (unit.inVehicle.actions.Count <= 0)
                                        {
                                            if (!SimManager.instance.sim.horde.EnemyPresentAround(unit.point))
                                            {
                                                float weight = distance + ((unit.Health() / unit.GetBlueprint().hitpoints) * 100f);//she will do this initial check of multiple units
                                                if (unit.medic != null)
                                                {
                                                    weight += 50f;
                                                }
                                                if (unit.type == Unit.Type.housekeeper)
                                                {
                                                    weight += 50f;
                                                }
                                                if (!unit.Wounded())
                                                {
                                                    weight += 50f;
                                                }
                                                units.Enqueue(unit, weight);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            if (units.Count > 0)
            {
                Unit unit = units.Dequeue();
                return unit;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Finds the nearest unit within maxRange able to bandage forUnit. Its blueprint must list
        /// bandages as a ready supply, and it needs bandageHeal left or a stored bandage. It must
        /// be idle, stand on ground-passable land and have no enemy on its tile.
        /// </summary>
        public Unit FindHealer(Unit forUnit, int maxRange)
        {
            SimplePriorityQueue<Unit> units = new SimplePriorityQueue<Unit>();
            for (int x = forUnit.point.x - maxRange - Area.areaSize; x <= forUnit.point.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = forUnit.point.y - maxRange - Area.areaSize; y <= forUnit.point.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int u = area.units.Count - 1; u >= 0; u--)
                            {
                                Unit unit = area.units[u];
                                //has some kind of medical supply
                                if (unit.GetBlueprint().readySupplies.Contains(Mats.Type.bandage))
                                {
                                    // Either pending bandage healing or at least one stored
                                    // bandage is enough.
                                    if (unit.bandageHeal > 0f || unit.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) != 0)
                                    {
                                        if (unit.CurrentActionType() == Action.Type.none)
                                        {
                                            if (UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, unit.point))
                                            {
                                                if (!SimManager.instance.sim.horde.EnemyPresent(unit.point))//do not heal in danger
                                                {
                                                    float distance = Point.Distance(unit.point, forUnit.point);
                                                    if (distance <= maxRange)
                                                    {
                                                        float weight = distance;
                                                        units.Enqueue(unit, weight);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            if (units.Count > 0)
            {
                Unit unit = units.Dequeue();
                return unit;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the cell whose meeting tile is cheapest to reach from point by flood walk, among
        /// the 3 by 3 block of cells around it (5 by 5 for water). It returns null when none of
        /// those cells has a tile of that movement type or the flood reaches none. The flood radius
        /// is two cell sizes, or three for water.
        /// </summary>
        public Area NearestMeetingPoint(Point point, UnitBlueprint.MovementType movementType)
        {            
            List<Point> targets = new List<Point>();
            AreaPoint thisArea = Area.PointToArea(point);
            int extra = 0;
            if (movementType == UnitBlueprint.MovementType.water)
            {
                extra = 1;
            }
            // For ground, x and y run from the cell index - 1 to + 1; for water, from - 2 to + 2.
            // Columns wrap at the map edge through GetAreaByAreaPoint.
            for (int x = thisArea.x - 1 - extra; x < thisArea.x + 2 + extra; x++)
            {
                for (int y = thisArea.y - 1 - extra; y < thisArea.y + 2 + extra; y++)
                {
                    Area area = GetAreaByAreaPoint(new AreaPoint(x, y));
                    if (area != null)
                    {
                        if (movementType == UnitBlueprint.MovementType.ground && area.groundMeeting != null)
                        {
                            targets.Add(area.groundMeeting);
                        }
                        if (movementType == UnitBlueprint.MovementType.water && area.waterMeeting != null)
                        {
                            targets.Add(area.waterMeeting);
                        }
                    }
                }
            }
            if (targets.Count == 0)
            {
                return null;
            }
            FloodMultiTargetPathfinder floodFinder = new FloodMultiTargetPathfinder(point, targets, Area.areaSize * (2 + extra), movementType);
            if(floodFinder.result == null)
            {
                floodFinder = null;
                return null;
            }
            // The cell is looked up from the reached meeting tile, so the result is the cell that
            // contains that tile.
            return GetAreaFromWorldPoint(floodFinder.result);
        }

        /// <summary>
        /// Returns the resource tile of the given type with stock left that is cheapest to walk to,
        /// trying the offsets in Onions.onions[0] to [maxRange - 1] around fromPoint. A tile the
        /// ground flood did not reach takes the cost of its nearest reached tile, but the resource
        /// tile itself is returned. It returns null when nothing qualifies, and Onions.onions must
        /// have at least maxRange entries.
        /// </summary>
        public Point FindNearestResource(Point fromPoint, Mats.Type resource, int maxRange)
        {
            SimplePriorityQueue<Point> spots = new SimplePriorityQueue<Point>();
            FloodUnitWalkPathfinder floodFinder = new FloodUnitWalkPathfinder(fromPoint, maxRange, maxRange, UnitBlueprint.MovementType.ground);
            for (int r = 0; r < maxRange; r++)
            {
                for (int p = 0; p < Onions.onions[r].Length; p++)
                {
                    Point point = fromPoint + Onions.onions[r][p];
                    int amountLeft;
                    Biome biome = Grid.instance.GetBiome(point, out amountLeft);
                    if(biome != null)
                    {
                        if (biome.resource == resource)
                        {
                            if (amountLeft > 0)
                            {
                                if (floodFinder.costSoFar.ContainsKey(point))
                                {
                                    spots.Enqueue(point, floodFinder.costSoFar[point]);
                                }else
                                {
                                    Point close = floodFinder.NearestAccesible(point);
                                    if(close != null)
                                    {
                                        if(floodFinder.costSoFar.ContainsKey(close))
                                        {
                                            spots.Enqueue(point, floodFinder.costSoFar[close]);
                                        }
                                    }
                                }  
                            }
                        }
                    }                    
                }
            }
            if (spots.Count > 0)
            {
                Point spot = spots.Dequeue();
                return spot;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Finds an open, living storage within maxRange that does not produce matType and has room
        /// for it, for stock leaving fromStorage; from a port, only ports qualify. The priority is
        /// floored distance minus the free room capped at maxRange, so room can outweigh distance.
        /// Example: 10 tiles away with 25 free and maxRange 15 scores -5, beating a storage 3 tiles
        /// away with 2 free, which scores 1.
        /// </summary>
        public StorageBuilding FindStorageToDeliverMat(StorageBuilding fromStorage, Mats.Type matType, int maxRange)
        {
            SimplePriorityQueue<StorageBuilding, int> storages = new SimplePriorityQueue<StorageBuilding, int>();
            for (int x = fromStorage.point.x - maxRange - Area.areaSize; x <= fromStorage.point.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = fromStorage.point.y - maxRange - Area.areaSize; y <= fromStorage.point.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            for (int b = area.buildings.Count - 1; b >= 0; b--)
                            {
                                if (area.buildings[b] is StorageBuilding)
                                {
                                    StorageBuilding storageBuilding = area.buildings[b] as StorageBuilding;
                                    if (storageBuilding.status == Building.Status.open)
                                    {
                                        if (storageBuilding.Health() != 0f)
                                        {
                                            if (fromStorage.type != Building.Type.port || storageBuilding.type == Building.Type.port)//from a port to port only
                                            {
                                                // A building that produces the material is never a
                                                // destination for it.
                                                if (!storageBuilding.ProducesMat(matType))
                                                {
                                                    int freeAmount = storageBuilding.storage.NumOfMats(matType, MatContainer.MatAmountParam.freeStorage);
                                                    if (freeAmount != 0)
                                                    {
                                                        int distance = Mathf.FloorToInt(Point.Distance(fromStorage.point, storageBuilding.point));
                                                        if (distance <= maxRange)
                                                        {
                                                            storages.Enqueue(storageBuilding, distance - Mathf.Clamp(freeAmount, 0, maxRange));//more space = better
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            if (storages.Count == 0)
            {
                return null;
            }
            StorageBuilding storage = storages.Dequeue();
            return storage;
        }

        /// <summary>
        /// Finds where forStorage should fetch matType from: an open, living building other than
        /// forStorage, within maxRange, holding some available, that produces the material or is a
        /// storage. Between two storages the source must hold more, and the gap replaces the raw
        /// amount. The priority is floored distance minus that amount capped at maxRange. Example:
        /// both are storages, the source is 12 away with 20 and forStorage holds 5, so the gap is
        /// 15; with maxRange 30 the score is -3.
        /// </summary>
        public StorageBuilding FindMaterialSupplySource(StorageBuilding forStorage, Mats.Type matType, int maxRange)//find source material for managing a workplace
        {
            SimplePriorityQueue<StorageBuilding, int> storages = new SimplePriorityQueue<StorageBuilding, int>();
            for (int x = forStorage.point.x - maxRange - Area.areaSize; x <= forStorage.point.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = forStorage.point.y - maxRange - Area.areaSize; y <= forStorage.point.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            for (int b = area.buildings.Count - 1; b >= 0; b--)
                            {
                                if (area.buildings[b] is StorageBuilding)
                                {
                                    StorageBuilding storageBuilding = area.buildings[b] as StorageBuilding;
                                    if (storageBuilding.status == Building.Status.open)
                                    {
                                        // forStorage is recognised and skipped by its point.
                                        if (storageBuilding.point != forStorage.point)
                                        {
                                            if (storageBuilding.Health() != 0f)
                                            {
                                                int freeAmount = storageBuilding.storage.NumOfMats(matType, MatContainer.MatAmountParam.available);                                            
                                                if (freeAmount != 0)
                                                {
                                                    int currentAmount = forStorage.storage.NumOfMats(matType, MatContainer.MatAmountParam.available);
                                                    int magnitude = freeAmount;
                                                    if(storageBuilding.GetBlueprint().functionStorage && forStorage.GetBlueprint().functionStorage)//between two storages
                                                    {
                                                        if(currentAmount >= freeAmount)//this one has more than the target, no point in moving
                                                        {
                                                            continue;
                                                        }
                                                        magnitude = Mathf.Abs(freeAmount - currentAmount);
                                                    }
                                                    int distance = Mathf.FloorToInt(Point.Distance(forStorage.point, storageBuilding.point));
                                                    if (distance <= maxRange)
                                                    {
                                                        if (storageBuilding.ProducesMat(matType) || storageBuilding.GetBlueprint().functionStorage)
                                                        {
                                                            storages.Enqueue(storageBuilding, distance - Mathf.Clamp(magnitude, 0, maxRange));//more space = better
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            if (storages.Count == 0)
            {
                return null;
            }
            StorageBuilding storage = storages.Dequeue();
            return storage;
        }

        /// <summary>
        /// Picks up to blueprint.defaultDesiredworkers living, idle units with no workplace,
        /// reached by the ground flood and within maxRange, of an allowed type, cheapest walk
        /// first. For depots, a vehicle needs a driver whose crew[0] is a housekeeper, and a
        /// non-vehicle qualifies only as a housekeeper while the depot is under construction. For
        /// any other building, only housekeepers qualify.
        /// </summary>
        public Unit[] FindWorkers(Point fromPoint, int maxRange, Building building)
        {
            SimplePriorityQueue<Unit> workers = new SimplePriorityQueue<Unit>();
            FloodUnitWalkPathfinder floodFinder = new FloodUnitWalkPathfinder(fromPoint, maxRange, maxRange, UnitBlueprint.MovementType.ground);
            BuildingBlueprint blueprint = building.GetBlueprint();            
            for (int x = fromPoint.x - maxRange - Area.areaSize; x <= fromPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = fromPoint.y - maxRange - Area.areaSize; y <= fromPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int u = area.units.Count - 1; u >= 0; u--)
                            {
                                Unit unit = area.units[u];
                                if(floodFinder.costSoFar.ContainsKey(unit.point) && blueprint.allowedWorkers.Contains(unit.type))
                                {
                                    if(blueprint.functionDepot)
                                    {
                                        if(unit.GetBlueprint().isVehicle)
                                        {
                                            if(!unit.HasDriver())
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                if (unit.crew[0].type != Unit.Type.housekeeper)
                                                {
                                                    continue;
                                                }
                                            }
                                        }else if(building.status == Building.Status.construction)
                                        {
                                            if(unit.type != Unit.Type.housekeeper)
                                            {
                                                continue;
                                            }
                                        }else
                                        {
                                            continue;
                                        }
                                    }else if(unit.type != Unit.Type.housekeeper)
                                    {
                                        continue;
                                    }
                                    if (unit.Health() != 0f)
                                    {
                                        if (unit.GetWorkplace() == null)
                                        {
                                            if (unit.CurrentAction() == null)
                                            {
                                                if(Point.Distance(fromPoint, unit.point) <= maxRange)
                                                {
                                                    float cost = floodFinder.costSoFar[unit.point];
                                                    workers.Enqueue(unit, cost);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            List<Unit> outList = new List<Unit>();
            while (workers.Count > 0)//to pick enough workers for work place - FIFO
            {
                outList.Add(workers.Dequeue());
                // The count is checked after each add, so a desired count of 0 never matches and
                // every candidate is taken.
                if (outList.Count == blueprint.defaultDesiredworkers)
                {
                    break;
                }
            }
            return outList.ToArray();
        }

        /// <summary>
        /// Counts the units FindWorkers could consider for a building of this blueprint, with two
        /// differences: a non-vehicle housekeeper counts for depots whatever a building's status,
        /// and there is no straight-distance check.
        /// </summary>
        public int NumOfWorkersInRange(Point fromPoint, int maxRange, BuildingBlueprint blueprint)
        {
            int num = 0;
            FloodUnitWalkPathfinder floodFinder = new FloodUnitWalkPathfinder(fromPoint, maxRange, maxRange, UnitBlueprint.MovementType.ground);
            for (int x = fromPoint.x - maxRange - Area.areaSize; x <= fromPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = fromPoint.y - maxRange - Area.areaSize; y <= fromPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int u = area.units.Count - 1; u >= 0; u--)
                            {
                                Unit unit = area.units[u];
                                if (floodFinder.costSoFar.ContainsKey(unit.point) && blueprint.allowedWorkers.Contains(unit.type))
                                {
                                    if (blueprint.functionDepot)
                                    {
                                        if (unit.GetBlueprint().isVehicle)
                                        {
                                            if (!unit.HasDriver())
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                if (unit.crew[0].type != Unit.Type.housekeeper)
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                        else if (unit.type != Unit.Type.housekeeper)
                                        {
                                            continue;
                                        }
                                    }
                                    else if (unit.type != Unit.Type.housekeeper)
                                    {
                                        continue;
                                    }
                                    if (unit.Health() != 0f)
                                    {
                                        if (unit.GetWorkplace() == null)
                                        {
                                            if (unit.CurrentAction() == null)
                                            {
                                                num ++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            return num;
        }

        /// <summary>
        /// Returns the single best worker for forBuilding under the same rules as FindWorkers.
        /// Ports go to FindRaftForPort instead.
        /// </summary>
        public Unit FindWorker(Point fromPoint, int maxRange, Building forBuilding)
        {
            if (forBuilding.type == Building.Type.port)//ports need rafts
            {
                return FindRaftForPort(forBuilding, maxRange);
            }

            SimplePriorityQueue<Unit> workers = new SimplePriorityQueue<Unit>();
            FloodUnitWalkPathfinder floodFinder = new FloodUnitWalkPathfinder(fromPoint, maxRange, maxRange, UnitBlueprint.MovementType.ground);
            for (int x = fromPoint.x - maxRange - Area.areaSize; x <= fromPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = fromPoint.y - maxRange - Area.areaSize; y <= fromPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int u = area.units.Count - 1; u >= 0; u--)
                            {
                                Unit unit = area.units[u];
                                if (floodFinder.costSoFar.ContainsKey(unit.point) && forBuilding.GetBlueprint().allowedWorkers.Contains(unit.type))
                                {
                                    if (forBuilding.GetBlueprint().functionDepot)
                                    {
                                        if (unit.GetBlueprint().isVehicle)
                                        {
                                            if (!unit.HasDriver())
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                if (unit.crew[0].type != Unit.Type.housekeeper)//depo workers can only use housekeepers as drivers
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                        else if (forBuilding.status == Building.Status.construction)
                                        {
                                            if (unit.type != Unit.Type.housekeeper)
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            continue;
                                        }
                                    }
                                    else if (unit.type != Unit.Type.housekeeper)
                                    {
                                        continue;
                                    }
                                    if (unit.Health() != 0f)
                                    {
                                        if (unit.GetWorkplace() == null)
                                        {
                                            if (unit.CurrentAction() == null)
                                            {
                                                if (Point.Distance(fromPoint, unit.point) <= maxRange)//it's not 100% on every axis, because it works with areas, not with points
                                                {
                                                    float cost = floodFinder.costSoFar[unit.point];
                                                    workers.Enqueue(unit, cost);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            // The loop body returns on its first pass, so the result is the cheapest candidate, or
            // null when the queue is empty.
            while (workers.Count > 0)//to pick enough workers for work place - FIFO
            {
                return workers.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Nearest living, idle raft with a driver and no workplace within maxRange of the port, by
        /// straight distance. No flood is run here.
        /// </summary>
        Unit FindRaftForPort(Building port, int maxRange)
        {
            Point point = port.point;
            SimplePriorityQueue<Unit> units = new SimplePriorityQueue<Unit>();
            for (int x = point.x - maxRange - Area.areaSize; x <= point.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = point.y - maxRange - Area.areaSize; y <= point.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.units != null)
                        {
                            for (int u = area.units.Count - 1; u >= 0; u--)
                            {
                                Unit unit = area.units[u];
                                if(unit.type == Unit.Type.raft)//only rafts for sailors
                                {
                                    if (unit.Health() != 0f)
                                    {
                                        if (unit.GetWorkplace() == null)
                                        {
                                            if (unit.CurrentAction() == null)
                                            {
                                                if (unit.HasDriver())
                                                {
                                                    float distance = Point.Distance(point, unit.point);
                                                    if (distance <= maxRange)//it's not 100% on every axis, because it works with areas, not with points
                                                    {
                                                        units.Enqueue(unit, distance);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (units.Count > 0)
            {
                return units.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Finds the building with a free job that accepts forUnit, reached by the ground flood and
        /// within maxRange, cheapest walk first. Walls are skipped unless they are also cannons,
        /// and so is any building with enemies within 5 tiles.
        /// </summary>
        public Building FindVacantJob(Point fromPoint, int maxRange, Unit forUnit)
        {
            FloodUnitWalkPathfinder floodFinder = new FloodUnitWalkPathfinder(fromPoint, maxRange, maxRange, UnitBlueprint.MovementType.ground);
            SimplePriorityQueue<Building> buildings = new SimplePriorityQueue<Building>();
            for (int x = fromPoint.x - maxRange - Area.areaSize; x <= fromPoint.x + maxRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = fromPoint.y - maxRange - Area.areaSize; y <= fromPoint.y + maxRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if (area.buildings != null)
                        {
                            for (int b = area.buildings.Count - 1; b >= 0; b--)
                            {
                                Building building = area.buildings[b];
                                if (floodFinder.costSoFar.ContainsKey(building.point))
                                {
                                    if (building.HasFreeJob())
                                    {
                                        if (building.AcceptsWorker(forUnit))
                                        {
                                            if (!building.GetBlueprint().functionWall || building.GetBlueprint().functionCannon)
                                            {
                                                if (!SimManager.instance.sim.horde.EnemyPresentAround(building.point, 5))
                                                {
                                                    // Compares straight distance to maxRange.
                                                    if (Point.Distance(fromPoint, building.point) <= maxRange)
                                                    {
                                                        buildings.Enqueue(building, floodFinder.costSoFar[building.point]);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            if (buildings.Count == 0)
            {
                return null;
            }
            Building building2 = buildings.Dequeue();            
            return building2;
        }

        /// <summary>
        /// True when nothing closer than minClearSpawnRange to aroundPoint blocks a spawn: no house
        /// with liberation above 0, no living unit, and no building whose status is other than
        /// construction. It returns false at the first blocker found.
        /// </summary>
        public bool CanSpawnBugs(Point aroundPoint)
        {
            for (int x = aroundPoint.x - minClearSpawnRange - Area.areaSize; x <= aroundPoint.x + minClearSpawnRange + Area.areaSize; x += Area.areaSize)
            {
                for (int y = aroundPoint.y - minClearSpawnRange - Area.areaSize; y <= aroundPoint.y + minClearSpawnRange + Area.areaSize; y += Area.areaSize)
                {
                    Area area = GetAreaFromWorldPoint(new Point(x, y));
                    if (area != null)
                    {
                        if(area.houses != null)
                        {
                            for (int h = area.houses.Count - 1; h >= 0; h--)
                            {
                                House house = BuildingManager.instance.GetHouse(area.houses[h]);
                                if (house != null)
                                {
                                    // Houses with liberation 0 never block a spawn.
                                    if(house.liberation > 0)
                                    {
                                        if (Point.Distance(house.point, aroundPoint) < minClearSpawnRange)
                                        {
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                        if (area.units != null)
                        {
                            for (int u = area.units.Count - 1; u >= 0; u--)
                            {
                                Unit unit = area.units[u];
                                if(unit.Health() != 0f)
                                {
                                    if (Point.Distance(unit.point, aroundPoint) < minClearSpawnRange)
                                    {
                                        return false;
                                    }
                                }                                
                            }
                        }
                        if (area.buildings != null)
                        {
                            for (int u = area.buildings.Count - 1; u >= 0; u--)
                            {
                                Building building = area.buildings[u];
                                // Construction sites never block a spawn, whatever their distance.
                                if(building.status != Building.Status.construction)
                                {
                                    if (Point.Distance(building.point, aroundPoint) < minClearSpawnRange)
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
    }
}
