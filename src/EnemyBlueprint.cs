/*
 * Describes one enemy kind for spawning and combat. It holds a display name, hitpoints, speed,
 * range, spawn limits, allowed biomes and an object pool. Damage values are stored per difficulty
 * level, and each getter picks the entry for the current difficulty setting. IsAlowedOnTile
 * filters spawn tiles by the biome found at the point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    public class EnemyBlueprint : MonoBehaviour
    {
        public string nameSingular;

        [TextArea] public string description;
        public float hitpoints;

        /// <summary>
        /// true, we should display more than one icons for this enemy, to simulate bigger enemy
        /// </summary>
        public bool isGiant;

        /// <summary>
        /// These three arrays are indexed by Settings difficulty. Each needs an entry for every
        /// difficulty level, or the matching Damage getter throws.
        /// </summary>
        public float[] damagesMelee;
        public float[] damagesRanged;
        public float[] damagesExplosion;
        public float fireRange;
        public Sprite sprite;

        //terinory biome types
        public List<Biome.BiomeType> allowed;


        public float speed;


        public int minMilitaryStrengthToSpawn;

        public float maxEnemiesOnTile;
        public float minSpawnRate;
        public float maxSpawnRate;
        public float minInitSpawnCount;
        public float maxInitSpawnCount;
        public float[] maxInArea;
        public ObjectPool pool;


        [EnumGrid(3)] public Tech.TechType techUnlockAttacks;


        public string TranslatedNameSingular()
        {
            // Only the displayed name is translated. nameSingular itself stays the lookup key.
            return Localize.Translate(nameSingular);
        }

        public float DamageMelee()
        {
            return damagesMelee[Settings.instance.gameSettings.difficulty];
        }

        public float DamageRanged()
        {
            return damagesRanged[Settings.instance.gameSettings.difficulty];
        }

        public float DamageExplosion()
        {
            return damagesExplosion[Settings.instance.gameSettings.difficulty];
        }

        public bool IsAlowedOnTile(Point point)
        {
            Biome biome = Grid.instance.GetBiome(point);
            // Tiles without a biome reject every enemy kind.
            if (biome == null)
                return false;
            return allowed.Contains(biome.type);
        }
    }
}
