/*
 * Describes one surface type of the map as a Unity component: display text and icon, its
 * BiomeType, spawn pools, elevation range, move cost, an optional resource and flyover height.
 * Each BiomeType value is its position in the enum, starting with water at 0, and ToString maps a
 * stored byte back through that enum to an English label.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    public class Biome : MonoBehaviour
    {
        public string name;
        [TextArea]
        public string description;
        public Sprite icon;
        public BiomeType type;

        public Color dataColor; //dont use
        public Color maskColor; //dont use

        public byte dataByte; //dont use
        public byte loadDataByte; //dont use

        public ObjectPool[] objectPools;
        /// <summary>
        /// A separate array from objectPools, so nothing here keeps the two lengths equal.
        /// </summary>
        public float[] poolProbabilities;

        //Biome used to be a texture, is now surface type
        public Material groundTextureMatRGB;

        public float minElevation;
        public float maxElevation;

        //more money for harder routes
        public float moveCost;

        //special stuff, each Land biome can be resource
        public bool isResource;
        public Mats.Type resource;
        public int resourceAmount;

        //flyovers height
        public float flyoverHeight;

        /// <summary>
        /// Order matters because values are cast to and from bytes: city is 9 and waste is 12, and
        /// inserting a member would shift every later number.
        /// </summary>
        public enum BiomeType
        {
            water,
            desert,
            arid,
            grass,
            tree,
            snow,
            mountain,
            hill,
            forest,
            city,
            none,
            shallowWater,
            waste
        };

        /// <summary>
        /// Uses the name field as the key passed to Localize.Translate.
        /// </summary>
        public string TranslatedName()
        {
            return Localize.Translate(name);
        }


        /// <summary>
        /// The base version ignores the tile and always returns 0; subclasses can override it to
        /// choose per tile.
        /// </summary>
        public virtual int ChoosePool(Point onTile)
        {
            return 0;
        }

        public override string ToString()
        {
            // The label follows dataByte, not the type field; a byte above 12 falls to default,
            // logs an error and returns an empty string.
            switch ((BiomeType)dataByte)
            {
                case BiomeType.water:
                    return "Water";
                case BiomeType.desert:
                    return "Desert";
                case BiomeType.arid:
                    return "Arid";
                case BiomeType.grass:
                    return "Grass";
                case BiomeType.tree:
                    return "Tree";
                case BiomeType.snow:
                    return "Snow";
                case BiomeType.mountain:
                    return "Mountain";
                case BiomeType.hill:
                    return "Hill";
                case BiomeType.forest:
                    return "Forest";
                case BiomeType.city:
                    return "City";
                case BiomeType.none:
                    return "none";
                case BiomeType.shallowWater:
                    return "shallow water";
                case BiomeType.waste:
                    return "waste";
                default:
                    UnityEngine.Debug.LogError("not implemented");
                    return "";
            }
        }
    }
}
