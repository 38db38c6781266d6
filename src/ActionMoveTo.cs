/*
 * Moves a unit cell by cell toward a destination, finding routes on demand while sharing a
 * per-frame time budget with other units. When the goal is near, Advance builds a short path with
 * Pathfinder. When it is far, Advance builds a chain of waypoints with LongPathfinder. The unit
 * walks a path from its last index down to index 0 and enters one cell each time accumulated
 * progress exceeds the step cost. Whenever a path is dropped (the unit drifted off it, a waypoint
 * is nearly reached, or the index is out of range), the next Advance plans again. Complete also
 * handles rockets and space shuttles that arrive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor
{
	[Serializable]
	public class ActionMoveTo : Action
	{
		/// <summary>
		/// Multiplier on Area.areaSize: goals closer than areaSize times this use the short
		/// Pathfinder, and farther ones use the LongPathfinder.
		/// </summary>
		[NonSerialized]
		public static float switchToLongPathfinder = 4f;
		
		public enum MovePriority
		{
			high,
			low
		}
		/// <summary>
		/// Goal cell used for pathfinding; destinationX/destinationZ are the exact world
		/// coordinates the unit is snapped to on arrival.
		/// </summary>
		public Point destination;
		public float progress;
		public int pathIndex;
		public float destinationX;
		public float destinationZ;
		/// <summary>
		/// Cells run from the goal at index 0 to the start at the end, and pathIndex counts down
		/// while walking; pathDiagonals tells for each index whether its step costs
		/// Pathfinder.diagonalLength instead of 1.
		/// </summary>
		public List<Point> path;
		/// <summary>
		/// Waypoints for long trips: the last element is the next one to reach with a short path,
		/// and index 0 ends up as the final destination.
		/// </summary>
		public List<Point> longPath;
		public List<bool> pathDiagonals;
		public MovePriority priority;
		public bool attackMove;
		/// <summary>
		/// Shared by every move: holds the ID of the first unit that skipped pathfinding because
		/// the frame budget was used up; skippedPF_IDcatchUp makes low-priority units with lower
		/// IDs wait.
		/// </summary>
		[NonSerialized]
		public static int firstSkippedPF_ID = -1;
		[NonSerialized]
		public static int skippedPF_IDcatchUp = -1;
		/// <summary>
		/// Completed together with this move when no route can be found.
		/// </summary>
		[NonSerialized]
		public Action dependsOnIt;
		
		/// <summary>
		/// Air units get a threshold so large that their goals are effectively always "near", so
		/// they use the short Pathfinder.
		/// </summary>
		public static float SwitchToLongPathfinderThreshhold (UnitBlueprint.MovementType movementType)
		{
			if (movementType == UnitBlueprint.MovementType.air) {
				return 100000f;
			}
			return switchToLongPathfinder;
		}

		/// <summary>
		/// A high-priority move plans its path right away if less than 95% of the frame's sim time
		/// is used and the goal is near; otherwise path stays null and Advance plans it later. If
		/// no path is found, the dependent action is completed and construction stops early. The
		/// coordinates are kept exactly as given.
		/// </summary>
		public ActionMoveTo(Unit unit, float destinationX, float destinationZ, MovePriority priority, 
			Action dependsOnIt)
		{
			type = Action.Type.moveTo;
			this.unit = unit;
			destination = new Point (Mathf.FloorToInt (destinationX), Mathf.FloorToInt (destinationZ));
			moveCost = 1f;
			this.destinationX = destinationX;
			this.destinationZ = destinationZ;
			this.priority = priority;
			this.dependsOnIt = dependsOnIt;
			if ( priority == MovePriority.high) {
				if (SimManager.instance.sim.stopwatch.ElapsedMilliseconds < Sim.maxSimTimeMiliSec * 0.95f)
				{
					Pathfinder pathfinder = null;
					if (Point.Distance (unit.point, destination) < Area.areaSize * SwitchToLongPathfinderThreshhold( UnitManager.instance.blueprints[(int)unit.type].movementType)) {
						pathfinder = new Pathfinder (unit.point, destination, UnitManager.instance.blueprints[(int)unit.type].movementType, 2048);
						if (pathfinder == null || pathfinder.path.Count == 0) {
							pathfinder = null;
							if (dependsOnIt != null) {
								dependsOnIt.Complete ();
							}
							return;
						}
						path = new List<Point> (pathfinder.path);
						pathDiagonals = new List<bool> (pathfinder.pathDiagonals);
						pathfinder = null;
						priority = MovePriority.low;
						TrimPathIndex ();
					}
				}
			}
			progress = 0f;
		}

		/// <summary>
		/// Same as the float constructor, but aims at a cell and picks a landing spot inside it
		/// with a SimRandom.Value01 offset on each axis.
		/// </summary>
		public ActionMoveTo(Unit unit, Point goal, MovePriority priority, 
			Action dependsOnIt = null)
		{
			type = Action.Type.moveTo;
			this.unit = unit;
			destination = new Point(goal.x, goal.y);
			moveCost = 1f;
			destinationX = destination.x + SimRandom.Value01 ();
			destinationZ = destination.y + SimRandom.Value01 ();
			this.priority = priority;
			this.dependsOnIt = dependsOnIt;
			if ( priority == MovePriority.high) {
				if (SimManager.instance.sim.stopwatch.ElapsedMilliseconds < Sim.maxSimTimeMiliSec * 0.95f)
				{
					Pathfinder pathfinder = null;
					if (Point.Distance (unit.point, destination) < Area.areaSize * SwitchToLongPathfinderThreshhold( UnitManager.instance.blueprints[(int)unit.type].movementType)) {
						pathfinder = new Pathfinder (unit.point, destination, UnitManager.instance.blueprints[(int)unit.type].movementType, 2048);
						if (pathfinder == null || pathfinder.path.Count == 0) {
							pathfinder = null;
							if (dependsOnIt != null) {
								dependsOnIt.Complete ();
							}
							return;
						}
						path = new List<Point> (pathfinder.path);
						pathDiagonals = new List<bool> (pathfinder.pathDiagonals);
						pathfinder = null;
						priority = MovePriority.low;
						TrimPathIndex ();
					}
				}
			}
			progress = 0f;
		}
		
		/// <summary>
		/// Starts from precomputed waypoints; path is null, so the first Advance builds a short
		/// path to the last waypoint.
		/// </summary>
		public ActionMoveTo(Unit unit, List<Point> injectedPathLong, Point start, Point goal)
		{
			type = Action.Type.moveTo;
			this.unit = unit;
			moveCost = 1f;
			destination = goal;
			destinationX = destination.x + SimRandom.Value01 ();
			destinationZ = destination.y + SimRandom.Value01 ();
			priority = MovePriority.low;
			progress = 0f;
			path = null;
			pathDiagonals = null;
			longPath = new List<Point> (injectedPathLong); 
		}
		
		/// <summary>
		/// Scales how fast progress grows; it is set from Grid.MoveCost of each entered cell and
		/// reset to 1 after load because it is not serialized.
		/// </summary>
		[NonSerialized]
		private float moveCost = 1f;

		public ActionMoveTo(Unit unit, int index)
		{
			moveCost = 1f;
		}

		public override void Advance(float stepTime)
		{
			// A vehicle without a driver ends the move at once; rockets, shuttles and people move
			// by themselves.
			if (unit.type != Unit.Type.rocket && unit.type != Unit.Type.spaceShuttle && !unit.GetBlueprint ().isPerson &&
				!unit.HasDriver()) {
				Complete ();
				return;
			}
			// Following waypoints: plan a short path to the last entry of longPath, and remove
			// that entry once a path is found.
			if (path == null && longPath != null && longPath.Count > 0) {
				if (priority == MovePriority.low) {
					// Low-priority planning yields: units below the catch-up ID wait, and once 80%
					// of the frame budget is spent the unit skips this frame, recording the first
					// unit that skipped.
					if (skippedPF_IDcatchUp > -1 && unit.ID < skippedPF_IDcatchUp) {
						return;
					}
					if (SimManager.instance.sim.stopwatch.ElapsedMilliseconds > Sim.maxSimTimeMiliSec * 0.8f) {
						if (firstSkippedPF_ID == -1) {
							firstSkippedPF_ID = unit.ID;
						}
						return;
					}
				}
				Pathfinder pathfinder = new Pathfinder (unit.point, longPath [longPath.Count - 1], UnitManager.instance.blueprints[(int)unit.type].movementType, 2048);
				if (pathfinder.path.Count == 0) {
					pathfinder = null;
					if (dependsOnIt != null) {
						dependsOnIt.Complete ();
					}
					Complete ();
					return;
				}
				longPath.RemoveAt (longPath.Count - 1);
				path = new List<Point> (pathfinder.path);
				pathDiagonals = new List<bool> (pathfinder.pathDiagonals);
				pathfinder = null;
				priority = MovePriority.low;
				TrimPathIndex ();
			}
			// No path yet: near goals try the short Pathfinder first, and far goals or failed
			// short searches fall back to the long one.
			if (path == null) {
				if (priority == MovePriority.low) {
					if (skippedPF_IDcatchUp > -1 && unit.ID < skippedPF_IDcatchUp) {
						return;
					}
					if (SimManager.instance.sim.stopwatch.ElapsedMilliseconds > Sim.maxSimTimeMiliSec * 0.8f) {
						if (firstSkippedPF_ID == -1) {
							firstSkippedPF_ID = unit.ID;
						}
						return;
					}
				}
                Pathfinder pathfinder = null;
				if (Point.Distance (unit.point, destination) < Area.areaSize * SwitchToLongPathfinderThreshhold( UnitManager.instance.blueprints[(int)unit.type].movementType)) {
					pathfinder = new Pathfinder (unit.point, destination, UnitManager.instance.blueprints[(int)unit.type].movementType, 2048);
				}
				if (pathfinder == null || pathfinder.path.Count == 0) {
					// we check if all areas are linked to save on running pathFinders and looped pathfinding
					if (SimManager.instance.sim.areas.AllAreasRelinked()){
						// The long search only runs once every area link is rebuilt; until then
						// the unit simply retries on the next Advance. Water units get a larger
						// search limit.
						int maxLongPath = 8000;
						if(UnitManager.instance.blueprints[(int)unit.type].movementType == UnitBlueprint.MovementType.water) {
							maxLongPath = 20000;
						}
						LongPathfinder longPathFinder = new LongPathfinder(unit.point, destination, UnitManager.instance.blueprints[(int)unit.type].movementType, 
							maxLongPath);
						if (longPathFinder.longPath.Count == 0){
							longPathFinder = null;
							pathfinder = null;
							if (dependsOnIt != null) {
								dependsOnIt.Complete();
							}
							Complete();
							return;
						}
						// The destination is inserted at index 0 so it is reached last, after all
						// found waypoints are used; the first short path is planned on the next
						// Advance.
						longPath = new List<Point>(longPathFinder.longPath);
						longPath.Insert (0, destination);
						path = null;
						priority = MovePriority.low;
						return;
					}
					else {
						return;
					}
				}
				path = new List<Point> (pathfinder.path);
				pathDiagonals = new List<bool> (pathfinder.pathDiagonals);
				pathfinder = null;
				TrimPathIndex ();
			}
			// Example: stepTime 0.1, speed 5 and moveCost 1 add 0.5 per call, so after three calls
			// progress is 1.5 and one straight step is taken, leaving 0.5.
			progress += stepTime * unit.Speed() * moveCost;
			if (pathIndex < 0) {
				path.Clear ();
				path = null;
				return;
			}
			if (pathIndex >= path.Count) {
				path.Clear ();
				path = null;
				return;
			}
			// A unit no longer next to its current path cell (square distance over 2) drops the
			// path and plans again from where it stands.
			if (Point.SquareDist (unit.point, path [pathIndex]) > 2) {
				path.Clear ();
				path = null;
				return;
			}
			float _cost = 1f;
			if (pathDiagonals [pathIndex]) {
				_cost = Pathfinder.diagonalLength;
			}
			// Each loop enters one cell toward index 0, and leftover progress carries over; for
			// example, progress 2.3 on straight steps moves two cells and keeps 0.3.
			while (progress > _cost)
			{
				progress -= _cost;
				pathIndex--;
				// While waypoints remain, the path is dropped 10 cells before its end, so the next
				// leg is planned from here.
				if (longPath != null && longPath.Count > 0 && pathIndex < 10) {
					path.Clear ();
					path = null;
					pathIndex = 0;
					return;
				}
				// Past the last cell: arrive if no waypoints remain, otherwise drop the path to
				// plan toward the next waypoint.
				if (pathIndex < 0) {
					if (longPath != null) {
						if (longPath.Count == 0) {
							longPath = null;
							path = null;
							pathIndex = 0;
							unit.worldX = destinationX;
							unit.worldZ = destinationZ;
							unit.point = new Point (Mathf.FloorToInt (destinationX), Mathf.FloorToInt (destinationZ));
							StickCrew ();
							Complete ();
							return;
						} else {
							path.Clear ();
							path = null;
							pathIndex = 0;
							return;
						}
					} else {
						unit.worldX = destinationX;
						unit.worldZ = destinationZ;
						unit.point = new Point (Mathf.FloorToInt (destinationX), Mathf.FloorToInt (destinationZ));
						StickCrew ();
						Complete ();
						return;
					}
				}
				// Entering a cell places the unit at its centre, takes the cell's move cost for
				// later progress, carries seated crew along and, in offensive stance, looks for a
				// fight.
				unit.point = path [pathIndex];
				unit.worldX = path [pathIndex].x + 0.5f;
				unit.worldZ = path [pathIndex].y + 0.5f;
				moveCost = Grid.MoveCost (path [pathIndex]);
				StickCrew ();
				if (unit.stance == Unit.Stance.offensive) {
					AttackMove ();
				}
				_cost = 1f;
				if (pathDiagonals [pathIndex]) {
					_cost = Pathfinder.diagonalLength;
				}
			}
		}

		/// <summary>
		/// Copies the vehicle's cell and world position onto each seated crew member so they travel
		/// with it.
		/// </summary>
		private void StickCrew()
		{
			if (unit.crew != null) {
				foreach (Unit crewMan in unit.crew) {
					if (crewMan.IsSeatedCrew ()) {
						crewMan.point = unit.point;
						crewMan.worldX = unit.worldX;
						crewMan.worldZ = unit.worldZ;
					}
				}
			}
		}
		
		/// <summary>
		/// A melee unit standing on an enemy's cell starts a melee fight ahead of the move, at a
		/// random spot within the cell.
		/// </summary>
		private void AttackMove()
		{
			if (unit.MeleeDamage() > 0f && SimManager.instance.sim.horde.EnemyPresent (unit.point)) {
				unit.worldX = unit.point.x + SimRandom.Value01();
				unit.worldZ = unit.point.y + SimRandom.Value01();
				unit.actions.Insert (0, new ActionFightMelee (unit));
				return;
			}
			if (unit.RangedDamage (true) > 0f) {
				if (path == null || path.Count == 0) {
					return;
				}
				// Scans path cells 4 to RangedRange()-1 steps ahead (lower indexes) and attacks
				// the first enemy or giant found within half the range of such a cell.
				for (int i = 4; i < unit.RangedRange (); i++) {
					int _index = pathIndex - i;
					if (_index < 0) {
						return;
					}
					if (_index < path.Count) {
						Point _enemyPoint;
						Giant _giant;
						if (EnemyManager.instance.NearestEnemy (path [pathIndex - i], unit.RangedRange () / 2, out _enemyPoint, out _giant)) {
							if (_giant == null) {
								unit.actions.Insert (0, new ActionFightRanged (unit, _enemyPoint));
							}
							else {
								unit.actions.Insert (0, new ActionFightGiant (unit, _giant.ID));
							}
							return;
						}
					}
				}
			}
		}
		public override string InfoText()
		{
			return Localize.Translate ("move");
		}

		/// <summary>
		/// Walking starts at the path's start cell, which is the last element, and the unit is
		/// snapped to its centre.
		/// </summary>
		private void TrimPathIndex()
		{
			pathIndex = path.Count - 1;
			unit.point = path [pathIndex];
			unit.worldX = path [pathIndex].x + 0.5f;
			unit.worldZ = path [pathIndex].y + 0.5f;
		}
		
		#region Save & Load
		public override void AfterLoad() 
		{
			moveCost = 1f;
			base.AfterLoad ();
		}
		#endregion

		/// <summary>
		/// A rocket that arrives detonates a nuke at its cell and is destroyed. A shuttle that
		/// arrives unloads all its crew onto its cell before it is destroyed.
		/// </summary>
		public override void Complete()
		{
			if (unit.type == Unit.Type.rocket) {
				SimManager.instance.sim.DetonateNuke (unit.point);
				unit.Hurt (100000f);
				SimManager.instance.sim.unitsToKill.Add (unit);
			}
			if (unit.type == Unit.Type.spaceShuttle) {
				for (int i = unit.crew.Count - 1; i >= 0; i--) {
					unit.crew[i].point = unit.point;
					unit.crew[i].StepOut(true);
				}
				unit.Hurt (100000f);
				SimManager.instance.sim.unitsToKill.Add (unit);
			}
			base.Complete ();
		}
	}
}
