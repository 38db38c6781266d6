/*
 * Floods out from start over the start cell's area and the four areas next to it, recording costs
 * and predecessors so GetPathTo can read back a route to any reached cell. All of the work happens
 * in the constructor: a FIFO queue, relaxation on a cheaper cost, and a cap on dequeues of five
 * times the cells in one area. Each step costs the direction's base cost from Pathfinder.costs
 * times the target cell's move cost, which Neighbours writes into biomCosts under the same
 * direction index.
 */
using System.Collections.Generic;
using UnityEngine;



namespace Brinetor
{
    public class LinkPathfinder
    {

        public static float buildingMoveCost = 2f;


        public Point start;

        public Dictionary<Point, Point> cameFrom = new Dictionary<Point, Point>();
        public Dictionary<Point, float> costSoFar = new Dictionary<Point, float>();

        public Dictionary<Point, float> stepCosts = new Dictionary<Point, float>();


        public List<Point> path = new List<Point>();
        public List<float> pathCosts = new List<float>();

        /// <summary>
        /// Filled by Neighbours per direction index and read right after it in the same iteration,
        /// before the next call overwrites it.
        /// </summary>
        private float[] biomCosts = new float[8];

        private List<int> neighbourList = new List<int>();


        public LinkPathfinder(Point start, UnitBlueprint.MovementType movementType)
        {
            // start is stored before the passability check, so after an early return GetPathTo
            // yields just the requested point.
            this.start = start;

            if (!UnitManager.instance.CanMoveOver(movementType, start))
                return;




            AreaPoint areaPoint = Area.PointToArea(start);

            AreaPoint[] neighbourAreas = new AreaPoint[4] { null, null, null, null };

            for (int n = 0; n < 4; n++)
            {
                neighbourAreas[n] = areaPoint + Areas.areaDIRS[n];
            }




            Queue<Point> frontier = new Queue<Point>();

            frontier.Enqueue(start);
            cameFrom[start] = start;
            costSoFar[start] = 0f;


            int n1 = 0;
            int maxIter = Area.areaSize * Area.areaSize * 5;

            while (frontier.Count > 0)
            {
                n1++;

                if (n1 > maxIter)
                {
                    break;
                }

                Point current = frontier.Dequeue();


                int[] neighbours = Neighbours(current, movementType);


                for (int li = 0; li < neighbours.Length; li++)
                {

                    Point next = current + Pathfinder.DIRS[neighbours[li]];

                    AreaPoint nextGroupPoint = Area.PointToArea(next);

                    if (nextGroupPoint == areaPoint || nextGroupPoint == neighbourAreas[0] || nextGroupPoint == neighbourAreas[1] || nextGroupPoint == neighbourAreas[2] || nextGroupPoint == neighbourAreas[3])
                    {
                        // Example: a step with base cost 1 onto a cell with move cost 3 adds 3.
                        // Any cell holding a building uses buildingMoveCost 2 instead of its
                        // biome's cost.
                        float newCost = costSoFar[current] + Pathfinder.costs[neighbours[li]] * biomCosts[neighbours[li]];



                        if (!costSoFar.ContainsKey(next) || newCost < costSoFar[next])
                        {

                            costSoFar[next] = newCost;
                            // Stores only the base direction cost, without the biome or building
                            // multiplier.
                            stepCosts[next] = Pathfinder.costs[neighbours[li]];

                            frontier.Enqueue(next);
                            cameFrom[next] = current;


                        }
                    }

                }
            }

        }


        public int[] Neighbours(Point ofPoint, UnitBlueprint.MovementType movementType)
        {
            neighbourList.Clear();
            for (int n = 0; n < Pathfinder.DIRS.Length; n++)
            {

                Point p = ofPoint + Pathfinder.DIRS[n];

                if (UnitManager.instance.CanMoveOver(movementType, p))
                {


                    neighbourList.Add(n);

                    if (BuildingManager.instance.BuildingOnLoaction(p))
                    {
                        biomCosts[n] = buildingMoveCost;
                    }
                    else
                    {
                        Biome b = Grid.instance.GetBiome(p);
                        biomCosts[n] = b.moveCost;
                    }
                }
            }

            return neighbourList.ToArray();
        }

        /// <summary>
        /// Returns the route from just after start to backSearch in walking order, with start
        /// itself excluded. If backSearch was never reached, the result is that single point. path
        /// is cleared and reused, so the returned array is the copy that stays valid.
        /// </summary>
        public Point[] GetPathTo(Point backSearch)
        {

            path.Clear();

            while (backSearch != start)
            {
                path.Add(backSearch);

                if (!cameFrom.TryGetValue(backSearch, out backSearch))
                    break;
            }


            path.Reverse();

            return path.ToArray();

        }

    }
}
