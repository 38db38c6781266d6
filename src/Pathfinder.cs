using Priority_Queue;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor {
	public class Pathfinder {

		//simple helpers
		public static float diagonalLength = (float)Math.Sqrt(2);
		public static float upperQuarter = Grid.mapWidth * 0.75f;
		public static float lowerQuarter = Grid.mapWidth * 0.25f;
		public static float wholeWorld = Grid.mapWidth;
		
		/// <summary>
		/// Same wrap-aware octile estimate as the area version, but measured in tiles across the
		/// full map width.
		/// </summary>
		public static float Heuristic(Point node, Point goal)
		{
			float xDist = 0f;
			
			if (node.x > upperQuarter && goal.x < lowerQuarter) { //across boundry
				xDist = wholeWorld - node.x + goal.x;
			}
			else if (goal.x > upperQuarter && node.x < lowerQuarter) {//across boundry the other way
				xDist = wholeWorld - goal.x + node.x;
			}
			else {
				xDist = Math.Abs(node.x - goal.x);
			}
			float yDist = Math.Abs(node.y - goal.y);
			
			return xDist + yDist + (diagonalLength - 2f) * Math.Min(xDist, yDist);
        }
		
		//main
		public float totalCosts = 0f;
		public Dictionary<Point, Point> cameFrom = new Dictionary<Point, Point>();
		public Dictionary<Point, float> costSoFar = new Dictionary<Point, float>();
		public Dictionary<Point, float> stepCosts = new Dictionary<Point, float>();
		//ordered list of points set only when goal is reached
		public List<Point> path = new List<Point>();
		public List<bool> pathDiagonals = new List<bool>();
		public Point start;
		public Point goal;

		/// <summary>
		/// Costs are indexed like DIRS: the first four are straight, the last four diagonal.
		/// </summary>
		public readonly static float[] costs = { //1 straight 2 diagonal
			1f,
			1f, 
			1f,
			1f,
			1.414213f,
			1.414213f, 
			1.414213f,
			1.414213f,
		};

		public readonly static Point[] DIRS = {
			new Point(1, 0),  //east
			new Point(0, 1),  //north
			new Point(-1, 0), //west
			new Point(0, -1), //south
			new Point(1, 1),
			new Point(-1, 1),
			new Point(-1, -1),
			new Point(1, -1),
		};
		private float[] tileCosts = new float[8];
		//compute list of nearby unoccupied tiles
		private List<int> neighbourList = new List<int>(); //return the integer ect neighbour[0] is a direction number check STATIC DIR
		private bool[] walls = new bool[4];
		
		/// <summary>
		/// With an unreachable start or goal, path stays empty and start and goal stay unset.
		/// </summary>
		public Pathfinder(Point start, Point goal, UnitBlueprint.MovementType movementType, int maxSpread = 2048) {
			if (!UnitManager.instance.CanMoveOver(movementType, start)) {return;}
			if (!UnitManager.instance.CanMoveOver(movementType, goal)) {return;}
			this.start = start;
			this.goal = goal;

			if (movementType == UnitBlueprint.MovementType.air) {
				AirWay(start, goal);
			}
			else {
				Short(start, goal, movementType, maxSpread);
			}
		}

		/// <summary>
		/// A* over tiles. A step costs its base direction cost times the target tile's cost.
		/// </summary>
		public void Short(Point start, Point goal, UnitBlueprint.MovementType movementType, int maxSpread) {
			//priority queue
			SimplePriorityQueue<Point> frontier = new SimplePriorityQueue<Point>();
			frontier.Enqueue(start, 0);

			cameFrom[start] = start;
			costSoFar[start] = 0;

			while (frontier.Count > 0) {
				Point current = frontier.Dequeue();

				// path is built from the goal back to the start, with start added last. Each flag
				// is true when the step into that point did not cost exactly 1, so costly straight
				// steps are flagged as well as diagonals.
				if (current.Equals(goal)) { //if at goal then colculate path
					Point point = new Point(goal.x, goal.y);
					float cost = 0f;
					stepCosts.TryGetValue(goal, out cost);
					totalCosts = 0f;
					while (point != start) {
						path.Add(point);
						pathDiagonals.Add(cost != 1);
						totalCosts += cost;
						if (!cameFrom.TryGetValue(point, out point)) {
							break;
						}
						stepCosts.TryGetValue(point, out cost);
					}
					path.Add(start);
					pathDiagonals.Add(false);
					break;
				}
				int[] neighbours = Neighbours(current, movementType);
				for (int i = 0; i < neighbours.Length; i++) {
					//set up cost variables
					float newStepCost = costs[neighbours[i]] * tileCosts[neighbours[i]]; //tile move multiplyer
					float newCost = costSoFar[current] + newStepCost;
					Point next = current + DIRS[neighbours[i]];
					
					//skip if blured
					if (!costSoFar.ContainsKey(next) || newCost < costSoFar[next]) {
						// Steps totalling a million or more are dropped, so tiles that cost that
						// much are never entered.
						if (newCost < 1000000) { //skip if too expensive
							costSoFar[next] = newCost;
							stepCosts[next] = newStepCost;
							// The extra tileCost*10 in the priority pushes expensive tiles later
							// in the queue than their real cost would.
							float priority = newCost + Heuristic(next, goal) + tileCosts[neighbours[i]] * 10;
							frontier.Enqueue(next, priority);
							cameFrom[next] = current;
						}
					}
				}
				if (cameFrom.Count > maxSpread) { //big map failsafe
					break;
				}
			}
		}

		/// <summary>
		/// Returns the direction indices to usable neighbours and fills tileCosts for them. The
		/// straight directions come first so that walls found there can block diagonals afterwards.
		/// </summary>
		public int[] Neighbours(Point ofPoint, UnitBlueprint.MovementType movementType) {
			//set up
			neighbourList.Clear();
			for (int i = 0; i < 4; i++) {
				walls[i] = false;
			}
			bool wallBehind = false;
			
			for (int i = 0; i < DIRS.Length; i++) {
				//position
				Point newPoint = ofPoint + DIRS[i];
				//if position is free
				if (UnitManager.instance.CanMoveOver(movementType, newPoint)) {
					//setup and check cost
					bool addThis = true;
					Building building = BuildingManager.instance.GetBuilding(newPoint, false);
					if (building == null) {
						Biome biome = Grid.instance.GetBiome(newPoint);
						tileCosts[i] = biome.moveCost;
					}
					else {
						// A building on the goal tile always costs 1, so it can still be reached.
						if (goal == newPoint) { //so we can finish in extra expensive tile
							tileCosts[i] = 1f;
							neighbourList.Add(i);
							continue;
						}
						tileCosts[i] = building.MoveHendicap();
						// Only straight directions register a wall; barbed wire and destroyed
						// walls do not count.
						if (i < 4 && building.GetBlueprint().functionWall && building.type != Building.Type.barbedWire && building.Health() > 0) { //priorities vertical movement
							wallBehind = true;
							walls[i] = true;
						}
					}
					//no diagonal leakage
					if (i == 4) { // north east
						if (wallBehind) {
							if (walls[0] && walls[1]) { //if wall east and north
								addThis = false;
							}
						}
					}
					else if (i == 5) { // north west
						if (wallBehind) {
							if (walls[2] && walls[1]) { //if wall west and north
								addThis = false;
							}
						}
					}
					else if (i == 6) { // south west
						if (wallBehind) {
							if (walls[2] && walls[3]) { //if wall west and south
								addThis = false;
							}
						}
					}
					else if (i == 7) { // south east
						if (wallBehind) {
							if (walls[0] && walls[3]) { //if wall east and south
								addThis = false;
							}
						}
					}
					//add
					if (addThis) {
						neighbourList.Add(i);
					}
				}
				else if (i < 4) { //check for walls to prioritize vertical movement
					walls[i] = true;
				}
			}
			return neighbourList.ToArray();
		}

		/// <summary>
		/// Draws a straight line. When the ends lie in opposite halves more than half the map
		/// apart, one end is moved past the right edge so the line crosses the wrap.
		/// </summary>
		private void AirWay(Point start, Point goal) {//air movement in a straight line
			//copy
			Point middleStart = new Point(start.x, start.y);
			Point middleGoal = new Point(goal.x, goal.y);
			bool iE = false;
			//check for the side teleportation
			if (Mathf.Abs(start.x - goal.x) > Grid.mapWidth / 2) {
				if (start.x > Grid.mapWidth / 2 && goal.x < Grid.mapWidth / 2) { //across boundry
					iE = true;
					middleGoal.x += Grid.mapWidth;
				}
				if (goal.x > Grid.mapWidth / 2 && start.x < Grid.mapWidth / 2) {//across boundry the other way
					iE = true;
					middleStart.x += Grid.mapWidth;
				}
			}
			//conect into path
			path = new List<Point>(Utils.GetStraightLine(middleGoal, middleStart));
			pathDiagonals = new List<bool>();
			for (int i = 0; i < path.Count; i++) { //diagonals extra false array for now
				pathDiagonals.Add(false);
			}
			if (iE) { //fix x cordinates if outside boundry
				for (int i = 0; i < path.Count; i++) {
					// Coordinates beyond the map width are wrapped back into range.
					if (path[i].x >= Grid.mapWidth) {
						path[i].x -= Grid.mapWidth;
					}
				}
			}
		}

	}
}
