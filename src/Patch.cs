/*
 * Drives the ground plane under the ground view: a 128 by 128 vertex mesh whose heights, ground
 * texture offset and bounds follow originPoint, plus the sun, ambient light and water animation
 * each frame. Init must run before the first originPoint change, since Relocate reads the vertex
 * copy and texture sizes it sets. The edge situation recorded on each relocation lets OutOfBounds
 * and EdgeSituationAddVector treat positions near the map's left and right edges differently.
 */
using UnityEngine;

namespace Brinetor
{
    public class Patch : MonoBehaviour
    {
        public enum EdgeSituation
        {
            none,
            left,
            right,
        }

        public MeshRenderer groundMatAllPlanes;

        public Light groundSun;
        public Transform groundSunBase;
        public OrbitalCamera orbitalCamera;

        private Point _originPoint;

        public int patchSize = 128;

        public Color dayColor;
        public Color nightColor;

        public EdgeSituation edgeSituation;
        public Environment environment;

        private static string offsetTex = "_Offset";

        private Vector3 halfVec3 = new Vector3(0.5f, 0, 0.5f);
        public Point originPoint
        {
            get => _originPoint;
            set
            {
                if (_originPoint == value)
                {
                    return;
                }

                _originPoint = value;
                Relocate();
            }
        }

        /// <summary>
        /// One random value per vertex of a 128 x 128 grid, filled in Init and indexed by world
        /// tile modulo 128, so a tile gets the same noise each time the plane moves.
        /// </summary>
        private float[] elevNoise = new float[16384];
        public MeshFilter plane128MeshFilter;

        public MeshRenderer waterMat;
        public Material treeMat;

        /// <summary>
        /// Working copy of the mesh vertices; Relocate edits it and writes it back whole.
        /// </summary>
        private Vector3[] plane128verts;

        private float waterAnimTimer;

        public static Vector3 edgeVecLeft = new Vector3(-Pathfinder.wholeWorld, 0, 0);
        public static Vector3 edgeVecRight = new Vector3(Pathfinder.wholeWorld, 0, 0);

        private void OnEnable()
        {
            environment.Activate();
        }

        private static float offsetEdgeX;
        private static float offsetEdgeZ;
        public static float texSizeX;
        public static float texSizeZ;

        public void Init()
        {
            texSizeX = Grid.mapWidth;
            // Half the plane in texture units: with patchSize 128 and a map width of 2048, 64 /
            // 2048 = 0.03125.
            offsetEdgeX = (1f / texSizeX) * (patchSize * 0.5f);
            texSizeZ = Grid.mapHeight;
            offsetEdgeZ = (1f / texSizeZ) * (patchSize * 0.5f);

            plane128verts = plane128MeshFilter.mesh.vertices;

            for (int i = 0; i < elevNoise.Length; i++)
            {
                elevNoise[i] = Random.value;
            }
        }

        private void Update()
        {
            SetSunPosition();

            // The timer feeds the same shader property on the water and tree materials.
            waterAnimTimer += SimManager.DeltaTime;
            waterMat.materials[0].SetFloat(EnemyManager.hiveAnimTImer, waterAnimTimer);
            treeMat.SetFloat(EnemyManager.hiveAnimTImer, waterAnimTimer);
        }

        private void Relocate()
        {
            transform.position = Grid.PointToVec3(_originPoint);

            // Within patchSize tiles of the map's left edge counts as left, beyond mapWidth -
            // patchSize as right.
            if (_originPoint.x < patchSize)
            {
                edgeSituation = EdgeSituation.left;
            }
            else if (_originPoint.x > Grid.mapWidth - patchSize)
            {
                edgeSituation = EdgeSituation.right;
            }
            else
            {
                edgeSituation = EdgeSituation.none;
            }

            // Spans leftRight tiles on either side of the plane's position, down tiles below it
            // and up tiles above.
            bounds = new Rect(transform.position.x - leftRight, transform.position.z - down, leftRight * 2, down + up);

            // Moves the texture so the plane's left edge, 64 tiles before the origin, samples its
            // own tile: origin x 1024 with the numbers above gives 0.5 - 0.03125 = 0.46875.
            var offset = new Vector2(
                (_originPoint.x) / texSizeX - offsetEdgeX,
                (_originPoint.y) / texSizeZ - offsetEdgeZ
            );

            var pointPoint = new Point();
            // Only vertices inside the elevMin and elevMax window are recomputed; vertex (x, z)
            // covers tile origin - 64 + x, origin - 64 + z and is stored at z * 128 + x.
            for (int x = elevMinX; x < elevMaxX; x++)
            {
                for (int z = elevMinY; z < elevMaxY; z++)
                {
                    pointPoint.x = _originPoint.x - 64 + x;
                    if (pointPoint.x < 0 || pointPoint.x >= Grid.mapWidth)
                    {
                        // Columns off the map's left or right edge lie flat; a tile for which
                        // GetBiome returns null keeps its previous height.
                        plane128verts[z * 128 + x].z = 0;
                    }
                    else
                    {
                        pointPoint.y = _originPoint.y - 64 + z;

                        var biom = Grid.instance.GetBiome(pointPoint);
                        if (biom != null)
                        {
                            if (biom.minElevation > 0)
                            {
                                int noiseIndex = ((pointPoint.x % 128) * 128) + (pointPoint.y % 128);
                                // The mesh's local z is the height: minElevation 1, maxElevation 2
                                // and noise 0.25 give 1 + 0.25 * 2 = 1.5.
                                plane128verts[z * 128 + x].z = biom.minElevation + elevNoise[noiseIndex] * biom.maxElevation;
                            }
                            else
                            {
                                plane128verts[z * 128 + x].z = 0;
                            }
                        }
                    }
                }
            }

            plane128MeshFilter.mesh.vertices = plane128verts;
            // Normals are recomputed so lighting follows the new heights.
            plane128MeshFilter.mesh.RecalculateNormals();

            // Every material on the renderer gets the same offset.
            for (int j = 0; j < groundMatAllPlanes.materials.Length; j++)
            {
                groundMatAllPlanes.materials[j].SetVector(offsetTex, offset);
            }
        }

        //for the 128 plane based ground

        public int elevMinY;
        public int elevMaxY = 128;
        public int elevMinX;
        public int elevMaxX = 128;

        private Plane plane;

        private void SetSunPosition()
        {
            // Placing the orbital camera over the ground origin gives the sun's direction as seen
            // from this tile.
            orbitalCamera.PositionCameraOnPoint(_originPoint);
            orbitalCamera.sunLooker.LookAt(orbitalCamera.sunInDistance, Vector3.up);

            float dot = Vector3.Dot(orbitalCamera.camTarget.forward, orbitalCamera.sunLooker.forward);

            // Maps dot -1 to 1 and dot 1 to 0; ambient light blends from nightColor at 0 to
            // dayColor at 1, so a dot of 0 gives the midpoint.
            float dotLerp = 1 - ((dot + 1) * 0.5f);
            RenderSettings.ambientLight = new Color(nightColor.r + (dayColor.r - nightColor.r) * dotLerp,
                nightColor.g + (dayColor.g - nightColor.g) * dotLerp,
                nightColor.b + (dayColor.b - nightColor.b) * dotLerp, 1f);

            //night
            if (dot > dawnStart)
            {
                // Above dawnStart the sun counts as down: moonlight at a fixed intensity and
                // angle.
                groundSun.intensity = moonIntensity;
                groundSunBase.rotation = Quaternion.Euler(moonAngle);
                isNight = true;
            }

            //day
            else
            {
                Vector3 dirAxisY = -orbitalCamera.camTarget.forward;

                // angle is measured in the plane facing camTarget.up, between the sun's projection
                // and the reverse of camTarget.forward.
                plane = new Plane(orbitalCamera.camTarget.up, orbitalCamera.camTarget.position);
                Vector3 closestPoint = plane.ClosestPointOnPlane(orbitalCamera.sunInDistance.position);
                var angle = Vector3.Angle(closestPoint - orbitalCamera.camTarget.position, dirAxisY);

                if (dot > dawnEnd)
                {
                    // Between dawnEnd and dawnStart, intensity fades from 1 to moonIntensity: with
                    // dawnEnd -0.2, dawnStart 0 and dot -0.1 it is halfway.
                    groundSun.intensity = Mathf.Lerp(1f, moonIntensity, (dot - dawnEnd) / (dawnStart - dawnEnd));
                }
                else
                {
                    groundSun.intensity = 1;
                }

                // The sign comes from which side of camTarget.right the sun lies on.
                if (Vector3.Dot(orbitalCamera.camTarget.right, orbitalCamera.sunLooker.forward) > 0f)
                {
                    angle = -angle;
                }

                // angle2 uses the sun's projection onto the plane facing camTarget.right; this
                // re-aim of sunLooker is replaced by the LookAt at the start of the next call.
                plane = new Plane(orbitalCamera.camTarget.right, orbitalCamera.camTarget.position);
                closestPoint = plane.ClosestPointOnPlane(orbitalCamera.sunInDistance.position);
                orbitalCamera.sunLooker.LookAt(closestPoint, Vector3.up);
                var angle2 = Vector3.Angle(dirAxisY, orbitalCamera.sunLooker.forward);

                if (Vector3.Dot(orbitalCamera.camTarget.up, orbitalCamera.sunLooker.forward) < 0f)
                {
                    angle2 = -angle2;
                }

                // Pitch comes from angle2 and roll from angle, with no yaw.
                groundSunBase.rotation = Quaternion.Euler(angle2, 0f, angle);

                isNight = false;
            }
        }

        public float dawnStart;
        public float dawnEnd = -0.2f;
        public float moonIntensity;
        public Vector3 moonAngle;

        /// <summary>
        /// Static, so any code can read whether the last sun update chose night.
        /// </summary>
        public static bool isNight;

        public Rect bounds;

        public int leftRight;
        public int up;
        public int down;

        /// <summary>
        /// Near a map edge only the vertical range is tested, both ends excluded; otherwise the
        /// bounds rectangle decides, including its lower edges and excluding its upper ones.
        /// </summary>
        public bool OutOfBounds(Point point)
        {
            if (edgeSituation != EdgeSituation.none)
            {
                if (point.y > transform.position.z - down && point.y < transform.position.z + up)
                {
                    return false;
                }
                return true;
            }

            return !bounds.Contains(new Vector2(point.x, point.y));
        }

        /// <summary>
        /// Near the left edge, positions beyond Pathfinder.upperQuarter get edgeVecLeft, minus
        /// Pathfinder.wholeWorld in x; near the right edge, positions below lowerQuarter get
        /// edgeVecRight; anything else gets zero.
        /// </summary>
        public Vector3 EdgeSituationAddVector(float xPosition)
        {
            switch (edgeSituation)
            {
                case EdgeSituation.none:
                    return Vector3.zero;
                case EdgeSituation.left:
                    if (xPosition > Pathfinder.upperQuarter)
                    {
                        return edgeVecLeft;
                    }
                    break;
                case EdgeSituation.right:
                    if (xPosition < Pathfinder.lowerQuarter)
                    {
                        return edgeVecRight;
                    }
                    break;
            }

            return Vector3.zero;
        }
    }
}
