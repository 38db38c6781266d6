using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
    /// <summary>
    /// A single area in the Areas map
    /// </summary>
    public class Area
    {
        /// <summary>
        /// The number that areas are sized in
        /// </summary>
        public static int areaSize = 16;
        /// <summary>
        /// Minimum separation among giants
        /// </summary>
        public static int minGiantSpawnSeparation = 150;
        /// <summary>
        /// Minimum enemy presence for giant to spawn 
        /// </summary>
        public static float minEnemPresenceGiantSpawn = 1000;

        /// <summary>
        /// Position in areas map
        /// </summary>
        public AreaPoint areaPoint;
        /// <summary>
        /// List of buildings in the area
        /// </summary>
        public List<Building> buildings;
        /// <summary>
        /// List of construction sites in the area
        /// </summary>
        public List<Building> constructionSites;
        /// <summary>
        /// List of units in the area
        /// </summary>
        public List<Unit> units;
        /// <summary>
        /// List of houses within the area
        /// </summary>
        public List<Point> houses;
        /// <summary>
        /// Points where bugs are still present
        /// </summary>
        public List<Point> enemies;
        /// <summary>
        /// Places where bugs are spawning
        /// </summary>
        public List<Point> hives;

        /// <summary>
        /// The area ground gate
        /// </summary>
        public Point groundMeeting;
        /// <summary>
        /// The links to other ground gates
        /// </summary>
        public Point[] groundLinks;
        /// <summary>
        /// The costs / distances of the links above
        /// </summary>
        public float[] groundLinkCosts;

        /// <summary>
        /// The area water gate
        /// </summary>
        public Point waterMeeting;
        /// <summary>
        /// The links to other water gates
        /// </summary>
        public Point[] waterLinks;
        /// <summary>
        /// The costs / distances of the links above
        /// </summary>
        public float[] waterLinkCosts;

        /// <summary>
        /// Is the area blooded?
        /// </summary>
        private bool bloodDrawn = false;

        /// <summary>
        /// Draw blood over the area
        /// </summary>
        public void DrawBlood()
        {
            bloodDrawn = true;

            // The guard is needed because Dictionary.Add throws on a duplicate key, and DrawBlood
            // may run many times on the same area. Once added, the area stays in activeAreas;
            // ResetBlood only clears the flag.
            if (SimManager.instance.sim.areas.activeAreas.ContainsKey(areaPoint) == false)
            {
                SimManager.instance.sim.areas.activeAreas.Add(areaPoint, this);
            }
        }

        /// <summary>
        /// Reset the blood battle status
        /// </summary>
        public void ResetBlood()
        {
            // This clears only the flag; the area is not removed from activeAreas here.
            bloodDrawn = false;
        }

        /// <summary>
        /// Is this area blooded
        /// </summary>
        /// <returns> If it is blooded </returns>
        public bool IsBlooded()
        {
            return bloodDrawn;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="areaPoint"> The area position in the areas map </param>
        public Area(AreaPoint areaPoint)
        {
            this.areaPoint = areaPoint;
            // The four link arrays always have eight slots, set here and never resized in this
            // class.
            groundLinks = new Point[8];
            groundLinkCosts = new float[8];
            waterLinks = new Point[8];
            waterLinkCosts = new float[8];
        }

        /// <summary>
        /// Get the area at a given point
        /// </summary>
        /// <param name="point"> The position in game </param>
        /// <returns> Area point at that position </returns>
        public static AreaPoint PointToArea(Point point)
        {
            // Division rounds down. With areaSize 16, (37, 5) maps to area (2, 0), and any
            // coordinate from -16 to -1 maps to area index -1.
            return new AreaPoint(Mathf.FloorToInt((float)point.x / areaSize), Mathf.FloorToInt((float)point.y / areaSize));
        }

        /// <summary>
        /// Convert starting area point to a point in game
        /// </summary>
        /// <param name="area"> The area </param>
        /// <returns> Point representing the starting point in game coordinates </returns>
        public static Point AreaToPoint(AreaPoint area)
        {
            // This returns the lowest corner of the area, not its center. Area (2, 0) gives point
            // (32, 0).
            return new Point(area.x * areaSize, area.y * areaSize);
        }

        /// <summary>
        /// Hash the area coordinates
        /// </summary>
        /// <returns> Hash code from the area point </returns>
        public override int GetHashCode()
        {
            // Hashing by areaPoint gives areas at the same position the same hash code.
            return areaPoint.GetHashCode();
        }

        /// <summary>
        /// Indicates if there is nothing to indicate in this area
        /// </summary>
        /// <returns> If no indicator is needed </returns>
        public bool NoIndicator()
        {
            // Null lists are treated as empty. Houses and hives are not checked, so an area
            // holding only those needs no indicator.
            if (buildings != null && buildings.Count > 0) return false;
            if (units != null && units.Count > 0) return false;
            if (enemies != null && enemies.Count > 0) return false;
            return true;
        }

        /// <summary>
        /// Indicates if the area contains at least one selected unit
        /// </summary>
        /// <returns> If the area has at least one selected unit </returns>
        public bool HasSelectedUnit()
        {
            if (units == null) return false;
            if (units.Count == 0) return false;
            // This is a linear Contains for each selected unit, so cost grows with selection size
            // times units in the area.
            foreach (Unit unit in Select.instance.selectedUnits)
            {
                if (units.Contains(unit)) return true;
            }
            return false;
        }

        /// <summary>
        /// Get the starting bloodvalues for an area
        /// </summary>
        /// <param name="center"> The constant center of the start units </param>
        /// <param name="maxHouseDist"> The maximal distance to a house for it to count </param>
        /// <returns> Values indicating the start mult for city, tree/forest, water, field, hill </returns>
        public int[] StartingValues(Point center, int maxHouseDist)
        {
            int[] count = new int[5];
            // This walks every cell of the area, x and y each from the area corner up to corner
            // plus areaSize, exclusive.
            for (int x = areaPoint.x * areaSize; x < areaPoint.x * areaSize + areaSize; x++)
            {
                for (int y = areaPoint.y * areaSize; y < areaPoint.y * areaSize + areaSize; y++)
                {
                    Point point = new Point(x, y);
                    Biome biome = Grid.instance.GetBiome(point);
                    // Cells with no biome add to no count.
                    if (biome == null) continue;
                    switch (biome.type)
                    {
                        case Biome.BiomeType.city:
                            count[0]++;
                            break;
                        case Biome.BiomeType.forest:
                        case Biome.BiomeType.tree:
                            count[1]++;
                            break;
                        case Biome.BiomeType.water:
                            // The else-if chain means a water cell is counted at most once, even
                            // when several qualifying land biomes touch it. The neighbour test
                            // uses the point shifted by Grid.instance.offSet, while GetBiome above
                            // takes the point as is.
                            if (Grid.instance.Surrounded4ByAny(point + Grid.instance.offSet, (byte)Biome.BiomeType.city)) count[2]++;
                            else if (Grid.instance.Surrounded4ByAny(point + Grid.instance.offSet, (byte)Biome.BiomeType.grass)) count[2]++;
                            else if (Grid.instance.Surrounded4ByAny(point + Grid.instance.offSet, (byte)Biome.BiomeType.snow)) count[2]++;
                            else if (Grid.instance.Surrounded4ByAny(point + Grid.instance.offSet, (byte)Biome.BiomeType.arid)) count[2]++;
                            else if (Grid.instance.Surrounded4ByAny(point + Grid.instance.offSet, (byte)Biome.BiomeType.desert)) count[2]++;
                            break;
                        case Biome.BiomeType.grass:
                            // A grass cell next to water counts in both count[2] and count[3], so
                            // the five counts can add up to more than the 256 cells of a 16x16
                            // area.
                            if (Grid.instance.Surrounded4ByAny(point + Grid.instance.offSet, (byte)Biome.BiomeType.water)) count[2]++;
                            count[3]++;
                            break;
                        case Biome.BiomeType.arid:
                        case Biome.BiomeType.desert:
                        case Biome.BiomeType.snow:
                            if (Grid.instance.Surrounded4ByAny(point + Grid.instance.offSet, (byte)Biome.BiomeType.water)) count[2]++;
                            break;
                        case Biome.BiomeType.hill:
                            count[4]++;
                            break;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Indicates if enemies were eradictated in this area
        /// </summary>
        /// <returns> If enemies were eradicated </returns>
        public bool EnemyEradicated()
        {
            // Up to five remaining enemy points still count as eradicated, but a single hive
            // blocks it. Null lists count as empty.
            if (enemies != null && enemies.Count > 5) return false;
            if (hives != null && hives.Count > 0) return false;
            return true;
        }

        /// <summary>
        /// Get the total number of enemies in this area
        /// </summary>
        /// <returns> The total number of enemies </returns>
        public float EnemyTotalCount()
        {
            // A null enemies list gives a total of zero, not an error.
            if (enemies == null) return 0;

            float val = 0;
            for (int i = enemies.Count - 1; i >= 0; i--)
            {
                float[] info;
                // Enemy points with no entry in simData.enemies add nothing to the total.
                if (SimManager.instance.sim.simData.enemies.TryGetValue(enemies[i], out info))
                {
                    for (int j = 0; j < info.Length; j++)
                    {
                        val += info[j];
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Get the different type counts
        /// </summary>
        /// <returns> An array with one count per enemy type </returns>
        public float[] EnemyTypeCounts()
        {
            float[] info = new float[EnemyManager.numOfEnemyTypes];
            if (enemies == null) return info;

            foreach (var enemy in enemies)
            {
                float[] moreInfo;
                if (SimManager.instance.sim.simData.enemies.TryGetValue(enemy, out moreInfo))
                {
                    for (int i = 0; i < EnemyManager.numOfEnemyTypes; i++)
                    {
                        // Each stored array must hold at least EnemyManager.numOfEnemyTypes
                        // entries, or this index goes out of range.
                        info[i] += moreInfo[i];
                    }
                }
            }
            return info;
        }

        /// <summary>
        /// Indicate if this area has the right environment for spawning new enemies
        /// </summary>
        /// <returns> If there is a house and a ground meeting point </returns>
        public bool CanSpawnNewBugs()
        {
            if (houses == null || houses.Count == 0) return false;
            // The spawn needs both at least one house and a ground gate.
            if (groundMeeting == null) return false;
            return true;
        }

        /// <summary>
        /// Indicate if a spawn can continue
        /// </summary>
        /// <returns> If the spawning can continue </returns>
        public bool CanContinueSpawnNewBugs()
        {
            if (buildings != null && buildings.Count > 0) return false;
            if (units != null && units.Count > 0) return false;
            if (houses != null)
            {
                foreach (Point house in houses)
                {
                    // A single house at 100 or more liberation ends the spawn.
                    if (BuildingManager.instance.Liberation(house) >= 100) return false;
                }
            }
            if (groundMeeting != null)
            {
                foreach (BugAttack attack in SimManager.instance.sim.simData.bugAttacks)
                {
                    // The spawn stops once any bug attack's flood has reached this area's ground
                    // gate.
                    if (attack.flood.costSoFar.ContainsKey(groundMeeting)) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Is the area right to spawn a new giant?
        /// </summary>
        /// <returns> If a new giant can be spawned in this area </returns>
        public bool CanSpawnNewGiant()
        {
            if (groundMeeting == null) return false;
            if (buildings != null)
            {
                foreach (Building building in buildings)
                {
                    // Only buildings with health above zero block a giant spawn. Dead ones left in
                    // the list are ignored.
                    if (building.Health() > 0) return false;
                }
            }
            if (units != null)
            {
                foreach (Unit unit in units)
                {
                    if (unit.Health() > 0) return false;
                }
            }
            Point areaPos = AreaToPoint(areaPoint);
            foreach (Giant giant in SimManager.instance.sim.simData.giants)
            {
                // Only living giants count. The distance is taken to the area's corner point from
                // AreaToPoint, and Point.SquareDist is compared with the square of
                // minGiantSpawnSeparation.
                if (giant.Health() > 0 && Point.SquareDist(giant.point, areaPos) < minGiantSpawnSeparation * minGiantSpawnSeparation)
                {
                    return false;
                }
            }
            if (enemies != null)
            {
                float sum = 0;
                foreach (Point enemy in enemies)
                {
                    sum += SimManager.instance.sim.horde.NumOfEnemies(enemy);
                }
                // The sum must be strictly above minEnemPresenceGiantSpawn, so exactly 1000 does
                // not qualify. With a null enemies list the method returns false.
                if (sum > minEnemPresenceGiantSpawn) return true;
            }
            return false;
        }

        /// <summary>
        /// Indicate if this is worth attacking
        /// </summary>
        /// <returns> If there are enough units or buildings that may get attacked </returns>
        public bool AttackableByGiant()
        {
            // Without a ground gate a giant has no way to reach the area, so both giant checks
            // return false first.
            if (groundMeeting == null) return false;
            // More than 20 units makes the area attackable whatever their health. Exactly 20 falls
            // through to the building check.
            if (units != null && units.Count > 20) return true;
            if (buildings == null) return false;
            for (int i = 0; i < buildings.Count; i++)
            {
                // Only a living building whose blueprint has bugsAtack set makes the area worth
                // attacking.
                if (buildings[i].Health() > 0 && buildings[i].GetBlueprint().bugsAtack)
                {
                    return true;
                }

            }
            return false;
        }
    }
}
