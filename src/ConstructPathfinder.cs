/*
 * A* search like the bug attack search, except that cells in the city biome are never entered and
 * the found path comes with a parallel list of diagonal flags and a summed step cost. Short
 * expands cells in order of cost so far plus the diagonal-shortcut Heuristic, remembering each
 * cell's predecessor and the cost of the step into it. Once the goal is dequeued it walks back
 * from it to fill path, pathDiagonals and totalCosts. The path is ordered goal first and start
 * last. If the goal is not reached before the queue empties or more than maxSpread cells are
 * known, all three stay empty or zero.
 */
using System.Collections.Generic;
using UnityEngine;
using Priority_Queue;



namespace Brinetor
{
    public class ConstructPathfinder
    {

        /// <summary>
        /// Sum of the step costs along path; start adds no cost of its own.
        /// </summary>
        public float totalCosts;




        public static float diagonalLength = 1.4142135f;

        public Point start;
        public Point goal;


        public static float Heuristic(Point node, Point goal)
        {
            // A* from https://www.redblobgames.com/pathfinding/a-star/introduction.html (Diagonal Shortcut, used because it's faster and behaves better)
            var dx = System.Math.Abs(node.x - goal.x);
            var dy = System.Math.Abs(node.y - goal.y);
            return dx + dy + (diagonalLength - 2f) * System.Math.Min(dx, dy);

        }


        public Dictionary<Point, Point> cameFrom = new Dictionary<Point, Point>();
        public Dictionary<Point, float> costSoFar = new Dictionary<Point, float>();

        public Dictionary<Point, float> stepCosts = new Dictionary<Point, float>();


        public List<Point> path = new List<Point>();
        /// <summary>
        /// Same length and order as path. Each entry says whether the step into that cell cost
        /// something other than 1; start gets false.
        /// </summary>
        public List<bool> pathDiagonals = new List<bool>();



        private List<int> neighbourList = new List<int>();


        public ConstructPathfinder(Point start, Point goal, UnitBlueprint.MovementType movementType, int maxSpread = 2048)
        {
            if (!UnitManager.instance.CanMoveOver(movementType, start))
                return;

            if (!UnitManager.instance.CanMoveOver(movementType, goal))
                return;


            this.start = start;
            this.goal = goal;


            Short(start, goal, movementType, maxSpread);

        }


        public void Short(Point start, Point goal, UnitBlueprint.MovementType movementType, int maxSpread)
        {

            SimplePriorityQueue<Point> frontier = new SimplePriorityQueue<Point>();
            frontier.Enqueue(start, 0f);
            cameFrom[start] = start;
            costSoFar[start] = 0f;



            while (frontier.Count > 0)
            {
                Point current = frontier.Dequeue();


                if (current.Equals(goal))
                {
                    Point backSearch = new Point(goal.x, goal.y);

                    float stepCost = 0f;
                    // stepCost holds the cost of the step into backSearch: it is loaded for the
                    // goal here and for each predecessor at the end of the loop. Example: for
                    // start, a, goal, where entering a cost 1 and entering goal cost c, the loop
                    // adds goal with flag c != 1 and total c. It then adds a with flag false and
                    // total c + 1.
                    stepCosts.TryGetValue(goal, out stepCost);

                    totalCosts = 0f;

                    while (backSearch != start)
                    {

                        path.Add(backSearch);

                        pathDiagonals.Add(stepCost != 1f);

                        totalCosts += stepCost;


                        if (!cameFrom.TryGetValue(backSearch, out backSearch))
                            break;



                        stepCosts.TryGetValue(backSearch, out stepCost);


                    }

                    path.Add(start);
                    pathDiagonals.Add(false);

                    return;
                }

                int[] neighbours = Neighbours(current, movementType);


                for (int li = 0; li < neighbours.Length; li++)
                {


                    float stepCost = Pathfinder.costs[neighbours[li]];
                    float newCost = costSoFar[current] + stepCost;
                    Point next = current + Pathfinder.DIRS[neighbours[li]];



                    if (!costSoFar.ContainsKey(next) || newCost < costSoFar[next])
                    {
                        costSoFar[next] = newCost;
                        stepCosts[next] = stepCost;
                        float priority = newCost + Heuristic(next, goal);
                        frontier.Enqueue(next, priority);

                        cameFrom[next] = current;


                    }
                }


                if (cameFrom.Count > maxSpread)
                    return;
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

                    Biome b = Grid.instance.GetBiome(p);

                    // Passable cells with no biome are accepted; only a non-null city biome is
                    // excluded.
                    if (b != null && b.type == Biome.BiomeType.city)
                    {

                    }
                    else
                        neighbourList.Add(n);
                }
            }

            return neighbourList.ToArray();
        }
    }



}
