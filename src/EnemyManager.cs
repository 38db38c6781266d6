/*
 * Answers enemy queries against the running simulation for other components. Start registers the
 * singleton and caches shader property IDs per enemy type, so it must run before any of those
 * statics are read. NearestEnemy first checks the giants, then the enemy and hive tiles in the 3x3
 * block of areas around a point, and keeps the closest match. AttackVecs turns tiles into world
 * positions of things bugs can strike: live units, houses with liberation above zero, and
 * attackable live buildings. The remaining methods count enemies across all tiles and look up
 * giants by point or by distance.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


namespace Brinetor
{
    public class EnemyManager : MonoBehaviour
    {
        public EnemyBlueprint[] blueprints;
        public EnemyBlueprint[] giantsBlueprints;

        //damage building always and this deactives building
        public BugSpawnPoint[] spawnTemplates;

        //bugss will be ignored if building is on terrytoribe
        public List<Building.Type> bugsDontAttackBuildings;

        public int[] maxRenderedPerTile;


        public Vector2[] hiveNests;
        public ObjectPool hivePool;
        public Mesh hiveMesh;
        public Material hiveMat;
        public ObjectPool bugPool;

        public float[] houseDamageModifiers;
        public float[] atenuationLow;

        public float[] hiveSpawnRates;
        public float[] maxHiveHealths;

        public static int hiveAnimTImer = Shader.PropertyToID("_AnimTimer");
        public static int hiveScale = Shader.PropertyToID("_Scale");
        public static EnemyManager instance;
        /// <summary>
        /// Set in Start from the number of Horde.EnemyType values. The VFX ID arrays below have one
        /// slot per enemy type.
        /// </summary>
        public static int numOfEnemyTypes;
        public static int[] enemyVFXnames;
        public static int[] enemyVFXtargetNames;
        public static int[] enemyVFXPointNames;
        public static int enemyVFXmovementDir;

        private void Start()
        {
            instance = this;
            numOfEnemyTypes = Enum.GetValues(typeof(Horde.EnemyType)).Length;
            enemyVFXnames = new int[numOfEnemyTypes];
            enemyVFXtargetNames = new int[numOfEnemyTypes];
            enemyVFXPointNames = new int[numOfEnemyTypes];
            for (int i = 0; i < enemyVFXnames.Length; i++)
            {
                // For example, enemy type 2 gets the IDs for "Amount2", "Target2" and "Point2".
                enemyVFXnames[i] = Shader.PropertyToID("Amount" + i);
                enemyVFXtargetNames[i] = Shader.PropertyToID("Target" + i);
                enemyVFXPointNames[i] = Shader.PropertyToID("Point" + i);
            }

            enemyVFXmovementDir = Shader.PropertyToID("MovementDir");
        }


        /// <summary>
        /// Offsets for the searched area itself plus its eight neighbours.
        /// </summary>
        static AreaPoint[] nearAreas = new AreaPoint[]
        {
            new AreaPoint(0, 0), new AreaPoint(1, 0), new AreaPoint(-1, 0), new AreaPoint(0, 1), new AreaPoint(0, -1),
            new AreaPoint(1, 1), new AreaPoint(-1, 1), new AreaPoint(1, -1), new AreaPoint(-1, -1)
        };


        /// <summary>
        /// Returns true and the closest target within maxDist, or false with point (-1,-1) and
        /// giant null. Giants must be strictly closer than maxDist, while enemy and hive tiles may
        /// sit exactly at it. Because only strictly closer candidates replace the current one, a
        /// later enemy or hive can override a giant and clear giant. For example, with maxDist 5, a
        /// giant at 3 is chosen first. An enemy tile at 2 then replaces it and sets giant to null.
        /// </summary>
        public bool NearestEnemy(Point around, int maxDist, out Point point, out Giant giant)
        {
            //Giants
            float dist = 10000f;
            point = new Point(-1, -1);
            giant = null;


            foreach (var giants in SimManager.instance.sim.simData.giants)
            {
                // Dead giants are skipped.
                if (giants.Health() <= 0)
                {
                    continue;
                }

                float d = Point.Distance(around, giants.point);
                if (d < maxDist && d < dist)
                {
                    dist = d;
                    point = giants.point;
                    giant = giants;
                }
            }


            //Enemies and render them near tohome point
            Area[] areas = new Area[9];
            // The first pass only records whether any nearby area holds enemies or hives. The
            // distance pass below runs only if one does.
            bool isKnown = false;
            AreaPoint aroundArea = Area.PointToArea(around);
            for (int a = 0; a < 9; a++)
            {
                // Areas off the map come back null and are skipped in both passes.
                areas[a] = SimManager.instance.sim.areas.GetAreaByAreaPoint(aroundArea +
                    nearAreas[a]);
                if (areas[a] != null)
                {
                    if (areas[a].enemies != null)
                    {
                        if (areas[a].enemies.Count > 0)
                        {
                            isKnown = true;
                        }
                    }

                    if (areas[a].hives != null)
                    {
                        if (areas[a].hives.Count > 0)
                        {
                            isKnown = true;
                        }
                    }
                }
            }

            if (isKnown)
            {
                for (int a = 0; a < 9; a++)
                {
                    if (areas[a] != null)
                    {
                        if (areas[a].enemies != null)
                        {
                            foreach (Point p in areas[a].enemies)
                            {
                                float d = Point.Distance(around, p);
                                if (d <= maxDist && d < dist)
                                {
                                    // A tile qualifies only when it holds more than one enemy.
                                    if (SimManager.instance.sim.horde.NumOfEnemies(p) > 1)
                                    {
                                        point = p;
                                        dist = d;
                                        giant = null;
                                    }
                                }
                            }
                        }

                        if (areas[a].hives != null)
                        {
                            foreach (Point p in areas[a].hives)
                            {
                                float d = Point.Distance(around, p);
                                if (d <= maxDist && d < dist)
                                {
                                    // A hive tile qualifies only with a positive hive value.
                                    if (SimManager.instance.sim.hive.HiveValue(p) > 0)
                                    {
                                        point = p;
                                        dist = d;
                                        giant = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // dist keeps the 10000 sentinel only when no candidate was accepted.
            if (dist == 10000f)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// gets attack positions for last home bug render, like house or unit
        /// </summary>
        public Vector3[] AttackVecs(Point point)
        {
            // Collects world positions attackers can target on one tile. Living units use their
            // exact position. The house and the building each get a random offset of up to 0.125
            // on x and z, so repeated calls give different spots. The result is an empty array
            // when nothing qualifies.
            List<Vector3> vectors = new List<Vector3>();
            foreach (var u in Ground.instance.unitSpawner.spawned.Values)
            {
                if (u.unit.point == point)
                {
                    if (u.unit.Health() > 0)
                        vectors.Add(u.transform.position);
                }
            }

            HouseObject houseObject = Ground.instance.environs.GetHouse(point);
            if (houseObject != null)
            {
                // A house is a target only while its liberation value at this point is above zero.
                if (BuildingManager.instance.Liberation(point) > 0)
                {
                    Vector3 pos = houseObject.transform.position + new Vector3((UnityEngine.Random.value - 0.5f) * 0.25f,
                                      0,
                                      (UnityEngine.Random.value - 0.5f) * 0.25f);
                    vectors.Add(pos);
                }
            }

            BuildingObject buildingObject = Ground.instance.buildingSpawner.GetBuildingObject(point);
            if (buildingObject != null)
            {
                if (buildingObject.building.Health() > 0)
                {
                    // Only buildings whose blueprint sets bugsAtack are targeted.
                    if (buildingObject.building.GetBlueprint().bugsAtack)
                    {
                        Vector3 pos = buildingObject.transform.position + new Vector3(
                            (UnityEngine.Random.value - 0.5f) *
                            0.25f,
                            0,
                            (UnityEngine.Random.value - 0.5f) * 0.25f);
                        vectors.Add(pos);
                    }
                }
            }


            return vectors.ToArray();
        }

        /// <summary>
        /// all attackepositions
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public Vector3[] AttackVecs(Point[] points)
        {
            // Applies the single-point rules to each point in order and joins the results. Null
            // entries are skipped.
            List<Vector3> vectors = new List<Vector3>();
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i] == null)
                    continue;

                foreach (var u in Ground.instance.unitSpawner.spawned.Values)
                {
                    if (u.unit.point == points[i])
                    {
                        if (u.unit.Health() > 0)
                            vectors.Add(u.transform.position);
                    }
                }

                HouseObject houseObject = Ground.instance.environs.GetHouse(points[i]);
                if (houseObject != null)
                {
                    if (BuildingManager.instance.Liberation(points[i]) > 0)
                    {
                        Vector3 pos = houseObject.transform.position +
                                      new Vector3((UnityEngine.Random.value - 0.5f) * 0.25f,
                                          0,
                                          (UnityEngine.Random.value - 0.5f) * 0.25f);
                        vectors.Add(pos);
                    }
                }

                BuildingObject buildingObject = Ground.instance.buildingSpawner.GetBuildingObject(points[i]);
                if (buildingObject != null)
                {
                    if (buildingObject.building.Health() > 0)
                    {
                        if (buildingObject.building.GetBlueprint().bugsAtack)
                        {
                            Vector3 pos = buildingObject.transform.position + new Vector3(
                                (UnityEngine.Random.value - 0.5f) *
                                0.25f,
                                0,
                                (UnityEngine.Random.value - 0.5f) * 0.25f);
                            vectors.Add(pos);
                        }
                    }
                }
            }

            return vectors.ToArray();
        }


        static Vector3 PickRandomVertex(MeshFilter mesh)
        {
            // The result is in the mesh's local space, not world space.
            return mesh.mesh.vertices[UnityEngine.Random.Range(0, mesh.mesh.vertices.Length)];
        }

        public static float TotalNumOfEnemies()
        {
            float num = 0;

            // Returns -1 while the simulation is running, so callers must treat negative values as
            // unavailable.
            if (SimManager.instance.SimIsRunning())
                return -1;

            foreach (var ennemyArray in SimManager.instance.sim.simData.enemies.Values)
            {
                for (int i = 0; i < numOfEnemyTypes; i++)
                {
                    // Each per-tile array must hold at least numOfEnemyTypes counts.
                    num += ennemyArray[i];
                }
            }

            return num;
        }


        public Giant GetGiant(Point point)
        {
            // Scans from the end, so when several giants share a point the last one in the list is
            // returned.
            for (int i = SimManager.instance.sim.simData.giants.Count - 1; i >= 0; i--)
            {
                if (SimManager.instance.sim.simData.giants[i].point == point)
                    return SimManager.instance.sim.simData.giants[i];
            }

            return null;
        }

        public Giant NearestGiant(Point point, int maxRange)
        {
            Giant near = null;
            // Only giants strictly closer than maxRange can be chosen, and the nearest wins.
            // Health is not checked here.
            float dist = maxRange;
            for (int i = SimManager.instance.sim.simData.giants.Count - 1; i >= 0; i--)
            {
                var d = Point.Distance(point, SimManager.instance.sim.simData.giants[i].point);
                if (d < dist)
                {
                    dist = d;
                    near = SimManager.instance.sim.simData.giants[i];
                }
            }

            return near;
        }
    }
}
