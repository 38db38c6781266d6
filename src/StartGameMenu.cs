/*
 * Landing-site picker that follows the mouse over the globe. Each frame it finds the nearest
 * qualifying city cluster near the pointed grid point and scores the surroundings into five
 * results, then shows them as numbers and thumb icons. It also asks the area indicators to display
 * starting values for nearby areas. A left click lands only when every score passes its threshold
 * and a big enough city was found. Landing then spawns the starting units, seeds the hive, hides
 * the picker and zooms the camera. Fill and ClickedGround both read the results and startCity that
 * Update and Search leave behind.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Brinetor
{
    public class StartGameMenu : MonoBehaviour
    {
        public static Biome.BiomeType landableType = Biome.BiomeType.city;
        public Vector3 mouseOffset;
        public TextMeshProUGUI info;
        public TextMeshProUGUI[] nums;
        public Image[] imgs;
        public int[] threshholds;
        public Sprite thumbsUp;
        public Sprite thumbsDown;
        public Sprite thumbsOkish;
        public GameCursor gameCursor;
        public GameObject panel;
        public GameObject selector;
        public Vector3 selectorOffset;
        public StartGameIndicators indicators;
        /// <summary>
        /// Nearest qualifying city point from the last frame, or null; startCitySize holds its
        /// neighbour count.
        /// </summary>
        public Point startCity;
        public int startCitySize;

        public int searchSize = 200;
        /// <summary>
        /// Search scores: [0] neighbouring-tile count, [1] weighted tree and forest, [2] distance
        /// to the nearest qualifying water, [3] weighted grass, [4] weighted hill.
        /// </summary>
        float[] results = new float[5];
        float[] resourceDists = new float[5];
        Point lastSearch = new Point(0, 0);
        public int citySearchSize;

        public int minStartCitySize;

        float[] max = new float[5];

        /// <summary>
        /// Per-result limits: for [2] lower is better, and for the others higher is better.
        /// maxIdealValues also scales the percentages in Fill.
        /// </summary>
        public float[] maxIdealValues;
        public float[] minLandableValues;

        /// <summary>
        /// Each frame this recomputes everything from the grid point under the mouse; canLand
        /// collects the reasons that block a click in this frame.
        /// </summary>
        void Update()
        {
            bool canLand = true;
            transform.position = Input.mousePosition + mouseOffset;
            Point wPoint = GameManager.instance.PointUnderMouse();
            {
                if (wPoint == null)
                {
                    canLand = false;
                }
                // Over the UI the info panel is hidden and clicks are ignored, but the search and
                // indicators still run.
                if (MouseOverUI.IsMouseOverUI())
                {
                    panel.SetActive(false);
                    canLand = false;
                }
                else
                {
                    panel.SetActive(true);
                }

                startCity = null;
                // Scoring is centred on the found city when there is one, otherwise on the mouse
                // point, so the figures describe the spot a landing would use.
                startCity = NearestBigCity(wPoint, out startCitySize);
                if (startCity == null)
                {
                    Search(wPoint);
                }
                else
                {
                    Search(startCity);
                }
                // When the mouse is off the globe both points are null, Search returns at once,
                // and Fill redraws the previous frame's results.
                Fill();

                if (startCity == null)
                {
                    canLand = false;
                    indicators.RemoveOuter(wPoint);
                }
                else
                {
                    indicators.RemoveOuter(startCity);
                }
            }
            // Update's canLand blocks clicks without a point, over the UI or without a city;
            // ClickedGround then checks the scores.
            if (Input.GetMouseButtonDown(0) && canLand)
            {
                ClickedGround();
            }
        }

        /// <summary>
        /// Fills results from tiles within a circle of citySearchSize around the point, then shows
        /// area starting values for areas within searchSize.
        /// </summary>
        void Search(Point aroundPoint)
        {
            if (aroundPoint == null)
            {
                return;
            }

            for (int i = 0; i < results.Length; i++)
            {
                results[i] = 0;
            }
            // 1000 starts the nearest-water distance at a large value, so it stays 1000 when no
            // qualifying water is found.
            results[2] = 1000;

            // The square runs from point minus size up to point plus size minus one; the distance
            // test below keeps only a disc of it.
            for (int x = aroundPoint.x - citySearchSize; x < aroundPoint.x + citySearchSize; x++)
            {
                for (int y = aroundPoint.y - citySearchSize; y < aroundPoint.y + citySearchSize; y++)
                {
                    Point plusPoint = new Point(x, y);
                    float dist = Point.Distance(aroundPoint, plusPoint);
                    if (dist <= citySearchSize)
                    {
                        // The weight falls with the cube of distance from the edge: with
                        // citySearchSize 30, a tile at distance 10 adds (30 - 10)^3 * 0.0001 =
                        // 0.8, and the centre adds 2.7.
                        float mod = citySearchSize - dist;
                        mod = mod * mod * mod;
                        mod *= 0.0001f;

                        Biome biome = Grid.instance.GetBiome(plusPoint);
                        if (biome != null)
                        {
                            switch (biome.type)
                            {
                                case Biome.BiomeType.city:
                                    // City tiles are counted, unweighted, only within distance 20
                                    // of the centre.
                                    if (Point.Distance(plusPoint, aroundPoint) < 20)
                                    {
                                        results[0]++;
                                    }
                                    break;
                                case Biome.BiomeType.tree:
                                    results[1] += mod;
                                    break;
                                case Biome.BiomeType.forest:
                                    results[1] += mod;
                                    break;
                                case Biome.BiomeType.grass:
                                    results[3] += mod;
                                    break;
                                case Biome.BiomeType.hill:
                                    results[4] += mod;
                                    break;
                                case Biome.BiomeType.water:
                                    // Only a water tile closer than the current best can lower
                                    // results[2]. Every branch of the chain assigns the same
                                    // value, so the tile is kept if any one of the
                                    // Surrounded4ByAny checks passes.
                                    if (dist < results[2])
                                    {
                                        var water = plusPoint + Grid.instance.offSet;
                                        if (Grid.instance.Surrounded4ByAny(water, 3))
                                        {
                                            results[2] = dist;
                                        }
                                        else if (Grid.instance.Surrounded4ByAny(water, 2))
                                        {
                                            results[2] = dist;
                                        }
                                        else if (Grid.instance.Surrounded4ByAny(water, 5))
                                        {
                                            results[2] = dist;
                                        }
                                        else if (Grid.instance.Surrounded4ByAny(water, 1))
                                        {
                                            results[2] = dist;
                                        }
                                        else if (Grid.instance.Surrounded4ByAny(water, 4))
                                        {
                                            results[2] = dist;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            // The second pass steps by one area at a time and measures distance between surface
            // vectors, not grid points.
            Vector3 vec = Orbital.instance.orbitalCamera.PointToSurfaceVec(aroundPoint);
            for (int x = aroundPoint.x - searchSize; x < aroundPoint.x + searchSize; x+=Area.areaSize)
            {
                for (int y = aroundPoint.y - searchSize; y < aroundPoint.y + searchSize; y += Area.areaSize)
                {
                    Point plusPoint = new Point(x, y);
                    Vector3 plusPointVec = Orbital.instance.orbitalCamera.PointToSurfaceVec(plusPoint);
                    // A zero vector is skipped, so those grid positions are never measured or
                    // shown.
                    if(plusPointVec == Vector3.zero)
                    {
                        continue;
                    }
                    float dist = Vector3.Distance(plusPointVec, vec);

                    if (dist <= searchSize)
                    {
                        Area area = SimManager.instance.sim.areas.GetAreaFromWorldPoint(plusPoint);
                        if(area != null)
                        {
                            // Each area in range gets its starting values relative to the search
                            // centre with a radius of 20, and the indicators show them.
                            var vals = area.StartingValues(aroundPoint, 20);
                            indicators.Show(area, vals);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans the square around point for tiles with byte 9. It counts byte-9 tiles in the
        /// offset rings Onions.onions[0] to [19] around each one, and returns the nearest tile
        /// whose count reaches minStartCitySize. size gets that count; the result is null with size
        /// 0 when point is null or nothing qualifies.
        /// </summary>
        Point NearestBigCity(Point point, out int size)
        {
            Point nearestCity = null;
            size = 0;
            if (point == null)
            {
                return null;
            }
            const int range = 20;
            int minSize = minStartCitySize;

            // Starting distance, larger than any distance in the scan, so the first qualifying
            // tile always becomes nearest.
            float nearest = 100000;
            for (int x = point.x - citySearchSize; x < point.x + citySearchSize; x++)
            {
                for (int y = point.y - citySearchSize; y < point.y + citySearchSize; y++)
                {
                    // Row and column 0 fail the strict greater-than tests, so tiles on the zero
                    // edge are never considered, either as centres or as neighbours.
                    if (x > 0 && x < Grid.mapWidth && y > 0 && y < Grid.mapHeight)
                    {
                        int countCity = 0;
                        if (Grid.instance.GetTileByte(x, y) == 9)
                        {
                            for (int r = 0; r < range; r++)
                            {
                                for (int i = 0; i < Onions.onions[r].Length; i++)
                                {
                                    int ox = x + Onions.onions[r][i].x;
                                    //if off the map or edge - treat as nothing there
                                    if (ox > 0 && ox < Grid.mapWidth)
                                    {
                                        int oy = y + Onions.onions[r][i].y;
                                        if (oy > 0 && oy < Grid.mapHeight)
                                        {
                                            if (Grid.instance.GetTileByte(ox, oy) == 9)
                                            {
                                                countCity++;
                                            }
                                        }
                                    }
                                }
                            }
                            // For example, with minStartCitySize 30, a tile with 29 matching
                            // neighbours is skipped however close it is.
                            if (countCity >= minSize)
                            {
                                var cityPoint = new Point(x, y);
                                float dist = Point.Distance(point, cityPoint);
                                // Strict less-than keeps the first tile found at a tied distance,
                                // in order of increasing x and then y.
                                if (dist < nearest)
                                {
                                    nearest = dist;
                                    nearestCity = cityPoint;
                                    size = countCity;
                                }
                            }
                        }
                    }
                }
            }

            return nearestCity;
        }

        /// <summary>
        /// Writes each result as text and picks a thumb icon per result from minLandableValues and
        /// maxIdealValues, in the same direction ClickedGround uses.
        /// </summary>
        void Fill()
        {
            for (int i = 0; i < results.Length; i++)
            {
                if (i == 0)
                {
                    nums[i].text = results[i].ToString();
                }
                else if (i == 2)
                {
                    nums[i].text = "";
                }
                else
                {
                    // Percent of the ideal value, floored and clamped: results[1] = 3.5 with an
                    // ideal of 7 shows 50%, and 14 shows 100%.
                    nums[i].text = Mathf.Clamp(Mathf.FloorToInt(results[i] / maxIdealValues[i] * 100), 0, 100).ToString() + "%";
                }
                // For water distance a larger value is worse: above the landable limit is thumbs
                // down, below the ideal is thumbs up, and anything between is okish.
                if (i == 2)
                {
                    if (results[i] > minLandableValues[i])
                    {
                        imgs[i].sprite = thumbsDown;
                    }
                    else if (results[i] < maxIdealValues[i])
                    {
                        imgs[i].sprite = thumbsUp;
                    }
                    else
                    {
                        imgs[i].sprite = thumbsOkish;
                    }
                }
                else
                {
                    if (results[i] < minLandableValues[i])
                    {
                        imgs[i].sprite = thumbsDown;
                    }
                    else if (results[i] > maxIdealValues[i])
                    {
                        imgs[i].sprite = thumbsUp;
                    }
                    else
                    {
                        imgs[i].sprite = thumbsOkish;
                    }
                }
            }

            // The first icon is forced to thumbs down when no city qualifies, whatever the count
            // showed.
            if (startCity == null || startCitySize < minStartCitySize)
            {
                imgs[0].sprite = thumbsDown;
            }
        }

        /// <summary>
        /// Recomputes the landing rule from the stored results: any result on the thumbs-down side
        /// of minLandableValues, or no big enough city, cancels the landing.
        /// </summary>
        void ClickedGround()
        {
            bool canLand = true;
            for (int i = 0; i < results.Length; i++)
            {
                if (i == 2)
                {
                    if (results[i] > minLandableValues[i])
                    {
                        canLand = false;
                    }
                }
                else
                {
                    if (results[i] < minLandableValues[i])
                    {
                        canLand = false;
                    }
                }
            }

            if (startCity == null || startCitySize < minStartCitySize)
            {
                canLand = false;
            }

            if (canLand)
            {
                Land(startCity);
            }
        }

        /// <summary>
        /// Spawns the starting units around landPoint, sets up the hive from the simulation's nest
        /// points, then hides the picker and zooms in on the landing point. Public, so it can land
        /// at a point without the checks.
        /// </summary>
        public void Land(Point landPoint)
        {
            SimManager.instance.sim.simData.startPoint = landPoint;

            // A bigger starting city gives fewer housekeepers: size 45 gives 15, and a size of 60
            // or more gives none.
            int housekeepersCount = 60 - startCitySize;
            if(housekeepersCount > 0)
            {
                for(int i = 0; i < housekeepersCount; i++)
                {
                    var unit = UnitManager.instance.AddUnit(Unit.Type.housekeeper, landPoint, new Point(-1, -1));
                    // The scatter radius uses integer division and is clamped to at least 2; 15
                    // housekeepers give 15 / 10 = 1, which is raised to 2.
                    var randomPoint = SimRandom.RandomPointInCircle(Mathf.Clamp(housekeepersCount / 10, 2, 100));
                    unit.MoveTo(landPoint + randomPoint, ActionMoveTo.MovePriority.high);
                }
            }

            // Recruits match the housekeeper count but are never fewer than 6, so a negative count
            // still yields 6.
            int number = housekeepersCount;
            if (number < 6)
            {
                number = 6;
            }
            for (int i = 0; i < number; i++)
            {
                Unit unit = UnitManager.instance.AddUnit(Unit.Type.recruit, landPoint, new Point(-1, -1));
                var randomPoint = SimRandom.RandomPointInCircle(Mathf.Clamp(housekeepersCount / 10, 2, 100));
                unit.MoveTo(landPoint + randomPoint, ActionMoveTo.MovePriority.high);
            }

            // Bases are initialised before hives are added at each nest point with 100, and
            // expansion is started last.
            SimManager.instance.sim.hive.InitHiveBases();
            foreach (var nestPoint in SimManager.instance.sim.hiveNestPoints)
            {
                SimManager.instance.sim.hive.AddHive(nestPoint, 100);
            }
            SimManager.instance.sim.hive.InitExpand();

            // Indicators are cleared before the picker disables itself, so no area markers are
            // left behind.
            indicators.Clear();
            selector.SetActive(false);
            gameObject.SetActive(false);
            Orbital.instance.orbitalCamera.ZoomOnPoint(landPoint);
        }
    }
}
