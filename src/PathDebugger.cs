/*
 * Draws temporary helper markers and console output each fixed step for inspecting paths, area
 * links and map data, using the mode picked in the Inspector. FixedUpdate does nothing until the
 * simulation is loaded, then dispatches on debugMode to one routine. Ground-view routines mark
 * world points directly. Orbital routines project points through the orbital camera's
 * PointToSurfaceVec and use much larger marker heights so they stay visible from orbit. Most
 * routines read the first selected unit or the point under the mouse.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Brinetor {
	public class PathDebugger : MonoBehaviour {

		public enum DebugMode { nothing, unitPath, pathFinder, unitTarget, groundLinks, bugAttacks, straightLine, tileInfo, groundMeetingPoint };
		public DebugMode debugMode;
		public Transform debugSphere;

		void Start() {
		}

		/// <summary>
		/// For unitPath and groundLinks, the current game view chooses between the ground and
		/// orbital variant; any other view draws nothing.
		/// </summary>
		void FixedUpdate() {
			if (!SimManager.instance.SimIsLoaded())
				return;
			switch (debugMode) {
				case DebugMode.nothing:
					return;
				case DebugMode.unitPath:
					if (GameManager.instance.gameView == GameManager.GameView.ground) {
						UnitPathGround();
					}
					if (GameManager.instance.gameView == GameManager.GameView.orbital) {
						UnitPathOrbital();
					}
					break;
				case DebugMode.pathFinder:
					PathFinder();
					break;
				case DebugMode.unitTarget:
					UnitTarget();
					break;
				case DebugMode.groundLinks:
					if (GameManager.instance.gameView == GameManager.GameView.ground) {
						GroundLinks();
					}
					if (GameManager.instance.gameView == GameManager.GameView.orbital) {
						OrbitLinks();
					}
					break;
				case DebugMode.bugAttacks:
					BugAttacks();
					break;
				case DebugMode.straightLine:
					StraightLine();
					break;
				case DebugMode.tileInfo:
					TileInfo();
					break;
				case DebugMode.groundMeetingPoint:
					GoundMeetingPoint();
					break;
			}
		}

		/// <summary>
		/// Areas without a ground meeting point return before anything is drawn, even if they have
		/// a water one. The four tall markers sit at the area's corners: if areaSize were 16,
		/// areaPoint (2,3) gives (32,48), (48,64), (32,64) and (48,48).
		/// </summary>
		void GoundMeetingPoint() {
			Point mousePoint = Ground.instance.groundCam.GetMousePoint();
			Area area = SimManager.instance.sim.areas.GetAreaFromWorldPoint(mousePoint);
			if (area == null) {return;}
			if (area.groundMeeting == null) {return;}
			Point waterMeetingPoint = SimManager.instance.sim.areas.FindMeetingPoint(area, UnitBlueprint.MovementType.water);
			if (waterMeetingPoint != null) {
				Helpers.AddHelper(waterMeetingPoint, 1f, 0.1f, Color.blue);
			}
			Point groundMeetingPoint = SimManager.instance.sim.areas.FindMeetingPoint(area, UnitBlueprint.MovementType.ground);
			if (groundMeetingPoint != null) {
				Helpers.AddHelper(groundMeetingPoint, 1f, 0.1f, Color.green);
			}
			Helpers.AddHelper(new Point(area.areaPoint.x * Area.areaSize, area.areaPoint.y * Area.areaSize), 2f, 0.1f);
			Helpers.AddHelper(new Point(area.areaPoint.x * Area.areaSize + Area.areaSize, area.areaPoint.y * Area.areaSize + Area.areaSize), 2f, 0.1f);
			Helpers.AddHelper(new Point(area.areaPoint.x * Area.areaSize, area.areaPoint.y * Area.areaSize + Area.areaSize), 2f, 0.1f);
			Helpers.AddHelper(new Point(area.areaPoint.x * Area.areaSize + Area.areaSize, area.areaPoint.y * Area.areaSize), 2f, 0.1f);
		}

		void StraightLine() {
			if (Select.instance.selectedUnits.Count == 0)
				return;
			// Only the first selected unit is used.
			Helpers.AddHelpers(Utils.GetStraightLine(Select.instance.selectedUnits[0].point, GameManager.instance.PointUnderMouse()), 0.5f, 0.1f, Color.white);
		}

		void UnitPathGround() {
			if (Select.instance.selectedUnits.Count > 0) {
				if (Select.instance.selectedUnits[0].CurrentAction() != null) {
					if (Select.instance.selectedUnits[0].CurrentAction().type == Action.Type.moveTo) {
						// The type check on the action guards this cast, so actionMoveTo is not
						// null here.
						ActionMoveTo actionMoveTo = Select.instance.selectedUnits[0].CurrentAction() as ActionMoveTo;
						if (actionMoveTo.path != null) {
							for (int i = 0; i < actionMoveTo.path.Count; i++) {
								// The tile the unit is currently heading for is drawn red, and the
								// rest use the default colour.
								if (i == actionMoveTo.pathIndex) {
									Helpers.AddHelper(actionMoveTo.path[i], 0.1f, 0.1f, Color.red);
								}
								else {
									Helpers.AddHelper(actionMoveTo.path[i], 0.1f, 0.1f);
								}
							}
						}
						// Long-path meeting points get taller blue markers so they stand out above
						// the tile path.
						if (actionMoveTo.longPath != null) {
							for (int i = 0; i < actionMoveTo.longPath.Count; i++) {
								Helpers.AddHelper(actionMoveTo.longPath[i], 0.8f, 0.1f, Color.blue);
							}
						}
					}
				}
			}
		}

		void UnitPathOrbital() {
			if (Select.instance.selectedUnits.Count > 0) {
				if (Select.instance.selectedUnits[0].CurrentAction() != null) {
					if (Select.instance.selectedUnits[0].CurrentAction().type == Action.Type.moveTo) {
						ActionMoveTo actionMoveTo = Select.instance.selectedUnits[0].CurrentAction() as ActionMoveTo;
						if (actionMoveTo.longPath != null) {
							for (int i = 0; i < actionMoveTo.longPath.Count; i++) {
								// Only the coarse route is shown from orbit, lifted to the surface
								// at height 0.
								Helpers.AddHelper(Orbital.instance.orbitalCamera.PointToSurfaceVec(actionMoveTo.longPath[i], 0), 50f, 0.1f, Color.cyan);
							}
						}
					}
				}
			}
		}
		
		void PathFinder() {
			// Runs only on the frame the right mouse button goes down, so each click replaces the
			// previous drawing.
			if (Input.GetMouseButtonDown(1) && Select.instance.selectedUnits.Count > 0) {
				Helpers.DeleteAllHelpers();
				Pathfinder pathfinder = new Pathfinder(Select.instance.selectedUnits[0].point, Ground.instance.groundCam.GetMousePoint(), UnitBlueprint.MovementType.ground);

				foreach (KeyValuePair<Point, float> kvp in pathfinder.costSoFar) {
					// Marker height grows with the cost reached: a cost of 40 gives 40 * 0.01 +
					// 0.1 = 0.5.
					Helpers.AddHelper(kvp.Key, kvp.Value * 0.01f + 0.1f, 10f);
				}
				for (int i = 0; i < pathfinder.path.Count; i++) {
					// Offsets by 0.5 to centre on the tile and sets y just under -0.5.
					Helpers.AddHelper(new Vector3(pathfinder.path[i].x + 0.5f, -0.499f, pathfinder.path[i].y + 0.5f), 1f, 10f, Color.red);
				}
			}
		}

		void UnitTarget() {
			if (Select.instance.selectedUnits.Count > 0) {
				UnitObject unitObject = UnitManager.instance.GetUnitObject(Select.instance.selectedUnits[0]);
				if (unitObject != null) {
					// Blue marks where the unit object is moving visually and yellow marks the
					// simulation point, so the two can be compared.
					Helpers.AddHelper(unitObject.objectActionMove.WorldPos(Vector3.zero), 0.1f, 0.1f, Color.blue);
					Helpers.AddHelper(unitObject.unit.point, 0.1f, 0.1f, Color.yellow);
				}
			}
		}

		void GroundLinks() {
			Point point = Ground.instance.groundCam.GetMousePoint();
			// Ground and water searches use separate nearest meeting areas, so each can land in a
			// different area.
			Area areaGround = SimManager.instance.sim.areas.NearestMeetingPoint(point, UnitBlueprint.MovementType.ground);
			if (areaGround != null) {
				if (areaGround.groundMeeting != null) {
					Helpers.AddHelper(areaGround.groundMeeting, 1f, 0.1f, Color.red);
				}
				if (areaGround.groundLinks != null) {
					for (int i = 0; i < 8; i++) {
						if (areaGround.groundLinks[i] != null) {
							// Link marker height is cost * 0.05, so a cost of 20 gives 1.
							Helpers.AddHelper(areaGround.groundLinks[i], areaGround.groundLinkCosts[i] * 0.05f, 0.1f, Color.magenta);
						}
					}
				}
			}
			Area areaWater = SimManager.instance.sim.areas.NearestMeetingPoint(point, UnitBlueprint.MovementType.water);
			// Prints a separator and then each water link cost to the console on every fixed step.
			print("-------------------");
			if (areaWater != null) {
				if (areaWater.waterMeeting != null) {
					Helpers.AddHelper(areaWater.waterMeeting, 1f, 0.1f, Color.blue);
				}
				if (areaWater.waterLinks != null) {
					for (int i = 0; i < 8; i++) {
						if (areaWater.waterLinks[i] != null) {
							float height = areaWater.waterLinkCosts[i] * 0.05f;
							print(areaWater.waterLinkCosts[i]);
							Helpers.AddHelper(areaWater.waterLinks[i], height, 0.1f, Color.cyan);
						}
					}
				}
			}
		}

		void OrbitLinks() {
			Point point = Orbital.instance.orbitalCamera.RaycastMouseToPoint();
			// Returns when the mouse ray does not hit the planet.
			if (point == null) {return;}
			Area areaGround = SimManager.instance.sim.areas.NearestMeetingPoint(point, UnitBlueprint.MovementType.ground);
			if (areaGround != null) {
				if (areaGround.groundMeeting != null) {
					Helpers.AddHelper(Orbital.instance.orbitalCamera.PointToSurfaceVec(areaGround.groundMeeting, 0), 10f, 0.1f, Color.red);
				}
				if (areaGround.groundLinks != null) {
					for (int i = 0; i < 8; i++) {
						if (areaGround.groundLinks[i] != null) {
							// From orbit the raw link cost is used as the marker height.
							Helpers.AddHelper(Orbital.instance.orbitalCamera.PointToSurfaceVec(areaGround.groundLinks[i], 0), areaGround.groundLinkCosts[i], 0.1f, Color.magenta);
						}
					}
				}
			}
			Area areaWater = SimManager.instance.sim.areas.NearestMeetingPoint(point, UnitBlueprint.MovementType.water);
			if (areaWater != null) {
				if (areaWater.waterMeeting != null) {
					Helpers.AddHelper(Orbital.instance.orbitalCamera.PointToSurfaceVec(areaWater.waterMeeting, 0), 10f, 0.1f, Color.blue);
				}
				if (areaWater.waterLinks != null) {
					for (int i = 0; i < 8; i++) {
						if (areaWater.waterLinks[i] != null) {
							Helpers.AddHelper(Orbital.instance.orbitalCamera.PointToSurfaceVec(areaWater.waterLinks[i], 0), areaWater.waterLinkCosts[i], 0.1f, Color.cyan);
						}
					}
				}
			}
		}

		void BugAttacks() {
			foreach (BugAttack bugAttack in SimManager.instance.sim.simData.bugAttacks) {
				Helpers.AddHelper(bugAttack.point, 0.5f, 0.1f);
			}
			// Logs the number of bug attacks on every fixed step.
			print(SimManager.instance.sim.simData.bugAttacks.Count);
		}
		
		void TileInfo() {
			Point point = GameManager.instance.PointUnderMouse();
			if (point == null) {return;}
			// debugSphere must be assigned in the Inspector for this mode.
			debugSphere.position = Grid.PointToVec3(point);
			print(point);
		}
	}
}
