/*
 * Draws one pooled rally line from a building's tile to its rally target. SetLine stores both
 * points and reactivates the object each time it is called. Update then lays the line on the
 * ground grid while the ground view is active. ShowOrbital, called from outside, lays it out
 * toward the camera for the orbital view. Both layouts stop while rally mode is off, and OnReturn
 * clears the points so Update skips a pooled line.
 */
using UnityEngine;

namespace Brinetor {
    public class RallyLine : MonoBehaviour, IPoolable {
        /// <summary>
        /// These are static, so changing one changes every line: lineWidth and lineStretch feed the
        /// ground layout, and orbitalStretch feeds the orbital one.
        /// </summary>
        public static float lineWidth = 0.3f;
        public static float lineStretch = 2f;
        public static float lineSpeed = 2f;
        public static float orbitalStretch = 1f;
        Point from;
        Point to;
        public Transform line;
        public Transform quad;
        public Material material;
        public bool neverHide;

        void Start() {
            // Reading .material gives this renderer its own material instance, so the stretch
            // values set below affect only this line.
            material = transform.GetChild(0).GetComponent<MeshRenderer>().material;
        }

        public void SetLine(Point from, Point to, bool neverHide) {
            gameObject.SetActive(true);
            this.from = from;
            this.to = to;
            this.neverHide = neverHide;
        }

        void Update() {
            if (from == null || to == null) {
                return;
            }
            if (GameManager.instance.gameView == GameManager.GameView.ground) {
                ShowGround();
            }
        }
        /// <summary>
        /// Moves the point along the camera ray until it is 100 units from the camera, so every
        /// orbital line sits at the same distance from the camera.
        /// </summary>
        Vector3 Project(Point point) {
            Vector3 vec = Orbital.instance.orbitalCamera.PointToSurfaceVec(point, 0) - Orbital.instance.orbitalCamera.orbitCamera.transform.position;
            vec.Normalize();
            return Orbital.instance.orbitalCamera.orbitCamera.transform.position + vec * 100f;
        }

        public ObjectPool objectPool {
            get;
            set;
        }

        void ShowGround() {
            if (RallyPoint.instance.rallyMode == RallyPoint.RallyMode.off) {
                return;
            }
            Vector3 toPos = Grid.PointToVec3(to) + Utils.halfVec;
            Vector3 fromPos = Grid.PointToVec3(from) + Utils.halfVec;
            Vector3 between = fromPos + (toPos - fromPos) * 0.5f;
            line.position = between;
            line.LookAt(toPos, Vector3.up);
            float distance = Vector3.Distance(fromPos, toPos);
            quad.localScale = new Vector3(lineWidth, distance, 1f);
            // With the default statics, tiles 4 apart give a quad 0.3 wide and 4 long and a shader
            // stretch of 4 * 2 = 8, so the pattern keeps its density as lines grow.
            material.SetFloat(Orbital.rallyLineStretch, distance * lineStretch);
            quad.gameObject.SetActive(true);
        }

        public void ShowOrbital() {
            if (RallyPoint.instance.rallyMode == RallyPoint.RallyMode.off) {
                return;
            }
            OrbitalCamera orbitalCamera = Orbital.instance.orbitalCamera;
            if (!neverHide) {
                Vector3 fromSurf = orbitalCamera.PointToSurfaceVec(from, 0);
                if (orbitalCamera.IsOnDarkSide(fromSurf)) {
                    // Hiding deactivates the whole object, but the next SetLine turns it back on.
                    gameObject.SetActive(false);
                    return;
                }
                Vector3 toSurf = orbitalCamera.PointToSurfaceVec(to, 0);
                if (orbitalCamera.IsOnDarkSide(toSurf)) {
                    gameObject.SetActive(false);
                    return;
                }
            }

            Vector3 from2 = Project(from);
            Vector3 to2 = Project(to);
            Vector3 between2 = from2 + (to2 - from2) * 0.5f;
            gameObject.SetActive(true);
            line.position = between2;
            line.LookAt(to2, -orbitalCamera.orbitCamera.transform.forward);
            float distance2 = Vector3.Distance(from2, to2);
            quad.localScale = new Vector3(1f, distance2, 1f);
            material.SetFloat(Orbital.rallyLineStretch, distance2 * orbitalStretch);
        }

        public void OnRequest() {
            quad.gameObject.SetActive(true);
        }

        public void OnReturn() {
            from = null;
            to = null;
        }
    }
}
