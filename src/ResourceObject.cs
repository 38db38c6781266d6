using UnityEngine;
using static Brinetor.Ground;
using static Brinetor.Select;

namespace Brinetor
{
    /// <summary>
    /// Behaviour for a resource in the surface of the game world.
    /// </summary>
    public class ResourceObject : MonoBehaviour, ISelectable
    {
        /// <summary>
        /// This resource's grid point on the surface
        /// </summary>
        public Point point;
        /// <summary>
        /// This resource's type
        /// </summary>
        public Biome.BiomeType type;
        /// <summary>
        /// Get the type from here
        /// </summary>
        public SelectorType selectorType;
        /// <summary>
        /// Empty function, required when implementing <see cref="ISelectable"/> interface
        /// </summary>
        public void OnSelect()
        {
        }

        /// <summary>
        /// Deselects the unit inhabitants too
        /// </summary>
        public void OnDeSelect()
        {
            // Only city resources have houses whose inhabitant units must be deselected together
            // with them.
            if(type == Biome.BiomeType.city)
            {
                House house = BuildingManager.instance.GetHouse(point);
                if(house != null)
                {
                    foreach (int inhabitant in house.inhabitants)
                    {
                        // -1 marks an empty slot; inhabitants with no spawned unit object are
                        // skipped.
                        if (inhabitant > -1 && Ground.instance.unitSpawner.spawned.TryGetValue(inhabitant, out UnitObject obj))
                        {
                            obj.OnDeSelect();
                        }
                    }
                }
            }
        }
    }
}
