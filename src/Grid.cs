using Priority_Queue;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Holds the biome byte map for the whole Earth texture. Static sizes and the static instance
    /// are shared by every caller, so only one active grid is expected.
    /// </summary>
    public class Grid : MonoBehaviour
    {
        /// <summary>
        /// Relink eques to biome prefabs.
        /// Assign eques changes links of the prefabs.
        /// If you do not want to relink eques, choose none.
        /// Do not forget to Apply.
        /// </summary>
        public RelinkType relinkType;
        public enum RelinkType
        {
            none,
            full,
            partial
        }
        /// <summary>
        /// File name used both for loading the data map and as the prefix of the saved mask images.
        /// </summary>
        public string earthFileName= "Earth.bytes";
        /// <summary>
        /// Added to map points before indexing tiles, so point (0,0) reads texel (27,0) with the
        /// default.
        /// </summary>
        public Point offSet = new Point(27,0);
        public float earthDiameter = 6378f;//use just for testing area size
        /// <summary>
        /// These start at 8192 and 4096, but Init replaces them with the size of earthMap. Static
        /// neighbour helpers use whatever values are current.
        /// </summary>
        public static int mapWidth = 8192;
        public static int mapHeight = 4096;

        public float maskRangeRGB = 0.2f;//probably do not change
        public float maskFuzzyRGB = 0.3f;//probably do not change

        public int x1;
        public int y1;
        public int x2;
        public int y2;

        /* IMPORTANT!!!
         * Constructing tiles array, reloads biomes definition (ID).
         * As soon as new biome is introduced, reload both.
         */
        public bool reloadMapData;
        public bool makeWhiteNoise;//IMPORTANT Adds noise based on sim randomizer (previously was amount defined);
        public bool mapFixFilter;
        public GridTools gridTools;//at start, be sure gridtools part is filled properly
        
        /// <summary>
        /// Number of inner loop steps between yields while reloading. With 8192 by 4096 texels that
        /// is about 34 yields per pass.
        /// </summary>
        private int batchCount =1000000; //for map reload batch length
        public int numOfrgbMaskMaps = 3;
        public static Grid instance;
        byte[] tiles;
        public Biome[] biomes;
        public Transform biomesMaster;
        public Texture2D earthMap;

        public byte GetTileByte(int index)
        {
            return tiles[index];
        }
        public byte GetTileByte(int x, int z)
        {
            // The offset is applied here. With width 8192 and offset (27,0), x=0 and z=1 give
            // index 8192+27 = 8219. There is no wrap or bounds check.
            return tiles[(z + offSet.y) * mapWidth + x + offSet.x];
        }

        private void Awake()
        {
            // Static helpers such as MoveCost reach the map through this, so Awake must run before
            // any of them are used.
            instance = this;
        }

        public void Init()
        {
            // Biomes must be collected before either load path runs, because the reload matches
            // texels against their data colours.
            biomes = new Biome[biomesMaster.childCount];
            for (byte i = 0; i < biomesMaster.childCount; i++)
            {
                biomes[i] = biomesMaster.GetChild(i).GetComponent<Biome>();
                if (biomes[i].groundTextureMatRGB != null)
                {
                    // Each biome material gets the colour of its mask channel, so it lines up with
                    // the RGB mask images built during reload.
                    biomes[i].groundTextureMatRGB.SetColor("_MaskColor", gridTools.PackIntToColor(i, out int channel));
                }
            }

            // The map size is taken from the texture, so wrapping and bounds follow the texture
            // actually assigned.
            mapWidth = earthMap.width;
            mapHeight = earthMap.height;
            // Reload and filtering cannot run together. Returning here also skips the white noise
            // step.
            if (reloadMapData && mapFixFilter)
            {
                print("Can not reload and filter map at the same time!");
                return;
            }
            if (reloadMapData)
            {
                print("Make sure earthMap is not compressed and Read/Write is enabled!");
                // A reload needs point filtering so texels match biome colours exactly. Otherwise
                // it falls back to the saved file.
                if (earthMap.filterMode != FilterMode.Point)
                {
                    print("Can not reload data - texture not in filter point!");
                    LoadData();
                    return;
                }
                
                // This runs as a coroutine, which applies the white noise itself once tiles are
                // filled.
                StartCoroutine(ReloadTileData(earthMap,earthFileName));
                return;
            }
            else
            {
                LoadData();
            }
            if(makeWhiteNoise) gridTools.MakeWhiteNoise();
            if (mapFixFilter) gridTools.FixFilter();
        }

        /// <summary>
        /// Loads biome data map, checks wrong colors and creates 50% alpha forests point on tree biome that are 4 times surounded by tree biome.
        ///     //True forest aparence is set up in assets, this is just a map.
        /// Than creates RGB mask map with set up rgb channels for eatch biome in RGB.
        ///     //Smooting borders and assigning alpha mask_materials is done in gridTools.cs
        /// Finaly saves data map only if no wrong colors are presents
        /// </summary>
        /// <param name="fromTexture">uncompressed Texture2D with Read/Write enabled, CPU Access</param>
        /// <param name="fileName">name of earth data file</param>
        /// <returns></returns>
        IEnumerator ReloadTileData(Texture2D fromTexture, string fileName)
        {
            // Waits one second before starting the reload.
            yield return new WaitForSeconds(1);
            print("Starting data map reload");
            //texture must be imported as uncompressed and Read/Write enabled, CPU Access

            tiles = new byte[fromTexture.width * fromTexture.height];
            // Texels whose colour matches no biome. Any entry here stops the data file from being
            // written.
            List<Point> wrongColors = new List<Point>();
            //load Earth
            int batch = 0;
            for (int x = 0; x < fromTexture.width; x++)
            {
                for (int z = 0; z < fromTexture.height; z++)
                {
                    // The batch counter carries over between passes, so yields stay evenly spaced
                    // across all three loops.
                    batch++;
                    if (batch >= batchCount)
                    {
                        // Progress is based on the column, e.g. x=4096 of 8192 prints 50%.
                        print("Processing tile data: " + Mathf.FloorToInt(((float)x / (float)fromTexture.width) * 100f).ToString() + "%");
                        batch = 0;
                        yield return null;
                    }
                    // Loops run column by column, but tiles are stored row-major as z*width+x.
                    Color fromTextureColor = fromTexture.GetPixel(x, z); //color like in the // Important! x,z is swapped
                    bool hadColor = false;
                    for (int i = 0; i < biomes.Length; i++)
                    {
                        if (fromTextureColor == biomes[i].dataColor)
                        {
                            // The first biome with a matching colour wins. An unmatched texel
                            // keeps byte 0.
                            tiles[z * fromTexture.width + x] = biomes[i].loadDataByte;
                            hadColor = true;
                            break;
                        }
                    }
                    // Texels with no matching colour are only logged at the end. Their tile byte
                    // stays unchanged.
                    if (!hadColor)           wrongColors.Add(new Point(x, z));

                }
            }
            //assign forests
            List<Point> forests = new List<Point>();
            for (int x = 0; x < fromTexture.width; x++)
            {
                for (int z = 0; z < fromTexture.height; z++)
                {
                    batch++;
                    if (batch >= batchCount)
                    {
                        print("Processing tile data pass 2: " + Mathf.FloorToInt(((float)x / (float)fromTexture.width) * 100f).ToString() + "%");
                        batch = 0; yield return null;
                    }
                    // Only tree tiles whose four direct neighbours are also tree become forest.
                    if (tiles[z * fromTexture.width + x] == (byte)Biome.BiomeType.tree)//forest in data is the same as tree
                    {
                        Point a = new Point(x, z);
                        if(Surrounded4By(a, Biome.BiomeType.tree))
                        {
                            // Matches are collected first and converted afterwards. This keeps the
                            // neighbour tests in this pass reading the original tree bytes instead
                            // of forest already written.
                            forests.Add(a);
                        }
                    }
                }
            }
            foreach (Point a in forests)
            {
                tiles[a.y * fromTexture.width + a.x] = (byte)Biome.BiomeType.forest;
            }

            Texture2D[] maskMapsRGB = new Texture2D[numOfrgbMaskMaps];
            // One shared black buffer fills every RGB mask, so channels a texel does not use stay
            // black.
            Color[] blackTextureColors = new Color[fromTexture.width * fromTexture.height];//assign black color for rgb channels
            for (int i = 0; i < blackTextureColors.Length; i++)
            {
                blackTextureColors[i] = Color.black;// got lazy making textures inspector
            }
            for (int i = 0; i < maskMapsRGB.Length; i++)
            {
                maskMapsRGB[i] = new Texture2D(fromTexture.width, fromTexture.height);
                maskMapsRGB[i].SetPixels(blackTextureColors);
            }
            Texture2D maskMapWater = new Texture2D(fromTexture.width, fromTexture.height);

            //use basic textures for making RGB masks.

            for (int x = 1; x < fromTexture.width-1; x++)
            {
                for (int z = 1; z < fromTexture.height-1; z++)
                {
                    batch++;
                    if (batch >= batchCount)
                    {
                        print("Processing mask map: " + Mathf.FloorToInt(((float)x / (float)fromTexture.width) * 100f).ToString() + "%");
                        batch = 0; yield return null;
                    }

                    Color mappedColor = gridTools.PackIntToColor(tiles[z * fromTexture.width + x], out int channel);
                    // A negative channel means the biome has no RGB mask channel, so that texel
                    // stays black in every mask.
                    if (channel > -1)
                        maskMapsRGB[channel].SetPixel(x, z, mappedColor);

                    // The water mask is red only for deep water and fully transparent everywhere
                    // else.
                    if (tiles[z * fromTexture.width + x] == (byte)Biome.BiomeType.water)//deep water (mask alpha)
                    {
                        maskMapWater.SetPixel(x, z, Color.red);
                    }
                    else
                    {
                        maskMapWater.SetPixel(x, z, new Color(0, 0, 0, 0));
                    }
                }
            }

            print("Saving mask map.");
            //save
            string dir = Application.dataPath + "/../TestImages/";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // Mask images are written every time, even when wrong colours block saving the data
            // file.
            for (int i = 0; i < maskMapsRGB.Length; i++)
            {
                byte[] PNG = maskMapsRGB[i].EncodeToPNG();
                File.WriteAllBytes(dir + fileName + "maskRGB"+i+".png", PNG);
            }
            byte[] PNGw = maskMapWater.EncodeToPNG();
            File.WriteAllBytes(dir + fileName + "maskWater.png", PNGw);

            // The data file is written only when every texel matched a biome, so a partial map
            // never replaces the saved one.
            if (wrongColors.Count == 0)//No wrong color
            {
                print("Saving data file.");
                yield return null;
                using (Stream s = File.Open(PathsAndDirs.DataPath() + fileName, FileMode.Create))
                {
                    new BinaryFormatter().Serialize(s, tiles);
                    s.Close();
                }
            }
            // The tiles are read back as saved, with the header that offSet skips.
            LoadData();
            //debug all wrong color points
            yield return null;
            foreach (Point a in wrongColors)
            {
                print("Unknown color in data map " + a);
            }
            if(makeWhiteNoise) gridTools.MakeWhiteNoise();
            print("Finished data map reload");
        }

        /// <summary>
        /// reloads tiles byte data from filesystem into Byte array
        /// </summary>
        public void LoadData()
        {
            // If the file is missing, tiles keeps its previous contents, which may be null.
            if (!File.Exists(PathsAndDirs.DataPath() + earthFileName))
            {
                print("Map data file missing!");
                return;
            }
            tiles = File.ReadAllBytes(PathsAndDirs.DataPath() + earthFileName); 
        }

        #region basic
        /// <summary>
        /// Gets biome from map2DPosition
        /// </summary>
        /// <param name="point">2D map position</param>
        /// <param name="sim">sim whose diffs apply, SimManager's when none is given</param>
        /// <returns>Biome</returns>
        public Biome GetBiome(Point point, Sim sim = null)
        {
            if (point == null) return null;
            sim = sim ?? SimManager.instance.sim;
            if (sim == null) return null;
            // Entries in the sim's diffs table override the base map for that point.
            if (sim.simData.diffs != null)
            {
                if (sim.simData.diffs.TryGetValue(point, out var diff))
                {
                    return biomes[(int)diff.type];
                }
            }
            // Points are offset first, then wrapped once east or west. Latitude outside the map
            // returns null.
            int newX = point.x + offSet.x;
            int newZ = point.y + offSet.y;
            // Wraps by a single map width only. With width 8192, x=-5 becomes 8187.
            if (newX  < 0)  newX  += mapWidth;
            if (newX  > mapWidth  - 1) newX  -= mapWidth;
            if (newZ  < 0) return null;
            if (newZ  > mapHeight - 1) return null;
            byte biomIndex = tiles[newZ * mapWidth + newX ];
            // Bytes beyond the biome list return null instead of throwing.
            if (biomIndex >= biomes.Length) return null;
            return biomes[biomIndex];
        }
        /// <summary>
        /// Returns the biome together with its resource amount. A diff supplies its own value,
        /// otherwise the biome's resourceAmount is used. The amount is 0 when the point is off the
        /// map.
        /// </summary>
        public Biome GetBiome(Point point, out int amount)
        {
            amount = 0;
            // Unlike the overload above, this one does not check point or sim for null before
            // reading diffs.
            if (SimManager.instance.sim.simData.diffs != null && SimManager.instance.sim.simData.diffs.TryGetValue(point, out var diff))
            {
                amount = diff.value;
                return biomes[(int)diff.type];
            }
            int newX = point.x + offSet.x;
            int newZ = point.y + offSet.y;
            if (newX < 0) newX += mapWidth;
            if (newX > mapWidth - 1) newX -= mapWidth;
            if (newZ < 0) return null;
            if (newZ > mapHeight - 1) return null;
            byte biomIndex = tiles[newZ * mapWidth + newX];
            if (biomIndex >= biomes.Length) return null;
            amount = biomes[biomIndex].resourceAmount;
            return biomes[biomIndex];
        }
        public Biome GetBiome(int x, int z)
        {
            return GetBiome(new Point(x, z));
        }

        public int GetBiomAmount(Point point)
        {
            int amount = 0;
            GetBiome(point, out amount);
            return amount;
        }
        #endregion

        #region transformations

        /// <summary>
        /// Convert 2d point to 3d vector. Does not check!
        /// </summary>
        /// <param name="point"></param>
        /// <returns>Unchecked 3d vector</returns>
        public static Vector3 PointToVec3(Point point)
        {

            // The map y axis becomes world z, at height 0.
            return new Vector3(point.x, 0, point.y);
        }
        /// <summary>
        /// Converts any transform world 3d position into 2d map position
        /// </summary>
        /// <param name="vector3">any transform 3d position</param>
        /// <returns></returns>
        public static Point Vec3ToPoint(Vector3 vector3)
        {
            //X can wrap around
            int a = Mathf.FloorToInt(vector3.x);
            // Uses the fixed 8192 by 4096 size, not mapWidth and mapHeight. For example, x=-1
            // becomes 8191.
            if (a < 0)
            {
                a = 8192 + a;
            }
            else if (a > 8192)
            {
                a -= 8192;
            }
            //Y can not wrap over poles
            int b = Mathf.FloorToInt(vector3.z);
            // Latitude is clamped, not wrapped, so positions past a pole land on row 0 or row
            // 4096.
            if (b < 0)
            {
                b = 0;
            }
            else if (b > 4096)
            {
                b = 4096;
            }

            return new Point(a, b);
        }
        #endregion

        #region Tools
        /// <summary>
        /// returns north cardinal point
        /// </summary>
        /// <param name="point">source point</param>
        /// <returns>north cardinal point</returns>
        public static Point N_Point(Point point)
        {
            // North is toward y=0. The top row has no northern neighbour.
            if (point.y <= 0) return null;
            return new Point(point.x, point.y - 1);
        }
        /// <summary>
        /// returns south cardinal point
        /// </summary>
        /// <param name="point">source point</param>
        /// <returns>south cardinal point</returns>
        public static Point S_Point(Point point)
        {
            // The bottom row, at mapHeight-1, has no southern neighbour.
            if (point.y >= mapHeight - 1) return null;
            return new Point(point.x, point.y + 1);
        }
        /// <summary>
        /// returns west cardinal point
        /// </summary>
        /// <param name="point">source point</param>
        /// <returns>west cardinal point</returns>
        public static Point W_Point(Point point)
        {
            // Longitude wraps, so the west of x=0 is x=mapWidth-1.
            Point b = new Point(point.x - 1, point.y);
            if (b.x == -1) b.x = mapWidth - 1;
            return b;
        }
        /// <summary>
        /// returns east cardinal point
        /// </summary>
        /// <param name="point">source point</param>
        /// <returns>east cardinal point</returns>
        public static Point E_Point(Point point)
        {
            Point b = new Point(point.x + 1, point.y);
            // The east of the last column wraps to x=0.
            if (b.x == mapWidth) b.x = 0;
            return b;
        }
        /// <summary>
        /// returns north west  cardinal point
        /// </summary>
        /// <param name="point">source point</param>
        /// <returns>north west  cardinal point</returns>
        public static Point NW_Point(Point point)
        {
            // Diagonals return null at a pole row but wrap in longitude.
            if (point.y <= 0) return null;
            Point b = new Point(point.x - 1, point.y - 1);
            if (b.x == -1) b.x = mapWidth - 1;
            return b;
        }
        /// <summary>
        /// returns north east cardinal point
        /// </summary>
        /// <param name="point">source point</param>
        /// <returns>north east cardinal point</returns>
        public static Point NE_Point(Point point)
        {
            if (point.y <= 0) return null;
            Point b = new Point(point.x + 1, point.y - 1);
            if (b.x == mapWidth) b.x = 0;
            return b;
        }
        /// <summary>
        /// returns south west  cardinal point
        /// </summary>
        /// <param name="point">source point</param>
        /// <returns>south west  cardinal point</returns>
        public static Point SW_Point(Point point)
        {
            if (point.y >= mapHeight - 1) return null;
            Point b = new Point(point.x - 1, point.y + 1);
            if (b.x == -1) b.x = mapWidth - 1;
            return b;
        }
        /// <summary>
        /// returns south east  cardinal point
        /// </summary>
        /// <param name="point">source point</param>
        /// <returns>south east  cardinal point</returns>
        public static Point SE_Point(Point point)
        {
            if (point.y >= mapHeight - 1) return null;
            Point b = new Point(point.x + 1, point.y + 1);
            if (b.x == mapWidth) b.x = 0;
            return b;
        }
        /// <summary>
        /// Gets all cardinal points in a radius of 1, that are not null.
        /// </summary>
        /// <param name="aroundPoint">source point</param>
        /// <returns>array 4 items</returns>
        public static Point[] Around4Points(Point aroundPoint)
        {
            // North and south may be null on pole rows, so callers must skip null entries.
            return new Point[] { N_Point(aroundPoint), E_Point(aroundPoint), S_Point(aroundPoint), W_Point(aroundPoint) };
        }
        /// <summary>
        /// Gets all cardinal points in a radius of 1, that are not null.
        /// </summary>
        /// <param name="aroundPoint">source point</param>
        /// <returns>array 8 items</returns>
        public static Point[] Around8Points(Point aroundPoint)
        {
            // The order is N, E, S, W, then NE, SE, SW, NW. Around8PointFirst depends on this
            // order.
            return new Point[] { N_Point(aroundPoint), E_Point(aroundPoint), S_Point(aroundPoint), W_Point(aroundPoint), NE_Point(aroundPoint), SE_Point(aroundPoint), SW_Point(aroundPoint), NW_Point(aroundPoint) };
        }
        /// <summary>
        /// Gets all cardinal points in a radius of 1, that are not null + sub provided point.
        /// </summary>
        /// <param name="aroundPoint">source point</param>
        /// <returns>array 9 items</returns>
        public static Point[] Around9Points(Point aroundPoint)
        {
            // The centre point comes first, followed by the same eight entries. Some of them may
            // be null.
            return new Point[] { aroundPoint, N_Point(aroundPoint), E_Point(aroundPoint), S_Point(aroundPoint), W_Point(aroundPoint), NE_Point(aroundPoint), SE_Point(aroundPoint), SW_Point(aroundPoint), NW_Point(aroundPoint) };
        }
        /// <summary>
        /// Gets all cardinal points in a radius of 1, that are not null and calls provided movement type.
        /// </summary>
        /// <param name="aroundPoint">source point</param>
        /// <param name="accesible">unit type</param>
        /// <returns>array of 8, excluding points that unit type can u=not move over</returns>
        public static Point[] Around8Points(Point aroundPoint, UnitBlueprint.MovementType accesible)
        {
            List<Point> points = new List<Point>();
            foreach(Point pot in Around8Points(aroundPoint))
            {
                if (pot != null)
                {
                    // Null neighbours on pole rows are dropped before the movement check.
                    if(UnitManager.instance.CanMoveOver(accesible, pot))
                    {
                        points.Add(pot);
                    }
                    
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// Gets all cardinal points in a radius of 1, that are not null and calls provided movement type.
        /// </summary>
        /// <param name="aroundPoint">source point</param>
        /// <param name="accesible">unit type</param>
        /// <returns>array of 4, excluding points that unit type can u=not move over</returns>
        public static Point[] Around4Points(Point aroundPoint, UnitBlueprint.MovementType accesible)
        {
            List<Point> points = new List<Point>();
            foreach (Point pot in Around4Points(aroundPoint))
            {
                if (pot != null)
                {
                    if (UnitManager.instance.CanMoveOver(accesible, pot))
                    {
                        points.Add(pot);
                    }
                }
            }
            return points.ToArray();
        }

        /// <summary>
        /// Gets all cardinal points in a radius of 1, that are not null and calls provided movement type.
        /// </summary>
        /// <param name="aroundPoint">source point</param>
        /// <param name="accesible">unit type</param>
        /// <returns>a random point from points that unit type can move over</returns>
        public static Point Around8PointRandom(Point aroundPoint, UnitBlueprint.MovementType accesible)
        {
            Point[] points = Around8Points(aroundPoint, accesible);
            if (points.Length == 0) return null;
            // The random choice comes from SimRandom rather than UnityEngine.Random.
            return points[SimRandom.Range(0, points.Length)];
        }
        /// <summary>
        /// Gets all cardinal points in a radius of 1, that are not null and calls provided movement type.
        /// </summary>
        /// <param name="aroundPoint">source point</param>
        /// <param name="accesible">unit type</param>
        /// <returns>The first point from point that unit type can move</returns>
        public static Point Around8PointFirst(Point aroundPoint, UnitBlueprint.MovementType accesible)
        {
            Point[] points = Around8Points(aroundPoint, accesible);
            if (points.Length == 0) return null;
            // Returns the first passable neighbour in N, E, S, W, NE, SE, SW, NW order.
            return points[0];
        }
        /// <summary>
        /// Gets all cardinal points in a radius of 1, that are not null and calls provided movement type.
        /// Prefers non building and non monster points (on foot can not step from water or forest building)
        /// because of unity navigation..
        /// </summary>
        /// <param name="aroundPoint">source point</param>
        /// <param name="accesible">unit type</param>
        /// <returns>a random point from ones that unit type can move over, preferes non monster or buildings that u cant jump over</returns>
        public static Point Around8PointPreferNoBugs(Point aroundPoint, Point fromPoint, UnitBlueprint.MovementType accesible)
        {
            Point[] points = Around8Points(aroundPoint, accesible);
            if (points.Length == 0) return null;
            // Each queue returns its lowest distance first, so the nearest point in the best
            // category wins.
            SimplePriorityQueue<Point, float> pointsFree = new SimplePriorityQueue<Point, float>();
            SimplePriorityQueue<Point, float> pointsBuilding = new SimplePriorityQueue<Point, float>();
            SimplePriorityQueue<Point, float> pointsMonster = new SimplePriorityQueue<Point, float>();
            foreach (Point point in points)
            {
                if (SimManager.instance.sim.horde.EnemyPresent(point))
                {
                    // Points with an enemy are ranked by distance from aroundPoint. The other
                    // points are ranked by distance from fromPoint.
                    pointsMonster.Enqueue(point, Point.Distance(aroundPoint, point));
                }
                else if (BuildingManager.instance.BuildingOnLoaction(point))
                {
                    pointsBuilding.Enqueue(point, Point.Distance(fromPoint, point));
                }
                else
                {
                    pointsFree.Enqueue(point, Point.Distance(fromPoint, point));
                }
            }

            if (pointsFree.Count > 0) return pointsFree.Dequeue();
            if (pointsBuilding.Count > 0) return pointsBuilding.Dequeue();
            // At least one point exists, so if the first two queues are empty this one cannot be.
            return pointsMonster.Dequeue();
        }
        /// <summary>
        /// Gets all cardinal points in a radius of 1, that are not null and calls provided movement type.
        /// Prefers non building and non monster points (on foot can not step from water or forest building)
        /// because of unity navigation..
        /// </summary>
        /// <param name="aroundPoint">source point</param>
        /// <param name="accesible">unit type</param>
        /// <returns>a random point from ones that unit type can move over, preferes non monster or buildings that u cant jump over</returns>
        public static Point Around8PointNoBugs(Point aroundPoint,Point fromPoint, UnitBlueprint.MovementType accesible)
        {
            Point[] points = Around8Points(aroundPoint, accesible);
            if (points.Length == 0) return null;
            SimplePriorityQueue<Point,float> pointsFree = new SimplePriorityQueue<Point, float>();
            SimplePriorityQueue<Point,float> pointsBuilding = new SimplePriorityQueue<Point, float>();
            foreach (Point point in points)
            {
                // Points with an enemy are never returned. The method gives null when every
                // passable neighbour has one.
                if (!SimManager.instance.sim.horde.EnemyPresent(point))
                {
                    if (BuildingManager.instance.BuildingOnLoaction(point))
                    {
                        pointsBuilding.Enqueue(point, Point.Distance(fromPoint, point));
                    }
                    else
                    {
                        pointsFree.Enqueue(point, Point.Distance(fromPoint, point));
                    }
                }
            }
            if (pointsFree.Count > 0) return pointsFree.Dequeue();
            if (pointsBuilding.Count > 0) return pointsBuilding.Dequeue();
            return null;
        }

        /// <summary>
        /// Does aroud4 points point exist and are all the same side of point
        /// </summary>
        /// <param name="point">source point</param>
        /// <param name="biomeTypes">acceptable biomes</param>
        /// <returns>all biome types equal around</returns>
        public bool Surrounded4By(Point point, Biome.BiomeType[] biomeTypes)
        {
            if (point == null) return false;
            for (int i = 0; i < biomeTypes.Length; i++)
            {
                // Returns true only when all four neighbours share one of the listed types. A mix
                // of listed types does not count.
                if (Surrounded4By(point, biomeTypes[i])) return true;
            }
            return false;
        }
        /// <summary>
        /// Does aroud4 points point exist and are all the same side of point
        /// </summary>
        /// <param name="point">source point</param>
        /// <param name="biomeType">acceptable biom</param>
        /// <returns>all biome types equal around</returns>
        public bool Surrounded4By(Point point, Biome.BiomeType biomeType)
        {
            if (point == null) return false;
            // Reads tiles without the offset, so the point is a raw texel coordinate, as in the
            // reload pass. Pole rows always return false.
            Point b = N_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != (byte)biomeType) return false;
            b = S_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != (byte)biomeType) return false;
            b = W_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != (byte)biomeType) return false;
            b = E_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != (byte)biomeType) return false;
            return true;
        }
        /// <summary>
        /// Does aroud4 points point exist and are all the same side of point
        /// </summary>
        /// <param name="point">source point</param>
        /// <param name="biomeType">acceptable byte (0=water, 1=pica, 2=tundra, 3=grass, 4=tree, 5=barren, 6=badlands, 7=semiarid, 8=forest</param>
        /// <returns>all biome types equal around</returns>
        public bool Surrounded4By(Point point, byte biomeType)
        {
            if (point == null) return false;
            Point b = N_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != biomeType) return false;
            b = S_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != biomeType) return false;
            b = W_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != biomeType) return false;
            b = E_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != biomeType) return false;
            return true;
        }
        /// <summary>
        /// Does aroud8 points point exist and are all the same side of point
        /// </summary>
        /// <param name="point">source point</param>
        /// <param name="biomeType">acceptable biom</param>
        /// <returns>all biome types equal around</returns>
        public bool Surrounded8By(Point point, Biome.BiomeType biomeType)
        {
            // All eight neighbours must match. Any pole row returns false.
            if (point == null) return false;
            Point b = N_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != (byte)biomeType) return false;
            b = S_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != (byte)biomeType) return false;
            b = W_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != (byte)biomeType) return false;
            b = E_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != (byte)biomeType) return false;

            b = NE_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != (byte)biomeType) return false;
            b = NW_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != (byte)biomeType) return false;
            b = SE_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != (byte)biomeType) return false;
            b = SW_Point(point);
            if (b == null) return false;
            if (tiles[b.y * mapWidth + b.x] != (byte)biomeType) return false;
            return true;
        }

        /// <summary>
        /// Does aroud4 points point exist and is only one of the same side of the point
        /// </summary>
        /// <param name="point">source point</param>
        /// <param name="biomeType">acceptable byte (0=water, 1=pica, 2=tundra, 3=grass, 4=tree, 5=barren, 6=badlands, 7=semiarid, 8=forest</param>
        /// <returns>at least one biome types equal around</returns>
        public bool Surrounded4ByAny(Point point, byte biomeType)
        {
            if (point == null) return false;
            int index;
            Point b = N_Point(point);
            if (b != null)
            {
                index = b.y * mapWidth + b.x;
                // An index of 0 is treated as no match, as well as any index outside the array.
                if (index > 0 && index < tiles.Length && tiles[index] == biomeType) return true;
            }
            b = S_Point(point);
            if (b != null)
            {
                index = b.y * mapWidth + b.x;
                if (index > 0 && index < tiles.Length && tiles[index] == biomeType) return true;
            }
            b = W_Point(point);
            if (b != null)
            {
                index = b.y * mapWidth + b.x;
                if (index > 0 && index < tiles.Length && tiles[index] == biomeType) return true;
            }
            b = E_Point(point);
            if (b != null)
            {
                index = b.y * mapWidth + b.x;
                if (index > 0 && index < tiles.Length && tiles[index] == biomeType) return true;
            }
            return false;
        }

        /// <summary>
        /// Does aroud4 points point exist and is only one of the same side of the point and it has any resource.
        /// Beware offsets not using in biomeAmounts
        /// </summary>
        /// <param name="point">source point</param>
        /// <param name="biomeType">acceptable byte (0=water, 1=pica, 2=tundra, 3=grass, 4=tree, 5=barren, 6=badlands, 7=semiarid, 8=forest</param>
        /// <returns>at least one biome types equal around</returns>
        public bool Surrounded4ByRasourceAny(Point point, byte biomeType)
        {
            if (point == null) return false;
            int index;
            Point b = N_Point(point);
            if (b != null)
            {
                // Adds the offset here, while GetBiomAmount adds it again through GetBiome from
                // the unoffset point. Both checks read the same tile.
                index = (b.y+offSet.y) * mapWidth + b.x + offSet.x;
                if (index > 0 && index < tiles.Length && tiles[index] == biomeType && GetBiomAmount(b) > 0) return true;
            }
            b = S_Point(point);
            if (b != null)
            {
                index = (b.y + offSet.y) * mapWidth + b.x + offSet.x;
                if (index > 0 && index < tiles.Length && tiles[index] == biomeType && GetBiomAmount(b) > 0) return true;
            }
            b = W_Point(point);
            if (b != null)
            {
                index = (b.y + offSet.y) * mapWidth + b.x + offSet.x;
                if (index > 0 && index < tiles.Length && tiles[index] == biomeType && GetBiomAmount(b) > 0) return true;
            }
            b = E_Point(point);
            if (b != null)
            {
                index = (b.y + offSet.y) * mapWidth + b.x + offSet.x;
                if (index > 0 && index < tiles.Length && tiles[index] == biomeType && GetBiomAmount(b) > 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Is narrow river if river or deepwater is sourounded by acceptablke land or water each way
        /// </summary>
        /// <param name="point">source point</param>
        /// <returns></returns>
        public bool IsNarrowRiver(Point point)
        {
            if (point == null) return false;
            int index = point.y * mapWidth + point.x;
            // The centre must be deep or surface water. An index of 0 or one out of range skips
            // this test.
            if (index > 0 && index < tiles.Length && tiles[index] != (byte)Biome.BiomeType.water && tiles[index] != (byte)Biome.BiomeType.shallowWater) return false;
            Point b = N_Point(point);
            if (b == null) return false;
            int bindex = b.y * mapWidth + b.x;
            if (bindex < 0 || bindex >= tiles.Length) return false;
            Point c = S_Point(point);
            if (c == null) return false;
            int cindex = c.y * mapWidth + c.x;
            if (cindex < 0 || cindex >= tiles.Length) return false;
            Point d = W_Point(point);
            if (d == null) return false;
            int dindex = d.y * mapWidth + d.x;
            if (dindex < 0 || dindex >= tiles.Length) return false;
            Point e = E_Point(point);
            if (e == null) return false;
            int eindex = e.y * mapWidth + e.x;
            if (eindex < 0 || eindex >= tiles.Length) return false;

            byte bb = tiles[bindex];
            byte cb = tiles[cindex];
            byte db = tiles[dindex];
            byte eb = tiles[eindex];


            // A crossing is narrow when water runs north and south with walkable land to the east
            // and west, or the other way round.
            if ((bb == (byte)Biome.BiomeType.water || bb == (byte)Biome.BiomeType.shallowWater) && (cb == (byte)Biome.BiomeType.water || cb == (byte)Biome.BiomeType.shallowWater))
            {
                if (WalkableLand(db) && WalkableLand(eb)) return true;
            }
            if ((db == (byte)Biome.BiomeType.water || db == (byte)Biome.BiomeType.shallowWater) && (eb == (byte)Biome.BiomeType.water || eb == (byte)Biome.BiomeType.shallowWater))
            {
                if (WalkableLand(bb) && WalkableLand(cb)) return true;
            }
            return false;
        }

        public static bool WalkableLand(byte biomIndex)
        {
            // Water, hill and forest are not walkable land.
            if(biomIndex == (byte)(Biome.BiomeType.desert) ||
                biomIndex == (byte)(Biome.BiomeType.arid) ||
                biomIndex == (byte)(Biome.BiomeType.grass) ||
                biomIndex == (byte)(Biome.BiomeType.tree) ||
                biomIndex == (byte)(Biome.BiomeType.snow) ||
                biomIndex == (byte)(Biome.BiomeType.desert) ||
                biomIndex == (byte)(Biome.BiomeType.mountain)){
                return true;
            }
            return false;
        }
        /// <summary>
        /// How much unit speed is reduces by walkink on this tile.
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static float MoveCost(Point point)
        {
            Building building = BuildingManager.instance.GetBuilding(point, false);
            if(building == null)
            {
                Biome biome = Grid.instance.GetBiome(point);
                if (biome != null)
                {
                    // Gives a speed factor, so a biome moveCost of 2 yields 0.5.
                    return 1 / biome.moveCost;
                }
            }
            else
            {
                // A building that is not open does not change speed.
                if(building.status != Building.Status.open)
                {
                    return 1;
                }
                else
                {
                    // The factor is kept between 0.33 and 10, so a handicap of 4 gives 0.25, which
                    // is raised to 0.33.
                    return Mathf.Clamp(1 / building.MoveHendicap(),0.33f,10f);
                }
            }
            // Points with no biome, such as off the map, fall back to a factor of 1.
            return 1;
        }
        #endregion
    }
}
