/*
 * Floods out from a start cell over cells the given movement type can cross, recording each
 * reached cell's predecessor in flooded and its accumulated step cost in costSoFar. Flood runs a
 * FIFO queue and puts a cell back in the queue whenever a cheaper cost to it is found, so the
 * costs settle to the cheapest found. Neighbours supplies the passable direction indices for each
 * step. Cells are no longer expanded once their floored distance from the start reaches maxSpread.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{

    public class BloodPathfinder
    {

        public Point origin;

        private UnitBlueprint.MovementType movement;


        /// <summary>
        /// Manhattan distance, e.g. (0,0) to (3,-4) gives 7.
        /// </summary>
        public static float Heuristic(Point a, Point b)
        {
            return (float)(System.Math.Abs(a.x - b.x) + System.Math.Abs(a.y - b.y));

        }

        public Dictionary<Point, Point> flooded = new Dictionary<Point, Point>();
        public Dictionary<Point, float> costSoFar = new Dictionary<Point, float>();


        private List<int> neighbourList = new List<int>();

        /// <summary>
        /// When start is not passable the constructor returns at once, leaving both dictionaries
        /// empty and origin unset.
        /// </summary>
        public BloodPathfinder(Point start, int maxSpread, UnitBlueprint.MovementType movement)
        {

            if (!UnitManager.instance.CanMoveOver(movement, start))
                return;

            this.movement = movement;
            Flood(start, maxSpread);


        }

        public void Flood(Point start, int maxSpread)
        {


            Queue<Point> frontier = new Queue<Point>();
            origin = start;

            frontier.Enqueue(start);
            flooded[start] = start;
            costSoFar[start] = 0f;

            int n = 0;

            while (frontier.Count > 0)
            {
                n++;

                Point current = frontier.Dequeue();
                // Cells at the limit are still recorded when reached but are not expanded. With
                // maxSpread 3, a cell at distance 2.9 floors to 2 and spreads, while one at 3.0
                // does not.
                if (Mathf.FloorToInt(Point.Distance(start, current)) >= maxSpread)
                    continue;


                int[] neighbours = Neighbours(current, movement);


                for (int li = 0; li < neighbours.Length; li++)
                {


                    float newCost = costSoFar[current] + Pathfinder.costs[neighbours[li]];
                    Point next = current + Pathfinder.DIRS[neighbours[li]];






                    if (!costSoFar.ContainsKey(next) || newCost < costSoFar[next])
                    {
                        costSoFar[next] = newCost;

                        frontier.Enqueue(next);
                        flooded[next] = current;


                    }
                }



            }

        }




        /// <summary>
        /// neighbourList is reused between calls, but ToArray hands back a separate array, so the
        /// caller's result survives the next Clear.
        /// </summary>
        public int[] Neighbours(Point ofPoint, UnitBlueprint.MovementType movementType)
        {
            neighbourList.Clear();
            for (int n = 0; n < Pathfinder.DIRS.Length; n++)
            {

                Point p = ofPoint + Pathfinder.DIRS[n];

                if (UnitManager.instance.CanMoveOver(movementType, p))
                {
                    neighbourList.Add(n);
                }
            }

            return neighbourList.ToArray();
        }


    }
}
