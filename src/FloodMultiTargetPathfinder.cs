/*
 * Floods out from start until it meets any cell in targets, storing the first one met in result,
 * or null when none is reached. Flood uses a FIFO queue, so targets are met in order of step count
 * rather than accumulated cost. costSoFar caps expansion at maxSpread, and a hard cap of 100000
 * dequeues ends the search early. Neighbours filters the passable cells further: closed bridges
 * are left out. A diagonal is refused when both orthogonal cells beside it are blocked and a
 * standing wall is among the orthogonal neighbours.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{

    public class FloodMultiTargetPathfinder
    {

        public Point result;

        private UnitBlueprint.MovementType movement;


        public static float Heuristic(Point a, Point b)
        {
            return (float)(System.Math.Abs(a.x - b.x) + System.Math.Abs(a.y - b.y));

        }

        public Dictionary<Point, Point> flooded = new Dictionary<Point, Point>();
        public Dictionary<Point, float> costSoFar = new Dictionary<Point, float>();


        private List<int> neighbourList = new List<int>();
        /// <summary>
        /// Per-call marks for which of the orthogonal direction indices 0 to 3 are blocked, read
        /// when the diagonals 4 to 7 are tested.
        /// </summary>
        private bool[] walls = new bool[4] { false, false, false, false };


        public FloodMultiTargetPathfinder(Point start, List<Point> targets, int maxSpread, UnitBlueprint.MovementType movement)
        {

            if (!UnitManager.instance.CanMoveOver(movement, start))
                return;

            this.movement = movement;
            Flood(start, targets, maxSpread);


        }

        public void Flood(Point start, List<Point> targets, int maxSpread)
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
                // Cells at or beyond maxSpread stay in the maps but are not expanded. A target is
                // detected only as a neighbour of an expanded cell, so it may lie one step past
                // the limit.
                if (costSoFar[current] >= maxSpread)
                    continue;


                int[] neighbours = Neighbours(current, movement);


                for (int li = 0; li < neighbours.Length; li++)
                {


                    float newCost = costSoFar[current] + Pathfinder.costs[neighbours[li]];
                    Point next = current + Pathfinder.DIRS[neighbours[li]];



                    // The start cell is matched only if it comes up again as a neighbour of
                    // another cell.
                    if (targets != null && targets.Contains(next))
                    {
                        result = next;
                        frontier.Clear();
                        return;
                    }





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




            // Indices 0 to 3 must be visited before the diagonals, because the diagonal checks
            // read the walls marks set earlier in this loop.
            for (int n = 0; n < Pathfinder.DIRS.Length; n++)
            {

                Point p = ofPoint + Pathfinder.DIRS[n];

                if (UnitManager.instance.CanMoveOver(movementType, p))
                {

                    bool add = true;



                    Building b = BuildingManager.instance.GetBuilding(p);



                    if (b != null)
                    {



                        // Barbed wire and walls with no health left do not count, and the wall
                        // cell itself is still added as a neighbour.
                        if (n < 4 && b.GetBlueprint().functionWall && b.type != Building.Type.barbedWire && b.Health() > 0f)
                        {
                            wall = true;
                            walls[n] = true;
                        }

                        if (b.GetBlueprint().functionBridge && b.status == Building.Status.closed)
                        {
                            add = false;
                        }
                    }



                    // Example: index 0 holds a live wall and index 1 is impassable terrain, so
                    // walls[0], walls[1] and wall are all set and index 4 is dropped. With two
                    // impassable cells and no wall building, wall stays false and the diagonal is
                    // kept.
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



    }
}
