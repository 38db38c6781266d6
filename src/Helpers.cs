/*
 * Debug markers. Static AddHelper calls queue a position, size, lifetime and colour. The next
 * Update turns each queued entry into a cube with no collider under helperMaster, and SelfDestruct
 * removes it after its lifetime. The instance and the static copies of the material and parent are
 * set in Start, so AddHelper calls must come after it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor {
    public class Helpers : MonoBehaviour {
        public static Helpers instance;
        public Material helperMat;
        public static Material _helperMat;
        public Transform helperMaster;
        public static Transform _helperMaster;

        struct HelperData {
            public Vector3 vec;
            public float size;
            public float time;
            public Color color;
        }

        private List<HelperData> helperDatas = new List<HelperData>();

        void Start() {
            instance = this;
            _helperMat = this.helperMat;
            _helperMaster = this.helperMaster;
        }

        public static void AddHelper(Vector3 vec, float size, float time, Color color) {
            HelperData data;
            data.vec = vec;
            data.size = size;
            data.time = time;
            data.color = color;
            instance.helperDatas.Add(data);
        }
        /// <summary>
        /// Defaults are size 1, 0.1 seconds and grey.
        /// </summary>
        public static void AddHelper(Vector3 vec) {
            HelperData data;
            data.vec = vec;
            data.size = 1f;
            data.time = 0.1f;
            data.color = Color.gray;
            instance.helperDatas.Add(data);
        }
        public static void AddHelper(Point point) {
            // Point overloads add Utils.halfVec to the cell position; AddHelpers does not.
            Helpers.AddHelper(point, 0.5f, 1f);
        }
        public static void AddHelper(Point point, float size, float time, Color color) {
            Helpers.AddHelper(Grid.PointToVec3(point) + Utils.halfVec, size, time, color);
        }
        public static void AddHelper(Point point, float size, float time) {
            Helpers.AddHelper(Grid.PointToVec3(point) + Utils.halfVec, size, time, Color.gray);
        }

        public static void AddHelpers(Point[] point, float size, float time, Color color) {
            if (point == null)
                return;
            for (int i = 0; i < point.Length; i++) {
                Helpers.AddHelper(Grid.PointToVec3(point[i]), size, time, color);
            }
        }
        /// <summary>
        /// Removes cubes already built; entries still queued are built on the next Update anyway.
        /// </summary>
        public static void DeleteAllHelpers() {
            Utils.DeleteChildren(Helpers._helperMaster);
        }

        void Update() {
            foreach (HelperData data in helperDatas) {
                HelperData HD = data;
                GameObject marker = GameObject.CreatePrimitive(PrimitiveType.Cube);
                marker.transform.SetParent(_helperMaster, true);
                // Raised 0.1 above the given height.
                marker.transform.position = new Vector3(HD.vec.x, HD.vec.y + 0.1f, HD.vec.z);
                marker.transform.localScale = new Vector3(HD.size, HD.size, HD.size);
                marker.GetComponent<MeshRenderer>().material = Helpers._helperMat;
                // Renderer.material returns a per-renderer copy, so setting the colour here leaves
                // helperMat unchanged.
                marker.GetComponent<MeshRenderer>().material.color = HD.color;
                Destroy(marker.GetComponent<BoxCollider>());
                SelfDestruct selfDestruct = marker.AddComponent<SelfDestruct>();
                selfDestruct.time = HD.time;
            }
            // Each entry is built once, then the queue is emptied.
            if (helperDatas.Count > 0)
                helperDatas.Clear();
        }

        /// <summary>
        /// Logs only for units in the current selection.
        /// </summary>
        public static void LogSelectedUnitValue(Unit unit, string value) {
            if (Select.instance.selectedUnits.Contains(unit)) {
                Debug.Log(string.Format("Unit {0} value: {1}", unit.ID, value));
            }
        }
    }
}
