using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// Scene-wide holder of the pools that houses take their floors and ruined tents from, and of
    /// the ground meshes a house picks from. The instance is set in Awake so that houses can read
    /// it in their Start.
    /// </summary>
    public class CityPools : MonoBehaviour
    {
        public static CityPools instance;

        /// <summary>
        /// One pool per house type, indexed by HouseObject.index.
        /// </summary>
        public ObjectPool[] firstFloors;
        public ObjectPool secondFloors;
        public ObjectPool thirdFloors;
        public ObjectPool ruinedTents;

        /// <summary>
        /// Each house picks one of these at random for its ground.
        /// </summary>
        public Mesh[] grounds;

        private void Awake()
        {
            instance = this;
        }
    }
}
