/*
 * A storage building that searches for a nuke silo. While progress is 0 it moves one food and one
 * electronic scrap from storage into its own counters for each second of step time. The search
 * begins once both counters reach thresholds that grow with Sim.nukes. Workers then add progress
 * until searchTime, and DiscoverSilo places a finished silo and a nuke unit at a random free point
 * in a suitable biome near the radar, records where, and resets every counter.
 */
using System;
using System.Linq;
using UnityEngine;
using static Brinetor.Biome;

namespace Brinetor
{
    [Serializable]
    public class RadarBuilding : StorageBuilding
    {
        public static float searchTime = 120f; // In seconds
        [NonSerialized] public static int maxSiloRange = 400;
        public int foundX;
        public int foundY;                
        float digest;
        public float progress;        
        public int food;
        public int scrap;
        /// <summary>
        /// With Sim.nukes at 2 the search needs 150 food and 300 scrap.
        /// </summary>
        public static int NukeSearchFoodNeeded()
        {
            return (Sim.nukes + 1) * 50;
        }
        public static int NukeSearchEscrapNeeded()
        {            
            return (Sim.nukes + 1) * 100;
        }
        /// <summary>
        /// Only these biomes can hold a discovered silo.
        /// </summary>
        Biome.BiomeType[] siloBiomes = new Biome.BiomeType[] { BiomeType.arid, BiomeType.desert, BiomeType.grass, BiomeType.tree };
        public RadarBuilding(Point point, Type type) : base(point, type)
        {
            
        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);

            // Status
            if (status != Status.open) return;            

            if (progress == 0f)
            {
                // Feed up ingredients
                digest += stepTime;
                // At most one of each material is taken per elapsed second. digest is reset to 0
                // rather than reduced, so time past 1 s is dropped.
                if (digest > 1f)
                {
                    var neededFood = NukeSearchFoodNeeded();
                    var neededScrap = NukeSearchEscrapNeeded();
                    digest = 0f;
                    // Food
                    if (food < neededFood && storage.NumOfMats(Mats.Type.food, MatContainer.MatAmountParam.stored) > 0)
                    {
                        food++;                        
                        storage.RemoveMats(Mats.Type.food, 1);
                    }
                    // Electronic scrap
                    if (scrap < neededScrap && storage.NumOfMats(Mats.Type.electronicScrap, MatContainer.MatAmountParam.stored) > 0)
                    {
                        scrap++;
                        storage.RemoveMats(Mats.Type.electronicScrap, 1);
                    }

                    // Start searching
                    if (food >= neededFood && scrap >= neededScrap)
                    {
                        // A small positive value moves the radar into the searching phase.
                        progress = 0.001f;
                    }
                }
            }
            else
            {
                // Workers doing progress
                var workers = NumOfPresentWorkers();
                // Without workers progress stops, but the searchTime check below still runs.
                if (workers > 0)
                {
                    progress += stepTime * workers;
                }
                if (progress >= searchTime)
                {
                    // Nuke silo discovered
                    DiscoverSilo();
                }
            }
        }

        /// <summary>
        /// The counters are reset before placement, so even a failed placement sends the radar back
        /// to gathering.
        /// </summary>
        void DiscoverSilo()
        {            
            progress = 0f;
            food =  0;
            scrap = 0;
            digest = 0f;
            var results = false;
            var safeWhile = 0;
            while (!results)
            {
                safeWhile++;
                // After 5000 rejected points the search gives up, leaving foundX and foundY
                // unchanged.
                if (safeWhile > 5000) break;
                var randX = SimRandom.Range(point.x - maxSiloRange, point.x + maxSiloRange);
                // X wraps around the map width: with mapWidth 1000, -30 becomes (-30 + 1000) %
                // 1000 = 970. Y is not wrapped, and a null biome rejects the point.
                randX = (randX % Grid.mapWidth + Grid.mapWidth) % Grid.mapWidth;
                var randY = SimRandom.Range(point.y - maxSiloRange, point.y + maxSiloRange);                
                var biome = Grid.instance.GetBiome(randX, randY);
                var discoveredPoint = new Point(randX, randY);
                // A point is accepted only in a silo biome with no building on it.
                if (biome != null && siloBiomes.Contains(biome.type) && BuildingManager.instance.GetBuilding(discoveredPoint) == null)
                {
                    // Bini shajā teritorijā
                    var siloBuilding = BuildingManager.instance.AddBuilding(discoveredPoint, Type.silo);
                    if(siloBuilding != null)
                    {                        
                        // The large repair amount together with FinishConstruction makes the silo
                        // complete at once.
                        siloBuilding.Repair(1000000); // A lot
                        siloBuilding.FinishConstruction();
                    }                    
                    // The nuke unit is added even when AddBuilding returned null.
                    UnitManager.instance.AddUnit(Unit.Type.nuke, discoveredPoint, discoveredPoint);
                    foundX = randX;
                    foundY = randY;                
                    results = true;
                }
                                
            }
        }

        public override void AfterLoad()
        {
            base.AfterLoad();
        }

        public override void BeforeDestroy()
        {
            base.BeforeDestroy();
        }

        public override void BeforeSave()
        {
            base.BeforeSave();
        }

        
    }
}
