/*
 * Finds a coarse route between two points by running A* over areas instead of tiles, for ground or
 * water movement. The constructor rejects untraversable endpoints and then calls Long. Long walks
 * each area's eight meeting-point links and, once the goal area is dequeued, fills longPath by
 * following areaCameFrom back from the goal. Passage uses this coarse search first and falls back
 * to a tile-level Pathfinder only when longPath comes back empty. The heuristic wraps along x, so
 * routes may cross the world's east-west edge.
 */
using Priority_Queue;
using System;
using System.Collections.Generic;

namespace Brinetor {
	public class LongPathfinder {
		//simple helpers
		public static float upperQuarter = AreaPoint.areasInRow * 0.75f;
		public static float lowerQuarter = AreaPoint.areasInRow * 0.25f;
		public static float wholeWorld = AreaPoint.areasInRow;
		
		/// <summary>
		/// Octile distance between area coordinates, with x measured the short way around the
		/// wrapped row. If the row were 100 areas, node.x 90 and goal.x 5 give xDist 100 - 90 + 5 =
		/// 15 rather than 85. With xDist 3 and yDist 1, it returns 3 + 1 + (1.414 - 2) * 1 ≈ 3.41,
		/// which is two straight steps plus one diagonal.
		/// </summary>
		public static float Heuristic(AreaPoint node, AreaPoint goal)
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
			
			return xDist + yDist + (Pathfinder.diagonalLength - 2f) * Math.Min(xDist, yDist);;
		}

		//main
		public Dictionary<Area, Area> areaCameFrom = new Dictionary<Area, Area>();
		public Dictionary<Area, float> areaCostSoFar = new Dictionary<Area, float>();
		//ordered list of meeting points set only when goal is reached
		public List<Point> longPath = new List<Point>();
		/// <summary>
		/// Reused by AreaNeighbours on every call; callers get a ToArray copy.
		/// </summary>
		private List<int> neighbourList = new List<int>();

		public LongPathfinder(Point start, Point goal, UnitBlueprint.MovementType movementType, int maxSpread = 1024) {
			// An untraversable start or goal returns early and leaves longPath empty.
			if (!UnitManager.instance.CanMoveOver(movementType, start)) {return;}
			if (!UnitManager.instance.CanMoveOver(movementType, goal)) {return;}
			Long(start, goal, movementType, maxSpread);
		}

		public void Long(Point start, Point goal, UnitBlueprint.MovementType movementType, int maxSpread = 1024) {
			//priority queue
			SimplePriorityQueue<Area> frontier = new SimplePriorityQueue<Area>();
			Area startArea = SimManager.instance.sim.areas.NearestMeetingPoint(start, movementType);
			if (startArea == null) {return;}
			Area goalArea = SimManager.instance.sim.areas.NearestMeetingPoint(goal, movementType);
			if (goalArea == null) {return;}
			frontier.Enqueue(startArea, 0);

			// The start area maps to itself, so it has a cost of 0 and a cameFrom entry before the
			// first expansion.
			areaCameFrom[startArea] = startArea;
			areaCostSoFar[startArea] = 0;

			while (frontier.Count > 0) {
				Area current = frontier.Dequeue();

				if (current.areaPoint.Equals(goalArea.areaPoint)) { //if at goal then colculate path
					Area area = goalArea;
					// Collects meeting points from the goal side backwards and skips both the
					// goal's and the start's own points. A goal in the start area or in an
					// adjacent area therefore leaves longPath empty.
					while (area.areaPoint != startArea.areaPoint) {
						if (area.areaPoint != goalArea.areaPoint) {
							if (movementType == UnitBlueprint.MovementType.ground) {
								longPath.Add(area.groundMeeting);
							}
							else if (movementType == UnitBlueprint.MovementType.water) {
								longPath.Add(area.waterMeeting);
							}
						}
						// TryGetValue overwrites area with its predecessor; a missing entry ends
						// the walk.
						if (!areaCameFrom.TryGetValue(area, out area)) {
							break;
						}
					}
					break;
				}
				Point[] links = null;
				float[] linkCosts = null;
				switch (movementType) {
					case UnitBlueprint.MovementType.ground:
						links = current.groundLinks;
						linkCosts = current.groundLinkCosts;
						break;
					case UnitBlueprint.MovementType.water:
						links = current.waterLinks;
						linkCosts = current.waterLinkCosts;
						break;
				}
				// Each area has eight link slots, and a null slot means there is no link in that
				// direction.
				for (int i = 0; i < 8; i++) {
					if (links[i] != null) {
						float newCost = areaCostSoFar[current] + linkCosts[i];
						Area next = SimManager.instance.sim.areas.GetAreaFromWorldPoint(links[i]);
						if (!areaCostSoFar.ContainsKey(next) || newCost < areaCostSoFar[next]) {
							areaCostSoFar[next] = newCost;
							float priority = newCost + Heuristic(next.areaPoint, goalArea.areaPoint);
							frontier.Enqueue(next, priority);
							areaCameFrom[next] = current;
						}
					}
				}
				// Once more than maxSpread areas have been reached, the search stops without
				// setting longPath.
				if (areaCameFrom.Count > maxSpread) { //big map failsafe
					break;
				}
			}
		}

		/// <summary>
		/// Returns the direction indices from 0 to 7 whose link for the given movement type is not
		/// null.
		/// </summary>
		public int[] AreaNeighbours(Area ofArea, UnitBlueprint.MovementType movementType) {
			neighbourList.Clear();
			switch (movementType) {
				case UnitBlueprint.MovementType.ground:
					for (int i = 0; i < 8; i++) {
						if (ofArea.groundLinks[i] != null) {
							neighbourList.Add(i);
						}
					}
					break;
				case UnitBlueprint.MovementType.water:
					for (int i = 0; i < 8; i++) {
						if (ofArea.waterLinks[i] != null) {
							neighbourList.Add(i);
						}
					}
					break;
			}
			return neighbourList.ToArray();
		}

		/// <summary>
		/// Air units always pass. An empty coarse route, which also happens for nearby goals,
		/// triggers a tile search capped at 2048 points before the method returns false.
		/// </summary>
		public static bool Passage(Point start, Point goal, UnitBlueprint.MovementType movementType) {
			if (movementType == UnitBlueprint.MovementType.air) {
				return true;
			}
			LongPathfinder longPathfinder = new LongPathfinder(start, goal, movementType, 1024);
			if (longPathfinder.longPath == null || longPathfinder.longPath.Count == 0) {
				Pathfinder pathfinder = new Pathfinder(start, goal, movementType, 2048);
				if (pathfinder.path == null || pathfinder.path.Count == 0) {
					return false;
				}
			}
			return true;
		}
	}
}
