/*
 * Holds the parts of a pooled arrow; of its pool hooks, only OnReturn does anything, resetting the
 * delete object.
 */
using UnityEngine;

namespace Brinetor {
    public class MatArrow : MonoBehaviour, IPoolable {
        public MeshFilter meshFilter;
        public Connection connection;
        public Mats.Type matType;
        public GameObject delete;
        public bool isOverlay;

        public ObjectPool objectPool {
            get;
            set;
        }
        public void OnRequest() {
        }

        /// <summary>
        /// A returned arrow has delete turned off, so a reused arrow starts with it hidden.
        /// </summary>
        public void OnReturn() {
            delete.SetActive(false);
        }
    }
}
