/*
 * Floods out from start over walkable cells within two optional limits, a straight-line range from
 * start and an accumulated walk cost, and then answers which reached cell is nearest a given
 * point. Flood spreads through a FIFO queue using its own DIRS and costs tables, taking a cell
 * again whenever a cheaper cost is found and stopping after 100000 dequeues. Neighbours drops
 * bridges that are not open. It cuts a diagonal when both orthogonal cells beside it are blocked
 * and a standing wall is among the orthogonal neighbours. NearestAccesible reads the finished
 * costSoFar, so it gives meaningful answers only after the flood.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{

    public class FloodUnitWalkPathfinder
    {

        /// <summary>
        /// Index-aligned with DIRS: the four orthogonal steps cost 1 and the four diagonals about
        /// √2.
        /// </summary>
        public static readonly float[] costs = new float[8]{
            1f,
            1f,
            1f,
            1f,
            1.414213f,
            1.414213f,
            1.414213f,
            1.414213f
};

        /// <summary>
        /// The orthogonal directions come first, so Neighbours can mark walls[0..3] before it tests
        /// the diagonals at 4 to 7.
        /// </summary>
        public static readonly Point[] DIRS = new Point[8]{
         new Point(1, 0), //right
         new Point(0, 1), //up
    new Point(-1, 0), //left
    new Point(0, -1), //down
   
    new Point(1, 1), //right up
    new Point(-1, 1), //left up
    new Point(-1, -1), //left down
    new Point(1, -1) //right down
};


        

        public Point result;

        private UnitBlueprint.MovementType movement;


        public static float Heuristic(Point a, Point b)
        {
            return (float)(System.Math.Abs(a.x - b.x) + System.Math.Abs(a.y - b.y));

        }

        public Dictionary<Point, Point> flooded = new Dictionary<Point, Point>();
        public Dictionary<Point, float> costSoFar = new Dictionary<Point, float>();


        private List<int> neighbourList = new List<int>();
        private bool[] walls = new bool[4] { false, false, false, false };


        /// <summary>
        /// A maxRange or maxWalkDist of zero or less turns that limit off.
        /// </summary>
        public FloodUnitWalkPathfinder(Point start, float maxRange, float maxWalkDist, UnitBlueprint.MovementType movement)
        {

            if (!UnitManager.instance.CanMoveOver(movement, start))
                return;

            this.movement = movement;
            Flood(start, maxRange, maxWalkDist);


        }

        public void Flood(Point start, float maxRange, float maxWalkDist)
        {

            Queue<Point> frontier = new Queue<Point>();

            result = null;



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
                // Both comparisons are strict, so a cell exactly at either limit still spreads.
                // For example, with maxWalkDist 2 the cell at cost 2 expands to cells costing up
                // to about 3.41.
                if (maxRange > 0f && Point.Distance(start, current) > maxRange)
                    continue;

                if (maxWalkDist > 0f && costSoFar[current] > maxWalkDist)
                    continue;


                int[] neighbours = Neighbours(current, movement);


                for (int li = 0; li < neighbours.Length; li++)
                {


                    float newCost = costSoFar[current] + costs[neighbours[li]];
                    Point next = current + DIRS[neighbours[li]];







                    if (!flooded.ContainsKey(next) || newCost < costSoFar[next])
                    {
                        costSoFar[next] = newCost;

                        frontier.Enqueue(next);
                        flooded[next] = current;


                    }
                }



            }
        }




        public int[] Neighbours(Point ofPoint, UnitBlueprint.MovementType movementType)
        {
            neighbourList.Clear();
            for (int i = 0; i < 4; i++)
                walls[i] = false;

            bool wall = false;




            for (int n = 0; n < DIRS.Length; n++)
            {

                Point p = ofPoint + DIRS[n];

                if (UnitManager.instance.CanMoveOver(movementType, p))
                {

                    bool add = true;

                    Building b = BuildingManager.instance.GetBuilding(p);

                    if (b != null)
                    {
                        // continue also skips the else branch, so a bridge that is not open is
                        // neither added nor marked as a blocked side.
                        if (b.GetBlueprint().functionBridge && b.status != Building.Status.open)
                        {
                            continue;
                        }

                        // Every wall building with health above zero counts here, whatever its
                        // type.
                        if (n < 4 && b.GetBlueprint().functionWall && b.Health() > 0f)
                        {
                            wall = true;
                            walls[n] = true;
                        }




                    }



                    // Index 4 (right up) is dropped when right and up are both blocked and wall is
                    // set, e.g. a live wall to the right and impassable terrain above.
                    if (n == 4)
                    {
                        if (wall && walls[0] && walls[1])
                            add = false;

                    }

                    if (n == 5)
                    {
                        if (wall && walls[2] && walls[1])
                            add = false;

                    }


                    if (n == 6)
                    {
                        if (wall && walls[2] && walls[3])
                            add = false;

                    }

                    if (n == 7)
                    {
                        if (wall && walls[0] && walls[3])
                            add = false;

                    }





                    if (add)
                        neighbourList.Add(n);
                }
                else
                {
                    if (n < 4)
                        walls[n] = true;
                }



            }

            return neighbourList.ToArray();
        }
        /// <summary>
        /// Returns fromPoint if the flood reached it; otherwise the first reached cell in the order
        /// Grid.Around8Points yields; otherwise null.
        /// </summary>
        public Point NearestAccesible(Point fromPoint)
        {
            if(costSoFar.ContainsKey(fromPoint))   
                return fromPoint;


            // The surrounding cells are enumerated for ground movement, whatever movement type the
            // flood used.
            foreach(Point p in Grid.Around8Points(fromPoint,UnitBlueprint.MovementType.ground))
            {
                if (costSoFar.ContainsKey(p))
                    return p;
            }


            return null;
        }


    }
}
