/*
 * Floods out from start over cells the movement type can cross, keeping for each reached cell its
 * predecessor in flooded and the cheapest accumulated cost found in costSoFar. It uses its own
 * DIRS and costs tables, which must stay index-aligned. A FIFO queue takes a cell again whenever a
 * cheaper cost appears. Cells costing maxSpread or more are not expanded, and more than 100000
 * dequeues stops the flood.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{

    public class FloodPathfinder
    {

        private UnitBlueprint.MovementType movement;


        public static float Heuristic(Point a, Point b)
        {
            return (float)(System.Math.Abs(a.x - b.x) + System.Math.Abs(a.y - b.y));

        }

        public Dictionary<Point, Point> flooded = new Dictionary<Point, Point>();
        public Dictionary<Point, float> costSoFar = new Dictionary<Point, float>();


        private List<int> neighbourList = new List<int>();


        public FloodPathfinder(Point start, int maxSpread, UnitBlueprint.MovementType movement)
        {

            if (!UnitManager.instance.CanMoveOver(movement, start))
                return;

            this.movement = movement;
            Flood(start, maxSpread);


        }

        /// <summary>
        /// Calling Flood again adds to the existing dictionaries instead of starting from empty
        /// ones.
        /// </summary>
        public void Flood(Point start, int maxSpread)
        {

            Queue<Point> frontier = new Queue<Point>();




            frontier.Enqueue(start);
            flooded[start] = start;
            costSoFar[start] = 0f;

            int n = 0;
            while (frontier.Count > 0)
            {
                n++;

                if (n > 100000)
                {
                    Debug.Log("ff");
                    return;
                }

                Point current = frontier.Dequeue();
                // Example with maxSpread 2: (1,1) costs 1.414213 and spreads, while (2,0) costs 2
                // and is recorded but not expanded.
                if (costSoFar[current] >= maxSpread)
                    continue;


                int[] neighbours = Neighbours(current, movement);


                for (int li = 0; li < neighbours.Length; li++)
                {


                    float newCost = costSoFar[current] + costs[neighbours[li]];
                    Point next = current + DIRS[neighbours[li]];






                    // A cell is enqueued again each time its cost drops, so one cell can be
                    // expanded several times.
                    if (!flooded.ContainsKey(next) || newCost < costSoFar[next])
                    {
                        costSoFar[next] = newCost;

                        frontier.Enqueue(next);
                        flooded[next] = current;


                    }
                }



            }
        }




        /// <summary>
        /// Even indices are orthogonal and odd ones diagonal; costs follows the same pattern, 1 for
        /// straight steps and about √2 for diagonals.
        /// </summary>
        public readonly static Point[] DIRS = new Point[8]{
    new Point(1, 0), //right
    new Point(1, 1), //right up
    new Point(0, 1), //up
    new Point(-1, 1), //left up
    new Point(-1, 0), //left
    new Point(-1, -1), //left down
    new Point(0, -1), //down
    new Point(1, -1) //right down
};

        public readonly static float[] costs = new float[8]{
            1f,
            1.414213f,
            1f,
            1.414213f,
            1f,
            1.414213f,
            1f,
            1.414213f
};



        public int[] Neighbours(Point ofPoint, UnitBlueprint.MovementType movementType)
        {
            neighbourList.Clear();
            for (int n = 0; n < DIRS.Length; n++)
            {

                Point p = ofPoint + DIRS[n];

                if (UnitManager.instance.CanMoveOver(movementType, p))
                {
                    neighbourList.Add(n);
                }
            }

            return neighbourList.ToArray();
        }



    }
}
