/*
 * Manages the decoration objects of one square block of patchSize by patchSize tiles, taking them
 * from biome object pools and handing them back. Assigning origPoint drives the block: it returns
 * every held object, and unless the new x is -1 it moves the block and fills each tile from its
 * biome. DiffChanged replaces one tile's object when the map changes, and GetHouse looks up a
 * tile's current object. Objects sit in a flat array indexed by local x times patchSize plus local
 * y.
 */
using UnityEngine;

namespace Brinetor
{
    public class EnvironPatch : MonoBehaviour
    {
        /// <summary>
        /// Environs also reads this to snap positions, and each instance sizes its models array
        /// from it when created.
        /// </summary>
        public static int patchSize = 8;

        private GameObject[] models = new GameObject[patchSize * patchSize];

        /// <summary>
        /// (-1, -1) marks the block as unused; the field is public, so writing it directly bypasses
        /// the Clean and Populate that the property runs.
        /// </summary>
        public Point _origPoint = new Point(-1, -1);

        public Point origPoint
        {
            get => _origPoint;
            set
            {
                // Assigning the same point again keeps the current objects rather than rolling
                // them anew.
                if (value == _origPoint)
                {
                    return;
                }

                _origPoint = value;
                Clean();

                // Only x is tested, so any point with x of -1 leaves the block empty.
                if (_origPoint.x != -1)
                {
                    Populate();
                }
            }
        }

        void Clean()
        {
            for (int i = 0; i < patchSize * patchSize; i++)
            {
                if (models[i] != null)
                {
                    // Each pooled model needs an IPoolable component that refers to the pool it
                    // came from.
                    models[i].GetComponent<IPoolable>().objectPool.Return(models[i]);
                    models[i] = null;
                }
            }
        }



        //diff stuff
        public void DiffChanged(Point point)
        {
            // Points outside this block are ignored, which lets Environs send one change to every
            // block.
            if (point.x < _origPoint.x)
            {
                return;
            }
            if (point.x >= _origPoint.x + patchSize)
            {
                return;
            }
            if (point.y < _origPoint.y)
            {
                return;
            }
            if (point.y >= _origPoint.y + patchSize)
            {
                return;
            }

            // Local x comes first: with origin (16, 24) and point (18, 27) the index is 2 * 8 + 3
            // = 19.
            var index = (point.x - _origPoint.x) * patchSize + point.y - _origPoint.y;

            //clean old model
            if (models[index] != null)
            {
                models[index].GetComponent<IPoolable>().objectPool.Return(models[index]);
            }
            models[index] = null;

            // Takes the local offset; PopulateBiom may leave the slot empty if the probability
            // roll fails.
            PopulateBiom(point - _origPoint);
        }

        void Populate()
        {
            // The transform sits on the origin tile, so children are placed at local tile
            // positions.
            transform.position = Grid.PointToVec3(_origPoint);

            for (int x = 0; x < patchSize; x++)
            {
                for (int z = 0; z < patchSize; z++)
                {
                    var localPoint = new Point(x, z);
                    PopulateBiom(localPoint);
                }
            }
        }

        void PopulateBiom(Point point)
        {
            // The biome comes from the world tile, origin plus the local point.
            var biom = Grid.instance.GetBiome(_origPoint + point);

            if (biom != null && biom.objectPools.Length > 0)
            {
                // The pool choice gets the world point shifted by Grid.instance.offSet; which pool
                // it returns is decided in Biome.
                var poolIndex = biom.ChoosePool(_origPoint + point + Grid.instance.offSet);

                var poolProb = biom.poolProbabilities[poolIndex];

                // A probability of exactly 1 skips the roll; otherwise Random.value must fall
                // below it, so filling the same tile twice can give different results.
                if (poolProb == 1 || Random.value < poolProb)
                {
                    // Parented to this block and offset by Utils.halfVec from the tile's local
                    // position.
                    var newObject = biom.objectPools[poolIndex].Request(transform, Grid.PointToVec3(point) + Utils.halfVec);
                    models[point.x * patchSize + point.y] = newObject;

                    switch (biom.type)
                    {
                        case Biome.BiomeType.water:
                            break;
                        case Biome.BiomeType.desert:
                            break;
                        case Biome.BiomeType.arid:
                            break;
                        case Biome.BiomeType.grass:
                            break;
                        case Biome.BiomeType.snow:
                            break;
                        case Biome.BiomeType.mountain:
                            break;
                        case Biome.BiomeType.hill:
                            break;
                        case Biome.BiomeType.waste:
                            break;
                        case Biome.BiomeType.tree:
                            // Tree, forest and shallow-water objects must carry a ResourceObject
                            // and get their world tile; city objects get it only when they carry
                            // one.
                            newObject.GetComponent<ResourceObject>().point = _origPoint + point;
                            break;
                        case Biome.BiomeType.forest:
                            newObject.GetComponent<ResourceObject>().point = _origPoint + point;
                            break;
                        case Biome.BiomeType.city:
                            var resOb = newObject.GetComponent<ResourceObject>();
                            if (resOb != null)
                            {
                                resOb.point = _origPoint + point;
                            }
                            break;
                        case Biome.BiomeType.shallowWater:
                            newObject.GetComponent<ResourceObject>().point = _origPoint + point;
                            break;
                        default:
                            print("todo");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the HouseObject on the tile's current object, or null when the point lies
        /// outside this block, the slot is empty or the object has no HouseObject.
        /// </summary>
        public HouseObject GetHouse(Point point)
        {
            if (point.x < _origPoint.x)
            {
                return null;
            }
            if (point.x >= _origPoint.x + patchSize)
            {
                return null;
            }
            if (point.y < _origPoint.y)
            {
                return null;
            }
            if (point.y >= _origPoint.y + patchSize)
            {
                return null;
            }

            var index = (point.x - _origPoint.x) * patchSize + point.y - _origPoint.y;

            if (models[index] != null)
            {
                return models[index].GetComponent<HouseObject>();
            }
            else
            {
                return null;
            }
        }
    }
}
