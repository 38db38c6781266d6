/*
 * Mirrors the simulation's enemies, hives, giants and mother onto the ground view around the
 * patch. Each Update visits one check area to spawn missing bugs and hives. It then sweeps a small
 * window of spawned children and returns those out of bounds or gone from the simulation to their
 * pools, and refreshes hive values and VFX. Finally it draws all bugs with one indirect instanced
 * call per enemy type and syncs giants. Repos starts a coroutine that purges stale objects and
 * respawns from the simulation's safe lists across frames. Init must run before drawing, since it
 * allocates the GPU buffers that DrawBugs fills and ShutDown releases.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Brinetor
{
    public class EnemySpawner : MonoBehaviour
    {
        /// <summary>
        /// Y position given to every spawned bug; hives are placed at height 0 instead.
        /// </summary>
        public static float enemyGroundHeight = 0.02f;
        /// <summary>
        /// Milliseconds ReposTask may spend spawning before it yields a frame, checked against its
        /// stopwatch after each spawn.
        /// </summary>
        public long maxYield = 8;

        /// <summary>
        /// Parent of every spawned bug; Update's bounds sweep walks its children by index and
        /// expects each one to carry a BugObject.
        /// </summary>
        public Transform master;

        public SimManager simManager;
        public EnemyManager enemyManager;
        public Patch patch;
        /// <summary>
        /// Bugs currently shown, keyed by simulation grid point; SpawnEnemy's ContainsKey check
        /// keeps it to one object per point.
        /// </summary>
        public Dictionary<Point, BugObject> spawned = new Dictionary<Point, BugObject>();

        /// <summary>
        /// Child index where the next sweep over master starts; it wraps to 0 once the last child
        /// has been visited.
        /// </summary>
        private int lastRefresh;
        private int lastRefreshH;
        /// <summary>
        /// Starts at -1 so that the first Update's increment checks area 0.
        /// </summary>
        int areaIndx = -1;

        [SerializeField]
        public GameObject mother;

        public int leftRight;
        public int up;
        public int down;

        // indirect drawing
        public int[] count;
        /// <summary>
        /// Mesh, material and count are indexed by enemy type; count is each type's instance
        /// capacity, which DrawBugs moves to a multiple of 1024 whenever it resizes.
        /// </summary>
        public Mesh[] mesh;
        public Material[] material;
        private MaterialPropertyBlock[] MPB;
        private Bounds bounds;
        /// <summary>
        /// One structured buffer of InstanceData per type, bound to the material as
        /// _PerInstanceData; argsBuffer holds the matching indirect draw arguments.
        /// </summary>
        private ComputeBuffer[] instancesBuffer;
        private ComputeBuffer[] argsBuffer;
        private InstanceData[][] instances;
        /// <summary>
        /// Table of 256 precomputed small yaw rotations that Shake cycles through, instead of
        /// drawing a random value for each instance.
        /// </summary>
        private Quaternion[] shakes;
        private int nextShake;
        public Vector3 bugScale;

        public List<GiantObject> giants = new List<GiantObject>();

        public Transform giantMaster;
        public Transform hiveMaster;

        /// <summary>
        /// Scratch lists reused by Update's sweeps and cleared after use; points are queued during
        /// the scan and removed after it.
        /// </summary>
        public List<Point> toRemove = new List<Point>();
        public List<Point> toRemoveHive = new List<Point>();

        /// <summary>
        /// Per-instance layout uploaded to the GPU: a world matrix and its inverse, with the stride
        /// given by Size.
        /// </summary>
        private struct InstanceData
        {
            public Matrix4x4 Matrix;
            public Matrix4x4 MatrixInverse;
            /// <summary>
            /// Two matrices of 16 floats each: 4 × 16 × 2 = 128 bytes per instance.
            /// </summary>
            public static int Size()
            {
                return (sizeof(float) * 16) * 2;
            }
        }

        /// <summary>
        /// Does nothing outside the ground view.
        /// </summary>
        void Update()
        {
            if (GameManager.instance.gameView != GameManager.GameView.ground)
            {
                return;
            }

            if (patch.originPoint != null)
            {
                // Visits one check area per frame, cycling through UnitSpawner.checkAreas offset
                // from the patch origin.
                areaIndx++;
                if (areaIndx >= UnitSpawner.checkAreas.Length) areaIndx = 0;
                Point p = patch.originPoint + UnitSpawner.checkAreas[areaIndx];
                Area area = simManager.sim.areas.GetAreaFromWorldPoint(p);
                if (area != null)
                {
                    if (area.enemies != null)
                    {
                        for (int i = area.enemies.Count - 1; i >= 0; i--)
                        {
                            // Re-checks the index against the current count so that a list that
                            // has shrunk is not read past its end.
                            if (i <= area.enemies.Count - 1)
                            {
                                if (!spawned.ContainsKey(area.enemies[i]))
                                {
                                    SpawnEnemy(area.enemies[i]);
                                }
                            }
                        }
                    }

                    if (area.hives != null)
                    {
                        for (int i = area.hives.Count - 1; i >= 0; i--)
                        {
                            if (i <= area.hives.Count - 1)
                            {
                                if (!hiveObjects.ContainsKey(area.hives[i]))
                                {
                                    SpawnHive(area.hives[i], simManager.sim.hive.HiveValue(area.hives[i]));
                                }
                            }
                        }
                    }

                }
                // The mother's placement is refreshed only while the patch has an origin point.
                PlaceMother();
            }


            // remove out of bound units
            int updateSize = Mathf.Clamp(spawned.Count / 10, 3, 40);

            // The window runs from lastRefresh to end inclusive, with end capped at the last
            // child. Its size is spawned.Count / 10 clamped to 3..40: 250 bugs give 25, 10 give 3,
            // 1000 give 40.
            int end = lastRefresh + updateSize;
            if (end >= master.childCount)
            {
                end = master.childCount - 1;
            }

            // Bugs outside the patch or no longer present in the horde are queued for removal
            // after the loop; the rest get UpdateVFXold.
            for (int i = end; i >= lastRefresh; i--)
            {
                Transform t = master.GetChild(i);
                BugObject bug = t.GetComponent<BugObject>();
                if (patch.OutOfBounds(bug.point))
                {
                    toRemove.Add(bug.point);
                }
                else if (!simManager.sim.horde.EnemyPresent(bug.point))
                {
                    toRemove.Add(bug.point);
                }
                else
                {
                    bug.UpdateVFXold();
                }
            }

            // After the last child the sweep wraps to 0. Otherwise the next window starts at end,
            // so that child is visited in both windows.
            if (end == master.childCount - 1)
            {
                lastRefresh = 0;
            }
            else
            {
                lastRefresh = end;
            }

            // Returns each queued bug to its own pool; the ContainsKey check skips points that are
            // no longer in spawned, such as duplicates in the list.
            for (int i = toRemove.Count - 1; i >= 0; i--)
            {
                Point p = toRemove[i];
                if (p != null)
                {
                    if (spawned.ContainsKey(p))
                    {
                        spawned[p].objectPool.Return(spawned[p].gameObject);
                        spawned.Remove(p);
                    }
                }
            }
            toRemove.Clear();


            // hives
            int updateSizeH = Mathf.Clamp(hiveObjects.Count / 10, 3, 40);

            // Same windowed sweep as for bugs, but over hiveMaster's children and sized from
            // hiveObjects.Count.
            int endH = lastRefreshH + updateSizeH;
            if (endH >= hiveMaster.childCount)
            {
                endH = hiveMaster.childCount - 1;
            }
            for (int i = endH; i >= lastRefreshH; i--)
            {
                Transform t = hiveMaster.GetChild(i);
                HiveObject hive = t.GetComponent<HiveObject>();
                // Hives outside the patch are queued. Hives inside it are queued when their
                // simulated value is 0 or below; otherwise their displayed value is refreshed.
                if (patch.OutOfBounds(hive.point))
                {
                    toRemoveHive.Add(hive.point);
                }
                else
                {
                    float value = simManager.sim.hive.HiveValue(hive.point);
                    if (value <= 0)
                    {
                        toRemoveHive.Add(hive.point);

                    }
                    else
                    {
                        hive.value = value;
                    }
                }
            }

            if (endH == hiveMaster.childCount - 1)
            {
                lastRefreshH = 0;
            }
            else
            {
                lastRefreshH = endH;
            }

            for (int i = toRemoveHive.Count - 1; i >= 0; i--)
            {
                Point p = toRemoveHive[i];
                if (p != null)
                {
                    if (hiveObjects.ContainsKey(p))
                    {
                        // The value is read again here, so the burst effect and sound play only
                        // for hives emptied in the simulation, not for ones that merely left the
                        // patch.
                        if (simManager.sim.hive.HiveValue(p) <= 0)
                        {
                            BuildingManager.instance.demolishPool.Request(BuildingManager.instance.demolitionsMaster).GetComponent<DemolishObject>().InitZAxis(enemyManager.hiveMesh, hiveObjects[p].transform, enemyManager.hiveMat);
                            Sound.instance.PlaySoundEffect(Sound.SoundType.hiveBurst, hiveObjects[p].transform.position);
                        }
                        hiveObjects[p].objectPool.Return(hiveObjects[p].gameObject);
                        hiveObjects.Remove(p);
                    }
                }
            }
            toRemoveHive.Clear();


            // update visual effects for units
            if (simManager.gameSpeed != SimManager.GameSpeed.pause)
            {
                // Per-bug VFX stay frozen while the game is paused.
                foreach (var pair in spawned)
                {
                    pair.Value.UpdateVFX();
                }
            }

            // Drawing follows the sweeps, so bugs removed this frame add no instances.
            DrawBugs();
            SpawnGiants();
        }

        /// <summary>
        /// Returns every bug, hive and giant to its pool, then deletes the children of each pool,
        /// including every giant blueprint's pool.
        /// </summary>
        public void Clear()
        {
            foreach (BugObject b in spawned.Values)
            {
                b.objectPool.Return(b.gameObject);
            }
            spawned.Clear();
            Utils.DeleteChildren(enemyManager.bugPool.transform);

            foreach (var g in hiveObjects.Values)
            {
                g.objectPool.Return(g.gameObject);
            }
            hiveObjects.Clear();
            Utils.DeleteChildren(enemyManager.hivePool.transform);

            foreach (GiantObject giant in giants)
            {
                giant.objectPool.Return(giant.gameObject);
            }
            giants.Clear();

            // even if the giants are not used they all have an object pool that has to be cleared
            for (int i = 0; i < enemyManager.giantsBlueprints.Length; i++)
            {
                Utils.DeleteChildren(enemyManager.giantsBlueprints[i].pool.transform);
            }
        }

        /// <summary>
        /// Runs ReposTask as a coroutine, so the caller returns at once and the respawn completes
        /// over later frames.
        /// </summary>
        public void Repos(Vector3 newPos)
        {
            StartCoroutine(ReposTask(newPos));
        }

        /// <summary>
        /// Scratch list for ReposTask; bugs are collected first because removing from spawned while
        /// enumerating it would throw.
        /// </summary>
        List<EnemyObject> outsiders = new List<EnemyObject>();

        public Dictionary<Point, HiveObject> hiveObjects = new Dictionary<Point, HiveObject>();

        /// <summary>
        /// Purges stale bugs, then hives, then giants at once, then respawns from safeListEnemies
        /// and safeListHive back to front. While the sim is running it yields before each item,
        /// giving about one spawn per frame; otherwise it yields only after maxYield ms have
        /// passed. SpawnEnemy and SpawnHive skip points that are already shown or out of bounds.
        /// </summary>
        IEnumerator ReposTask(Vector3 newPos)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            Point p = Grid.Vec3ToPoint(newPos);
            outsiders.Clear();
            foreach (var pair in spawned)
            {
                if (patch.OutOfBounds(pair.Value.point))
                {
                    outsiders.Add(pair.Value);
                }
                // An else branch, so a bug that is both out of bounds and absent is added once.
                else if (!simManager.sim.horde.EnemyPresent(pair.Value.point))
                {
                    outsiders.Add(pair.Value);
                }
            }
            foreach (var o in outsiders)
            {
                spawned.Remove(o.point);
                o.objectPool.Return(o.gameObject);
            }

            // Hives are dropped when outside the patch or when their value is 0 or below; they are
            // collected first for the same reason as outsiders.
            List<HiveObject> hiveOut = new List<HiveObject>();
            foreach (var pair in hiveObjects)
            {
                if (patch.OutOfBounds(pair.Value.point))
                {
                    hiveOut.Add(pair.Value);
                }
                else if (simManager.sim.hive.HiveValue(pair.Value.point) <= 0)
                {
                    hiveOut.Add(pair.Value);
                }
            }

            foreach (var h in hiveOut)
            {
                hiveObjects.Remove(h.point);
                h.objectPool.Return(h.gameObject);
            }

            // The loop runs backward so RemoveAt skips no entry; a giant is returned when it has
            // no health or is no longer found at its point.
            for (int i = giants.Count - 1; i >= 0; i--)
            {
                if (giants[i].giant.Health() == 0 || SimManager.instance.sim.horde.giants.GetGiant(giants[i].point) == null)
                {
                    giants[i].objectPool.Return(giants[i].gameObject);
                    giants.RemoveAt(i);
                }
            }

            for (int i = simManager.sim.safeListEnemies.Count - 1; i >= 0; i--)
            {
                if (simManager.SimIsRunning())
                {
                    yield return null;
                }
                // The index is checked again after yielding, in case the list has shrunk in the
                // meantime.
                if (i < SimManager.instance.sim.safeListEnemies.Count)
                {
                    Point point = SimManager.instance.sim.safeListEnemies[i];
                    SpawnEnemy(point);
                    if (sw.ElapsedMilliseconds > maxYield)
                    {
                        sw.Restart();
                        yield return null;
                    }
                }
            }

            for (int i = simManager.sim.safeListHive.Count - 1; i >= 0; i--)
            {
                if (simManager.SimIsRunning())
                {
                    yield return null;
                }

                if (i < simManager.sim.safeListHive.Count)
                {
                    float hiveValue = simManager.sim.hive.HiveValue(simManager.sim.safeListHive[i]);
                    // Only hives with a positive value are spawned.
                    if (hiveValue > 0)
                    {
                        SpawnHive(simManager.sim.safeListHive[i], hiveValue);
                    }
                    if (sw.ElapsedMilliseconds > maxYield)
                    {
                        sw.Restart();
                        yield return null;
                    }
                }
            }
        }

        /// <summary>
        /// Places the bug at the centre of its grid cell, with point.y mapping to world z: point
        /// (3, 7) becomes (3.5, enemyGroundHeight, 7.5). Points out of bounds or already shown are
        /// ignored.
        /// </summary>
        public void SpawnEnemy(Point point)
        {
            if (!patch.OutOfBounds(point))
            {
                if (!spawned.ContainsKey(point))
                {
                    Vector3 pos = new Vector3(point.x + 0.5f, enemyGroundHeight, point.y + 0.5f);
                    GameObject o = enemyManager.bugPool.Request(master, pos);
                    BugObject b = o.GetComponent<BugObject>();
                    b.point = point;
                    b.transform.position = pos;
                    b.Init();
                    b.UpdateVFX();
                    spawned.Add(b.point, b);
                }
            }
        }

        /// <summary>
        /// Does nothing when no bug is shown at the point.
        /// </summary>
        public void Remove(Point point)
        {
            BugObject t;
            if (spawned.TryGetValue(point, out t))
            {
                spawned.Remove(point);
                t.objectPool.Return(t.gameObject);
            }
        }

        /// <summary>
        /// Must run before DrawBugs or ShutDown. It allocates per-type property blocks and buffer
        /// arrays, the shake table and the first GPU buffers, sized from count.
        /// </summary>
        public void Init()
        {
            MPB = new MaterialPropertyBlock[EnemyManager.numOfEnemyTypes];
            instancesBuffer = new ComputeBuffer[EnemyManager.numOfEnemyTypes];
            argsBuffer = new ComputeBuffer[EnemyManager.numOfEnemyTypes];
            for (int i = 0; i < EnemyManager.numOfEnemyTypes; i++)
            {
                MPB[i] = new MaterialPropertyBlock();
            }
            // Bounds of 100000 on each axis, so the draw is not culled wherever the instances are.
            bounds = new Bounds(Vector3.zero, new Vector3(100000f, 100000f, 100000f));
            MakeShakes();
            InitializeBuffers();
        }

        /// <summary>
        /// Five arguments in the order DrawMeshInstancedIndirect reads them: indices per instance,
        /// instance count, start index, base vertex and start instance. The instance count is the
        /// full capacity count[indx], not the number of live bugs.
        /// </summary>
        private ComputeBuffer GetArgsBuffer(int indx)
        {
            uint[] args =
            {
                (uint)mesh[indx].GetIndexCount(0),
                (uint)count[indx],
                (uint)mesh[indx].GetIndexStart(0),
                (uint)mesh[indx].GetBaseVertex(0),
                0
            };
            var buffer = new ComputeBuffer(args.Length, sizeof(uint), ComputeBufferType.IndirectArguments);
            buffer.SetData(args);

            return buffer;
        }

        private void InitializeBuffers()
        {
            instances = new InstanceData[EnemyManager.numOfEnemyTypes][];
            for (int i = 0; i < EnemyManager.numOfEnemyTypes; i++)
            {
                InitializeBuffer(i);
            }
        }

        /// <summary>
        /// Releases any existing GPU buffers before reallocating them, since garbage collection
        /// does not free ComputeBuffers. It then fills count[i] placeholder instances at the
        /// origin, scaled by bugScale, and binds the new buffer to the material.
        /// </summary>
        void InitializeBuffer(int i)
        {
            if (instancesBuffer[i] != null)
            {
                instancesBuffer[i].Release();
                instancesBuffer[i] = null;
            }
            if (argsBuffer[i] != null)
            {
                argsBuffer[i].Release();
                argsBuffer[i] = null;
            }
            instances[i] = null;

            instances[i] = new InstanceData[count[i]];
            for (int indx = 0; indx < count[i]; indx++)
            {
                InstanceData data = new InstanceData();
                Vector3 pos = new Vector3(0, 0, 0);
                Quaternion rot = Quaternion.Euler(0f, 0f, 0f);

                data.Matrix = Matrix4x4.TRS(pos, rot, bugScale);
                data.MatrixInverse = data.Matrix.inverse;
                instances[i][indx] = data;
            }
            argsBuffer[i] = GetArgsBuffer(i);
            instancesBuffer[i] = new ComputeBuffer(instances[i].Length, InstanceData.Size());
            instancesBuffer[i].SetData(instances[i]);
            material[i].SetBuffer("_PerInstanceData", instancesBuffer[i]);
        }

        /// <summary>
        /// For each type it sums every bug's tickDatas entries, resizes capacity if needed, writes
        /// one matrix per entry, zeroes the remaining slots and issues one indirect draw. A type
        /// with no entries is not drawn that frame.
        /// </summary>
        public void DrawBugs()
        {
            if (spawned.Count == 0) return;

            for (int i = 0; i < EnemyManager.numOfEnemyTypes; i++)
            {
                int size = 0;
                foreach (var pair in spawned)
                {
                    size += pair.Value.tickDatas[i].Count;
                }
                if (size != 0)
                {
                    // Rebuilds when the capacity's 1024-block differs from the block needed for
                    // size. Size 1500 needs 2048, so a count of 2048 is kept; if size drops to 500
                    // the need becomes 1024 and the buffer shrinks. The new capacity is always
                    // above size, so size 1024 gets 2048.
                    int newArraySize = (int)Mathf.Floor(count[i] / 1024) * 1024;
                    int newArraySize2 = (int)Mathf.Floor(size / 1024) * 1024 + 1024;
                    if (newArraySize != newArraySize2)
                    {
                        count[i] = newArraySize2;
                        InitializeBuffer(i);
                    }

                    size = 0;
                    // Paused frames use the recorded rotation alone, so bugs stand still.
                    // Otherwise each rotation is multiplied by the next shake.
                    if (simManager.gameSpeed == SimManager.GameSpeed.pause)
                    {
                        foreach (var pair in spawned)
                        {
                            for (int j = 0; j < pair.Value.tickDatas[i].Count; j++)
                            {
                                instances[i][size].Matrix = Matrix4x4.TRS(pair.Value.tickDatas[i][j].pos, pair.Value.tickDatas[i][j].rot, bugScale);
                                instances[i][size].MatrixInverse = instances[i][size].Matrix.inverse;
                                size++;
                            }
                        }
                    }
                    else
                    {
                        foreach (var pair in spawned)
                        {
                            for (int j = 0; j < pair.Value.tickDatas[i].Count; j++)
                            {
                                instances[i][size].Matrix = Matrix4x4.TRS(pair.Value.tickDatas[i][j].pos, pair.Value.tickDatas[i][j].rot * Shake(), bugScale);
                                instances[i][size].MatrixInverse = instances[i][size].Matrix.inverse;
                                size++;
                            }
                        }
                    }

                    // Unused slots are zeroed so they collapse to nothing, since the instance
                    // count in the args buffer covers the whole capacity.
                    for (int j = size; j < count[i]; j++)
                    {
                        instances[i][j].Matrix = Matrix4x4.zero;
                        instances[i][j].MatrixInverse = Matrix4x4.zero;
                    }
                    // The whole array is uploaded and rebound every frame.
                    instancesBuffer[i].SetData(instances[i]);
                    material[i].SetBuffer("_PerInstanceData", instancesBuffer[i]);
                    Graphics.DrawMeshInstancedIndirect(mesh[i], 0, material[i], bounds, argsBuffer[i], 0, MPB[i], UnityEngine.Rendering.ShadowCastingMode.Off, false);

                }
            }
        }

        /// <summary>
        /// Each yaw is uniform in -7.5..7.5 degrees: (Random.value − 0.5) × 15.
        /// </summary>
        private void MakeShakes()
        {
            shakes = new Quaternion[256];
            for (int i = 0; i < 256; i++)
            {
                shakes[i] = Quaternion.Euler(0, (Random.value - 0.5f) * 15, 0);
            }
        }

        /// <summary>
        /// Advances before reading, so the first call returns shakes[1]; the index wraps after 255.
        /// </summary>
        Quaternion Shake()
        {
            nextShake++;
            if (nextShake == 256) nextShake = 0;
            return shakes[nextShake];
        }

        void OnDisable()
        {
            ShutDown();
        }

        /// <summary>
        /// Releases every buffer and sets it to null, so a later call, such as the one from
        /// OnDisable, finds nothing left to release.
        /// </summary>
        public void ShutDown()
        {
            for (int i = 0; i < EnemyManager.numOfEnemyTypes; i++)
            {
                if (instancesBuffer[i] != null)
                {
                    instancesBuffer[i].Release();
                    instancesBuffer[i] = null;
                }
                if (argsBuffer[i] != null)
                {
                    argsBuffer[i].Release();
                    argsBuffer[i] = null;
                }
            }
        }


        /// <summary>
        /// Creates the giants list if it is absent. Each simulated giant outside the patch has its
        /// object returned to its type's pool. A giant inside the patch that is alive and not yet
        /// shown gets one requested at its point. Giants inside the patch with no health are left
        /// as they are here.
        /// </summary>
        public void SpawnGiants()
        {
            if (simManager.sim.simData.giants == null)
            {
                simManager.sim.simData.giants = new List<Giant>();
            }
            if (simManager.sim.simData.giants.Count > 0)
            {
                for (int i = simManager.sim.simData.giants.Count - 1; i >= 0; i--)
                {
                    Giant giant = simManager.sim.simData.giants[i];
                    if (patch.OutOfBounds(giant.point))
                    {
                        GiantObject g = GetGiantObject(giant);
                        if (g != null)
                        {
                            EnemyManager.instance.giantsBlueprints[(int)giant.type].pool.Return(g.gameObject);
                            giants.Remove(g);
                        }
                    }
                    else if (giant.Health() > 0)
                    {
                        if (GetGiantObject(giant) == null)
                        {
                            GiantObject g = EnemyManager.instance.giantsBlueprints[(int)giant.type].pool.Request(giantMaster, Grid.PointToVec3(giant.point)).GetComponent<GiantObject>();
                            g.giant = giant;
                            giants.Add(g);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by giant; returns null when that giant has no object.
        /// </summary>
        public GiantObject GetGiantObject(Giant giant)
        {
            for (int i = 0; i < giants.Count; i++)
            {
                if (giants[i].giant == giant)
                {
                    return giants[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Same search, matched on ID.
        /// </summary>
        public GiantObject GetGiantObject(int ID)
        {
            for (int i = 0; i < giants.Count; i++)
            {
                if (giants[i].giant.ID == ID)
                {
                    return giants[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The hive sits at height 0 in the cell centre, turned by a random yaw from SimRandom. The
        /// tentacle from the hive simulation is attached when one exists.
        /// </summary>
        public void SpawnHive(Point point, float hiveValue)
        {
            if (!patch.OutOfBounds(point))
            {
                if (!hiveObjects.ContainsKey(point))
                {
                    Vector3 pos = new Vector3(point.x + 0.5f, 0, point.y + 0.5f);
                    GameObject o = enemyManager.hivePool.Request(hiveMaster, pos);
                    HiveObject h = o.GetComponent<HiveObject>();
                    h.point = point;
                    h.transform.position = pos;
                    h.value = hiveValue;
                    h.transform.Rotate(0, SimRandom.Range(0f, 360f), 0);
                    Tentacle t = simManager.sim.hive.GetTentacle(point);
                    if (t != null)
                    {
                        h.tentacle = t;
                    }
                    else
                    {
                        print("no tentacle");
                    }
                    hiveObjects.Add(h.point, h);
                }
            }
        }

        //Hive stuff
        private bool activeMother;

        /// <summary>
        /// activeMother holds the last state, so SetActive is called only on a change. The mother
        /// is hidden when there is no mother point or the point lies outside the patch. Otherwise
        /// it is placed at the point's x and y as world x and z, without the half-cell offset that
        /// bugs use.
        /// </summary>
        public void PlaceMother()
        {
            if (simManager.sim.simData.motherPoint == null || patch.OutOfBounds(simManager.sim.simData.motherPoint))
            {
                if (activeMother)
                {
                    mother.SetActive(false);
                }
                activeMother = false;
            }
            else
            {
                if (!activeMother)
                {
                    mother.SetActive(true);
                }
                activeMother = true;
                mother.transform.position = new Vector3(simManager.sim.simData.motherPoint.x, 0, simManager.sim.simData.motherPoint.y);
            }
        }
    }
}
