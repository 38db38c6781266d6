/*
 * Drives placing and showing the rally point of a single building. StartRally enters set mode,
 * where the marker and line follow the mouse and a left-button release on a valid tile stores the
 * building's rallyPoint. ShowRally enters showRally mode, which only draws the line to the stored
 * point. Update handles the ground view each frame, and the public ShowOrbital handles the orbital
 * view when called from outside. Either path cancels once the selected building is no longer the
 * rally building, and CancelRally also clears the lines held by RallyPoints.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Brinetor {
    public class RallyPoint : MonoBehaviour {
        /// <summary>
        /// In set, the player is choosing a target; in showRally, the stored target is drawn; in
        /// off, nothing is shown and RallyLine layouts stop.
        /// </summary>
        public enum RallyMode {
            set, showRally, off
        }

        public static RallyPoint instance;
        public Transform marker;
        public Transform line;
        public Transform line2;
        public Building building;
        public Material lineMat;
        public RallyMode rallyMode;
        public float lineWidthScaler;
        public float lineSpeed;
        public float lineStretch;
        public OrbitalCamera orbitalCamera;

        void Awake() {
            instance = this;
        }

        public void StartRally(Building building) {
            this.enabled = true;
            this.building = building;
            marker.gameObject.SetActive(true);
            line.gameObject.SetActive(true);
            rallyMode = RallyMode.set;
        }

        public void ShowRally(Building building) {
            // A display request does not replace a placement in progress.
            if (rallyMode == RallyMode.set) {
                return;
            }
            this.enabled = true;
            this.building = building;
            marker.gameObject.SetActive(true);
            line.gameObject.SetActive(true);
            rallyMode = RallyMode.showRally;
        }

        public void CancelRally() {
            building = null;
            this.enabled = false;
            marker.gameObject.SetActive(false);
            line.gameObject.SetActive(false);
            rallyMode = RallyMode.off;

            // Cancelling also hands every RallyLine under RallyPoints back to its pool.
            RallyPoints.instance.HideAll();
        }

        void Update() {
            if (!SimManager.instance.SimIsLoaded()) {
                return;
            }
            if (building == null) {
                return;
            }
            // Selecting another building, or nothing, ends the rally for this building.
            if (Select.instance.selectedBuilding == null || Select.instance.selectedBuilding.point != building.point) {
                CancelRally();
                return;
            }
            switch (rallyMode) {
                case RallyMode.set:
                    // In set mode, ground placement runs only in the ground view; the orbital view
                    // is driven through ShowOrbital.
                    if (GameManager.instance.gameView != GameManager.GameView.ground) {
                        break;
                    }
                    SetGround();
                    break;
                case RallyMode.showRally:
                    if (GameManager.instance.gameView == GameManager.GameView.ground) {
                        ShowGround(building.rallyPoint);
                    }
                    break;
            }
        }

        // planet
        void SetGround() {
            // While the pointer is over UI, nothing below runs, including the cancel and confirm
            // checks.
            if (MouseOverUI.IsMouseOverUI()) {
                return;
            }
            // Escape or a held right button cancels without storing a point.
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButton(1)) {
                CancelRally();
                return;
            }

            Point mousePoint = Ground.instance.groundCam.GetMousePoint();
            // The marker follows the hovered tile even when it is not a valid target; only the
            // line is hidden then.
            marker.position = Grid.PointToVec3(mousePoint) + Utils.halfVec;
            bool possible = IsPossible(mousePoint);

            if (possible) {
                if (building.type == Building.Type.launchPad) {
                    // This text replaces the hint that IsPossible sets for ports, so that hint
                    // stays only while the target is invalid.
                    CursorInfo.forceString = Localize.Translate("Set target");
                } else {
                    CursorInfo.forceString = Localize.Translate("Set rally point");
                }
                GameCursor.instance.ForceCursor(GameCursor.CursorType.setRally);
                line.gameObject.SetActive(true);
                ShowGround(mousePoint);
            } else {
                line.gameObject.SetActive(false);
            }

            if (Input.GetMouseButtonUp(0) && possible) {
                building.rallyPoint = mousePoint;

                // Except for a shuttle ramp, nearby people with no workplace and no queued actions
                // are sent to the new point straight away.
                if (building.type != Building.Type.spaceShuttleRamp) {
                    Unit[] units = UnitManager.instance.UnitsAroundTile(building.point, false);
                    foreach (Unit unit in units) {
                        if (unit.GetBlueprint().isPerson && unit.GetWorkplace() == null && unit.actions.Count == 0) {
                            unit.RallyTo(building.rallyPoint, true);
                        }
                    }
                }

                Sound.instance.PlayInterface(9);
                CancelRally();
                Select.instance.SuspendClick();
            }

            if (Input.GetKeyDown(KeyCode.Escape)) {
                CancelRally();
            }
        }

        /// <summary>
        /// Decides whether the building may target the tile. A ground rally building needs a
        /// passable tile and a path from its own point, and a water one the same from its water
        /// move point. A port then replaces that result with its own check.
        /// </summary>
        bool IsPossible(Point mousePoint) {
            // A launch pad accepts any tile, without any passability check.
            if (building.type == Building.Type.launchPad) {
                return true;
            }
            if (building.type == Building.Type.spaceShuttleRamp) {
                return UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, mousePoint);
            }

            bool possible = false;

            if (building.GetBlueprint().rallyPointMove == UnitBlueprint.MovementType.ground) {
                possible = UnitManager.instance.CanMoveOver(building.GetBlueprint().rallyPointMove, mousePoint);

                if (possible) {
                    Pathfinder pathfinder = new Pathfinder(building.point, mousePoint, building.GetBlueprint().rallyPointMove, 2048);
                    LongPathfinder longPathfinder = new LongPathfinder(building.point, mousePoint, building.GetBlueprint().rallyPointMove, 1024);
                    // A path counts if either the short or the long pathfinder returns one; both
                    // empty means the tile is unreachable.
                    if (pathfinder.path.Count == 0 && longPathfinder.longPath.Count == 0) {
                        possible = false;
                    }
                }
            }

            if (building.GetBlueprint().rallyPointMove == UnitBlueprint.MovementType.water) {
                Point buildingPoint = building.MovePoint(UnitBlueprint.MovementType.water);
                // With no water move point, possible stays false for a water building that is not
                // a port.
                if (buildingPoint != null) {
                    possible = UnitManager.instance.CanMoveOver(building.GetBlueprint().rallyPointMove, mousePoint);

                    if (possible) {
                        Pathfinder pathfinder = new Pathfinder(buildingPoint, mousePoint, building.GetBlueprint().rallyPointMove, 2048);
                        LongPathfinder longPathfinder = new LongPathfinder(buildingPoint, mousePoint, building.GetBlueprint().rallyPointMove, 1024);
                        if (pathfinder.path.Count == 0 && longPathfinder.longPath.Count == 0) {
                            possible = false;
                        }
                    }
                }
            }

            if (building.type == Building.Type.port) {
                Building toBuilding = BuildingManager.instance.GetBuilding(mousePoint, false);

                CursorInfo.forceString = Localize.Translate("Select land or another port");

                // Targeting anything other than another port only needs the tile to be passable
                // for the port's rally movement, with no path search.
                if (toBuilding == null || toBuilding.type != Building.Type.port) {
                    possible = UnitManager.instance.CanMoveOver(building.GetBlueprint().rallyPointMove, mousePoint);
                } else {
                    // ship food
                    Point buildingPoint = building.MovePoint(UnitBlueprint.MovementType.water);
                    Point otherPoint = toBuilding.MovePoint(UnitBlueprint.MovementType.water);

                    // Port to port needs a water path between the two ports' water move points; if
                    // either is missing, possible keeps the value set above.
                    if (buildingPoint != null && otherPoint != null) {
                        possible = true;
                        Pathfinder pathfinder = new Pathfinder(buildingPoint, otherPoint, UnitBlueprint.MovementType.water, 2048);
                        LongPathfinder longPathfinder = new LongPathfinder(buildingPoint, otherPoint, UnitBlueprint.MovementType.water, 1024);
                        if (pathfinder.path.Count == 0 && longPathfinder.longPath.Count == 0) {
                            possible = false;
                        }
                    }
                }
            }

            return possible;
        }
        
        // orbital
        public void ShowOrbital() {
            if (!SimManager.instance.SimIsLoaded()) {
                return;
            }
            if (building == null) {
                return;
            }
            if (Select.instance.selectedBuilding == null || Select.instance.selectedBuilding.point != building.point) {
                CancelRally();
                return;
            }
            switch (rallyMode) {
                case RallyMode.set:
                    SetOrbital();
                    break;
                case RallyMode.showRally:
                    line.gameObject.SetActive(true);
                    ShowOrbital(building.rallyPoint);
                    break;
            }
        }

        void SetOrbital() {
            if (MouseOverUI.IsMouseOverUI()) {
                return;
            }
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButton(1)) {
                CancelRally();
                return;
            }

            // A missed raycast returns before anything changes, so the line keeps the state it had
            // on the previous frame.
            Point mousePoint = Orbital.instance.orbitalCamera.RaycastMouseToPoint();
            if (mousePoint == null) {
                return;
            }

            bool possible = IsPossible(mousePoint);

            if (possible) {
                if (building.type == Building.Type.launchPad) {
                    CursorInfo.forceString = Localize.Translate("Set target");
                } else {
                    CursorInfo.forceString = Localize.Translate("Set rally point");
                }
                GameCursor.instance.ForceCursor(GameCursor.CursorType.setRally);
                line.gameObject.SetActive(true);

                Vector3 from = Project(building.point);
                Vector3 to = Project(mousePoint);
                Vector3 between = from + (to - from) * 0.5f;
                line.position = between;
                line.LookAt(to, -orbitalCamera.orbitCamera.transform.forward);

                float distance = Vector3.Distance(from, to);

                line2.localScale = new Vector3(1f, distance, 1f);
                // The orbital line repeats its texture at half the ground rate per unit; with
                // lineStretch 2 and a projected length of 10, that gives 10 repeats.
                lineMat.mainTextureScale = new Vector2(1f, distance * lineStretch * 0.5f);

                // Subtracting deltaTime * lineSpeed each frame scrolls the texture at a speed
                // independent of frame rate; with lineSpeed 2, the offset drops by 2 per second.
                lineMat.mainTextureOffset = new Vector2(0f, lineMat.mainTextureOffset.y - Time.deltaTime * lineSpeed);
            } else {
                line.gameObject.SetActive(false);
            }

            if (Input.GetMouseButtonUp(0) && possible) {
                // Unlike the ground path, confirming here sends no idle units to the point.
                building.rallyPoint = mousePoint;

                Sound.instance.PlayInterface(9);
                CancelRally();
                line.gameObject.SetActive(false);
                Select.instance.SuspendClick();
            }
        }

        /// <summary>
        /// Uses the same projection as RallyLine.Project, but through this component's own
        /// orbitalCamera field.
        /// </summary>
        Vector3 Project(Point point) {
            Vector3 vec = orbitalCamera.PointToSurfaceVec(point, 0) - orbitalCamera.orbitCamera.transform.position;
            vec.Normalize();
            return orbitalCamera.orbitCamera.transform.position + vec * 100f;
        }

        /// <summary>
        /// Places the line at the midpoint between the building's tile and point, both offset by
        /// Utils.halfVec, and turns it to face the marker, so line2 stretched along its local y
        /// spans the gap.
        /// </summary>
        void ShowGround(Point point) {
            Vector3 vec = Grid.PointToVec3(point) + Utils.halfVec;
            marker.position = vec;

            Vector3 from = Grid.PointToVec3(building.point) + Utils.halfVec;
            Vector3 between = from + (marker.position - from) * 0.5f;
            line.position = between;
            line.LookAt(marker.position);

            float distance = Vector3.Distance(from, marker.position);

            line2.localScale = new Vector3(lineWidthScaler, distance, 1f);
            // For example, a target 6 units away with lineStretch 0.5 gives a quad 6 long and 3
            // texture repeats.
            lineMat.mainTextureScale = new Vector2(1f, distance * lineStretch);

            lineMat.mainTextureOffset = new Vector2(0f, lineMat.mainTextureOffset.y - Time.deltaTime * lineSpeed);
        }

        void ShowOrbital(Point point) {
            Vector3 from = Project(building.point);
            Vector3 to = Project(point);
            Vector3 between = from + (to - from) * 0.5f;
            line.position = between;
            // The reversed camera forward is the up hint, as in RallyLine.ShowOrbital, so both
            // kinds of orbital line are rolled the same way.
            line.LookAt(to, -orbitalCamera.orbitCamera.transform.forward);

            float distance = Vector3.Distance(from, to);

            line2.localScale = new Vector3(1f, distance, 1f);
            lineMat.mainTextureScale = new Vector2(1f, distance * lineStretch * 0.5f);

            lineMat.mainTextureOffset = new Vector2(0f, lineMat.mainTextureOffset.y - Time.deltaTime * lineSpeed);
        }
    }
}
