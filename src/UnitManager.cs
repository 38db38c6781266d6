/*
 * Turns mouse commands on the ground and orbital views into orders for the selected units, and
 * answers questions about where units stand. Each frame, Update reads the command key. A short
 * press becomes a context command through GroundInteract. A drag with several units builds either
 * a straight multi-rank line (LineOfUnits) or a formation along the dragged path (SprayOfUnits),
 * and both results go to GoToLineFormation. GroundInteract counts every command that fits what is
 * under the cursor, runs the one whose number matches multiOptionsSelected, and otherwise falls
 * back to SendUnits, which spreads a group around the target and can share one long path among
 * many units. The other public methods look units up by tile or area, create units and manage four
 * hotkey selection groups.
 */
using System.Collections.Generic;
using UnityEngine;
using Priority_Queue;
using UnityEngine.UI;
using System.Linq;

namespace Brinetor {
    /// <summary>
    /// Awake stores the component in the static instance field, and other code reaches it through
    /// UnitManager.instance. The blueprints array is indexed by the integer value of Unit.Type, as
    /// in blueprints[(int)type], so its order must follow that enum.
    /// </summary>
    public class UnitManager : MonoBehaviour {

        /// <summary>
        /// Assigned in Awake. Code that runs before this component's Awake sees null here.
        /// </summary>
        public static UnitManager instance;
        public SimManager simManager;
        public UnitSpawner unitSpawner;
        public UnitBlueprint[] blueprints;
        public Sprite noWorkerIcon;
        public Sprite blockedWorkerIcon;
        public float[] unitMoveCatchUp;
        /// <summary>
        /// Indexed by the integer value of simManager.gameSpeed in Acceleration, so it needs one
        /// entry for each game speed value that can occur.
        /// </summary>
        public float[] acceleration;
        /// <summary>
        /// CanMoveOver reads these biome lists. A biome type that is absent from a list is
        /// impassable for that movement type, apart from the bridge, road and air exceptions coded
        /// there.
        /// </summary>
        [Header("Movement types")]
        public List<Biome.BiomeType> groundMovement;
        public List<Biome.BiomeType> waterMovement;
        public List<Biome.BiomeType> airMovement;
        public List<Biome.BiomeType> constructionFloodMovement;
        public List<Action.Type> hideBoxActivities;
        public Mesh[] noWeaponSelectors;
        public Mesh[] meleeSelectors;
        public Mesh[] rangedSelectors;

        /// <summary>
        /// Any code can set this flag to make Update skip command handling for exactly one frame.
        /// Update clears it when it sees it, after GroupSelections has already run.
        /// </summary>
        public static bool suspendCommand = false;
        /// <summary>
        /// Screen position where the command key went down. Update compares it with the release
        /// position against Utils.MinMouseDragPixels to tell a click from a drag, and resets it to
        /// zero after a click.
        /// </summary>
        private Vector3 screenDownVec = Vector3.zero;
        /// <summary>
        /// Ground-plane points sampled along the current drag, spaced minSprayDist apart. The list
        /// is cleared on each key press and seeded with the press position, so it holds at least
        /// one point while a drag is in progress.
        /// </summary>
        private List<Vector2> sprayVecs = new List<Vector2>();
        /// <summary>
        /// Shader property IDs are looked up once here so that material updates elsewhere can pass
        /// an int instead of hashing a string each time.
        /// </summary>
        public static int hBarName = Shader.PropertyToID("_Health");
        public static int selectedName = Shader.PropertyToID("_Transparency");
        /// <summary>
        /// World position under the mouse when the command key went down. It is the start of the
        /// ctrl-drag line in both the preview and the final LineOfUnits call.
        /// </summary>
        private Vector3 rmbDown;
        /// <summary>
        /// Spacing between consecutive spray samples, and the smallest mouse movement that adds a
        /// new sample.
        /// </summary>
        public static float minSprayDist = 0.4f;
        /// <summary>
        /// Divides the total gimmeSpace of a group in SendUnits, so a larger value gives a tighter
        /// spread circle around the target.
        /// </summary>
        public static float maxUnitsOnTile = 40;
        /// <summary>
        /// Side-by-side step between neighbours in LineOfUnits, and the depth step added per extra
        /// rank.
        /// </summary>
        public static float unitSpacingInLine = 0.25f;
        /// <summary>
        /// Countdown in seconds, started at 0.75 by GoToLineFormation and reduced by Time.deltaTime
        /// in Update. While it is above zero, SendUnits returns without giving any orders.
        /// </summary>
        private float dontClusterLine;
        /// <summary>
        /// Multiplied by House.ResourceNeed in HireCost.
        /// </summary>
        public static int baseHirePrice = 10;
        /// <summary>
        /// Number of context commands that GroundInteract found for the current cursor target. It
        /// is reset to zero on each call that reaches the option checks.
        /// </summary>
        public int multiOptions;
        /// <summary>
        /// One-based index of the command that GroundInteract shows and runs. Tab advances it, and
        /// it wraps back to 1 once it is larger than multiOptions.
        /// </summary>
        public int multiOptionsSelected = 1;

        /// <summary>
        /// Long path computed by BufferPathsLong for the current SendUnits call. It is set to null
        /// at the start of each multi-unit order and stays null when no path is found.
        /// </summary>
        private LongPathfinder pathBufferLong;
        /// <summary>
        /// Units near the lead unit that may follow pathBufferLong. The list is cleared with each
        /// multi-unit order.
        /// </summary>
        private List<Unit> unitBufferLong = new List<Unit>();
        /// <summary>
        /// Reused buffer for the UnitObject queries. Its contents are copied into a new array
        /// before returning, so callers never hold the buffer itself.
        /// </summary>
        private List<UnitObject> unitObjectsOnTile = new List<UnitObject>();

        /// <summary>
        /// The per-speed acceleration value for the current game speed. A gameSpeed value outside
        /// the array's range throws an index exception.
        /// </summary>
        public float Acceleration() {
            return acceleration[(int)simManager.gameSpeed];
        }

        /// <summary>
        /// Decides whether a unit with the given movement type may stand on a tile. A null point or
        /// a tile without a biome is never passable. Ground units pass on listed biomes or on any
        /// tile that holds a bridge building. Water units depend only on the biome list, and air
        /// units pass everywhere a biome exists. The constructionFlood type needs a listed biome,
        /// plus either no building or a road or bridge. For example, a ground unit on a water tile
        /// with a bridge returns true.
        /// </summary>
        public bool CanMoveOver(UnitBlueprint.MovementType movementType, Point point) {
            if(point == null) {
                return false;
            }
            Biome biome = Grid.instance.GetBiome(point);
            if(biome == null) {
                return false;
            }
            switch(movementType) {
                case UnitBlueprint.MovementType.ground:
                    if(groundMovement.Contains(biome.type)) {
                        return true;
                    }
                    // Reached only when the biome is not in groundMovement, so a bridge makes an
                    // otherwise impassable tile walkable.
                    Building building = BuildingManager.instance.GetBuilding(point, false);
                    if (building != null) {
                        if (building.GetBlueprint().functionBridge) {
                            return true;
                        }
                    }
                    return false;
                case UnitBlueprint.MovementType.water:
                    return waterMovement.Contains(biome.type);
                case UnitBlueprint.MovementType.air:
                    return true;
                case UnitBlueprint.MovementType.constructionFlood:
                    if (!constructionFloodMovement.Contains(biome.type)) {
                        return false;
                    }
                    // A building on the tile blocks flooding unless it is a road or a bridge. An
                    // empty tile with a listed biome passes.
                    Building buildingCF = BuildingManager.instance.GetBuilding(point, false);
                    if (buildingCF != null) {
                        if (!(buildingCF.GetBlueprint().functionRoad || buildingCF.GetBlueprint().functionBridge)) {
                            return false;
                        }
                    }
                    return true;
                // Any movement type without its own case is treated as impassable.
                default:
                    print("todo");
                    return false;
            }
        }

        private void Awake() {
            instance = this;
        }

        /// <summary>
        /// Handles movement orders in a fixed order: the timer and hotkey groups run first, then
        /// the guards (simulation loaded, no suspend flag, some selection, ground or orbital view,
        /// no menu open), then press, drag preview, the per-frame hover evaluation and release.
        /// Because the guards come after GroupSelections, selection hotkeys keep working while no
        /// unit is selected.
        /// </summary>
        private void Update() {
            if (!simManager.SimIsLoaded()) {
                return;
            }
            // Counts down the formation guard. SendUnits checks it, so plain moves stay blocked
            // until it drops to zero or below.
            if(dontClusterLine > 0) {
                dontClusterLine -= Time.deltaTime;
            }
            GroupSelections();
            if (suspendCommand) {
                suspendCommand = false;
                return;
            }
            if(Select.instance.selectedUnits.Count == 0) {
                return;
            }
            if(!(GameManager.instance.gameView == GameManager.GameView.ground || 
                GameManager.instance.gameView == GameManager.GameView.orbital)) {
                return;
            }
            if (UI.instance.AnyMenuWindowOpened()) {
                return;
            }
            // Starts a new gesture. The recorded screen position, world position and first spray
            // sample are what the drag and release branches below compare against.
            if (Settings.MouseCommandKeyDown()) {
                screenDownVec = Input.mousePosition;
                rmbDown = Ground.instance.groundCam.GetMouseVector();
                sprayVecs.Clear();
                sprayVecs.Add(Ground.instance.groundCam.GetMouseVector2());
            }
            // The drag preview appears only on the ground view with at least two units selected
            // while the key is held. Ctrl chooses a straight line, and no ctrl chooses the sprayed
            // path.
            if(GameManager.instance.gameView == GameManager.GameView.ground && Select.instance.selectedUnits.Count > 1 &&
                Settings.MouseCommandKeyPressed()) {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
                    // Below the pixel threshold the drag still counts as a click, so no line
                    // preview is drawn.
                    if (Vector3.Distance(Input.mousePosition, screenDownVec) > Utils.MinMouseDragPixels()) {
                        GroundMarks.instance.ShowUnitsInLine(rmbDown, Ground.instance.groundCam.GetMouseVector());
                    }
                } else {
                    // Samples the path at fixed spacing. For example, with minSprayDist 0.4 and
                    // the mouse 1.0 away from the last sample, splitMultiplier is floor(2.5) = 2,
                    // and two points 0.4 apart are added toward the mouse. The remaining 0.2 is
                    // measured again next frame from the last added point.
                    float mouseDist = Vector2.Distance(Ground.instance.groundCam.GetMouseVector2(), sprayVecs[sprayVecs.Count - 1]);
                    if (mouseDist >= minSprayDist) {
                        Vector2 sprayVecA = sprayVecs[sprayVecs.Count - 1];
                        Vector2 sprayVecB = Ground.instance.groundCam.GetMouseVector2();
                        // An exact match with the spacing adds the mouse point itself. Any larger
                        // distance is filled with evenly spaced steps.
                        if (mouseDist == minSprayDist) {
                            sprayVecs.Add(sprayVecB);
                        } else {
                            int splitMultiplier = Mathf.FloorToInt(mouseDist / minSprayDist);
                            Vector2 towards = sprayVecB - sprayVecA;
                            towards.Normalize();
                            towards *= minSprayDist;
                            for (int i = 0; i < splitMultiplier; i++) {
                                sprayVecs.Add(sprayVecs[sprayVecs.Count - 1] + towards);
                            }
                        }
                        Vector2[] arrowPos;
                        // The centre of the selection tells SprayOfUnits which side of the path to
                        // stack the ranks on.
                        Point point = Select.instance.CenterOfSelectedUnits();
                        Vector2[][] arranged = SprayOfUnits(sprayVecs, new Vector2(point.x, point.y) ,out arrowPos);
                        GroundMarks.instance.ShowSprayVecs(arranged, arrowPos);
                    }
                }
            }
            // Runs on every frame with clicked false so that the cursor icon, the hint text and
            // the option count follow the mouse, even when nothing is clicked.
            Point pointUnderMouse = GameManager.instance.PointUnderMouse();
            GroundInteract(pointUnderMouse, false);
            if(Settings.MouseCommandKeyUp()) {
                // A release within the drag threshold is a click. It clears the stored press
                // position and runs the context command for the tile, and the formation code below
                // does not run.
                if(Vector3.Distance(Input.mousePosition, screenDownVec) < Utils.MinMouseDragPixels()) {
                    screenDownVec = Vector3.zero;
                    GroundInteract(pointUnderMouse, true);
                    return;
                }
                // A real drag only becomes a formation on the ground view with more than one unit
                // selected. In any other case the release does nothing here.
                if(GameManager.instance.gameView == GameManager.GameView.ground && Select.instance.selectedUnits.Count > 1) {
                    if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
                        GroundMarks.instance.Clear();
                        Vector2[][] arranged = LineOfUnits(rmbDown, Ground.instance.groundCam.GetMouseVector());
                        GoToLineFormation(arranged);
                        Sound.instance.PlayUnitConfirmation();
                    } else {
                        GroundMarks.instance.Clear();
                        Vector2[] arrowPos;
                        Point point = Select.instance.CenterOfSelectedUnits();
                        Vector2[][] arranged = SprayOfUnits(sprayVecs, new Vector2(point.x, point.y), out arrowPos);
                        // SprayOfUnits returns null when fewer than two path samples exist, for
                        // example a drag that never moved minSprayDist, and then no order is
                        // given.
                        if(arranged != null) {
                            GoToLineFormation(arranged);
                            Sound.instance.PlayUnitConfirmation();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Fills the formation slots group by group: index 0 melee, index 1 ranged, index 2
        /// vehicles, matching the three slot arrays produced by LineOfUnits or SprayOfUnits. For
        /// each slot, the nearest unit of that group that can stand on the slot's tile is sent
        /// there and removed from the pool. Units left over after every slot has been tried are
        /// shared round-robin among the tiles that were filled.
        /// </summary>
        private void GoToLineFormation(Vector2[][] line) {
            // Blocks SendUnits for 0.75 seconds, so a plain move that arrives just after this
            // order does not override the formation.
            dontClusterLine = 0.75f;
            List<Unit>[] lineSort = new List<Unit>[3];
            Vector2 pos = Ground.instance.groundCam.GetMousePoint();
            List<Unit> globalUnitList = new List<Unit>(Select.instance.selectedUnits);
            // The sort order only matters for ties: the nearest-unit search below keeps the first
            // unit at the smallest distance, and leftover units are handed out in this order.
            lineSort[0] = globalUnitList.FindAll(x => x.Filter(Unit.UnitFilter.melee)).OrderBy(x => x.MeleeDamage()).ToList();
            lineSort[1] = globalUnitList.FindAll(x => x.Filter(Unit.UnitFilter.ranged)).OrderBy(x => x.RangedDamage(true)).ToList();
            lineSort[2] = globalUnitList.FindAll(x => x.Filter(Unit.UnitFilter.vehicle)).OrderBy(x => x.type).ToList();
            for(int x = 0; x < 3; x++) {
                List<Point> toPoints = new List<Point>();
                for (int i = 0; i < line[x].Length; i++) {
                    // Starting distance for the search. A unit farther away than this can never be
                    // chosen for a slot.
                    float shortDist = 100000;
                    Unit shortDistUnit = null;
                    // The slot's tile is used only for the passability check and for the leftover
                    // targets. The unit itself is sent to the exact fractional slot position.
                    Point point = new Point(Mathf.FloorToInt(line[x][i].x), Mathf.FloorToInt(line[x][i].y));
                    for(int u = 0; u < lineSort[x].Count; u++) {
                        // Units that cannot stand on the slot's tile are not considered for it, so
                        // a slot on impassable ground stays empty.
                        if (CanMoveOver(lineSort[x][u].GetBlueprint().movementType, point)) {
                            float dist = Vector2.Distance(line[x][i], new Vector2(lineSort[x][u].worldX, lineSort[x][u].worldZ));
                            if (dist < shortDist) {
                                shortDistUnit = lineSort[x][u];
                                shortDist = dist;
                            }
                        }
                    }
                    // When no eligible unit remains, the slot is skipped and its tile is not added
                    // to toPoints.
                    if (shortDistUnit != null) {
                        RemoveHealReturn(shortDistUnit);
                        shortDistUnit.MoveTo(line[x][i].x, line[x][i].y, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed());
                        lineSort[x].Remove(shortDistUnit);
                        toPoints.Add(point);
                    }
                }
                // Extra units are spread over the occupied slot tiles in turn. For example, with 5
                // leftover units and 2 filled tiles A and B, the targets are A, B, A, B, A. If no
                // slot was filled, the leftover units receive no order.
                if(toPoints.Count > 0) {
                    int toPointsIndex = 0;
                    for (int u = 0; u < lineSort[x].Count; u++) {
                        RemoveHealReturn(lineSort[x][u]);
                        lineSort[x][u].MoveTo(toPoints[toPointsIndex], ActionMoveTo.MovePriority.high, 0.5f, null, !Settings.ShiftPressed());
                        toPointsIndex++;
                        if(toPointsIndex >= toPoints.Count) {
                            toPointsIndex = 0;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sets originX to 0 on the first getHealing action in the unit's action list, if there is
        /// one. Every new movement order in this class calls it before giving the move.
        /// </summary>
        private void RemoveHealReturn(Unit unit) {
            foreach (Action action in unit.actions) {
                if (action.type == Action.Type.getHealing) {
                    (action as ActionGetHealing).originX = 0;
                    break;
                }
            }
        }

        private void GroundInteract(Point point, bool clicked) {
            if(point == null) {
                return;
            }
            Biome biome = Grid.instance.GetBiome(point);
            List<Unit> selUnits = new List<Unit>(Select.instance.selectedUnits);
            // When the first selected unit is seated crew, a click does nothing at all, not even
            // the fallback move. Hover hints still run.
            if (clicked && selUnits.Count > 0) {
                if (selUnits[0].IsSeatedCrew()) {
                    return;
                }
            }
            // Each candidate command below adds one to multiOptions. Only the candidate whose
            // count equals multiOptionsSelected sets the cursor and acts on a click, so the order
            // of these blocks decides which command Tab reaches first. A click that matches its
            // candidate returns at once, and the later blocks do not run.
            multiOptions = 0;
            // Stays empty when the selected option has no text, and then CursorInfo.forceString is
            // not written at the end.
            string forceCursor = "";
            EnemyObject enemyObject = Select.instance.EnemyUnderMouse();
            if(enemyObject != null) {
                // Offered only against a giant whose health is above zero, and only to selected
                // units that count as melee or ranged fighters.
                if (enemyObject.isGiant && (enemyObject as GiantObject).giant.Health() > 0) {
                    List<Unit> combatUnits = selUnits.FindAll(x => x.MeleeOrRangedFighter(true));
                    if (combatUnits.Count > 0) {
                        multiOptions++;
                        if(multiOptions == multiOptionsSelected) {
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.melee);
                            if (clicked) {
                                for (int i = 0; i < combatUnits.Count; i++) {
                                    combatUnits[i].ClearActions();
                                    // After the actions are cleared, a follow action comes first
                                    // and a fight action second, both aimed at the giant by its
                                    // ID.
                                    combatUnits[i].actions.Add(new ActionFollow(combatUnits[i], (enemyObject as GiantObject).giant.ID));
                                    combatUnits[i].actions.Add(new ActionFightGiant(combatUnits[i], (enemyObject as GiantObject).giant.ID));
                                }
                                Sound.instance.PlayUnitConfirmation(combatUnits);
                                return;
                            }
                        }
                    }
                }
            }
            // Every block below that uses this clicked unit treats it as the target: a vehicle to
            // heal at, drive or board, or a unit to be picked up.
            Unit vehicle = Select.instance.UnitUnderMouse();
            if (vehicle != null) {
                UnitBlueprint vehlBlueprint = vehicle.GetBlueprint();
                if (vehlBlueprint.movementType == UnitBlueprint.MovementType.ground) {
                    if (vehlBlueprint.isVehicle) {
                        // Healing at a vehicle needs healing left in bandageHeal or stored
                        // bandages, and the vehicle must have no current action.
                        if (vehicle.bandageHeal > 0f || vehicle.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) > 0) {
                            if (vehicle.CurrentActionType() == Action.Type.none) {
                                // Selects persons who are more than 5 hit points below their
                                // blueprint maximum. For example, with 100 hit points, a unit at
                                // 94 qualifies and one at 95 does not.
                                List<Unit> healnners = selUnits.FindAll(x => x.Health() < x.GetBlueprint().hitpoints - 5).FindAll(x => x.GetBlueprint().isPerson);
                                if (healnners.Count > 0) {
                                    multiOptions++;
                                    if (multiOptions == multiOptionsSelected) {
                                        forceCursor = Localize.Translate("Heal at {0}", vehlBlueprint.TranslatedNameSingular());
                                        GameCursor.instance.ForceCursor(GameCursor.CursorType.heal);
                                        if (clicked) {
                                            for (int i = 0; i < healnners.Count; i++) {
                                                healnners[i].ClearActions();
                                                healnners[i].actions.Add(new ActionGetHealing(healnners[i], vehicle, healnners[i].worldX, healnners[i].worldZ));
                                            }
                                            Sound.instance.PlayUnitConfirmation(healnners);
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    int crewSlots = vehicle.FreeCrewSlots();
                    if (crewSlots > 0) {
                        // LINQ OrderBy is a stable sort, so the second sort (jobApplicationWeight)
                        // becomes the main key and the earlier distance sort only breaks ties.
                        // Among drivers with equal weight, the nearest one comes first.
                        List<Unit> drivers = selUnits.FindAll(x => vehicle.GetBlueprint().driverTypes.Contains(x.type)).
                            FindAll(x => x.CanBoardVehicle(vehicle)).OrderBy(x => Point.SquareDist(vehicle.point, x.point)).ToList().
                            OrderBy(x => x.GetBlueprint().jobApplicationWeight).ToList();
                        List<Unit> passengers = selUnits.FindAll(x => vehicle.GetBlueprint().passangerTypes.Contains(x.type)).
                            FindAll(x => x.CanBoardVehicle(vehicle)).FindAll(x => x.type != Unit.Type.nuke).OrderBy(x => Point.SquareDist(vehicle.point, x.point)).ToList().
                            OrderBy(x => x.GetBlueprint().jobApplicationWeight).ToList();
                        // The option is offered when there is a seat for a driver the vehicle
                        // lacks, or, once it has a driver, when passengers could board.
                        if ((!vehicle.HasDriver() && drivers.Count > 0) || (vehicle.HasDriver() && passengers.Count > 0)) {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected) {
                                // The label depends only on the number of free slots: one free
                                // slot reads as driving and more read as boarding, whichever units
                                // are sent.
                                if(crewSlots == 1) {
                                    forceCursor = Localize.Translate("Drive {0}", vehlBlueprint.TranslatedNameSingular());
                                } else {
                                    forceCursor = Localize.Translate("Board {0}", vehlBlueprint.TranslatedNameSingular());
                                }
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.drive);
                                if (clicked) {
                                    if (drivers.Count > 0) {
                                        Sound.instance.PlayUnitConfirmation(drivers);
                                    } else if (passengers.Count > 0) {
                                        Sound.instance.PlayUnitConfirmation(passengers);
                                    }
                                    // A vehicle without a driver takes just one unit, the first in
                                    // sorted order. It is sent to the vehicle, boards it and
                                    // leaves the selection, and the other candidates are not used.
                                    if (!vehicle.HasDriver()) {
                                        drivers[0].MoveTo(vehicle.point, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed());
                                        drivers[0].BoardVehicle(vehicle);
                                        Select.instance.RemoveUnitFromSelection(drivers[0]);
                                        return;
                                    }
                                    // Passengers fill nearby vehicles of the same type within a
                                    // squared distance of 15 of the clicked one. The clicked
                                    // vehicle is in the list only if it passes that query's checks
                                    // itself.
                                    List<Unit> vehls = new List<Unit>(UnitsCloseToTile(vehicle.point, 15, false, vehicle.type));
                                    while (vehls.Count > 0 && passengers.Count > 0) {
                                        while (vehls[0].FreeCrewSlots() > 0 && passengers.Count > 0) {
                                            // A passenger that cannot board the current vehicle is
                                            // dropped from the order entirely. It is not tried
                                            // again on the next vehicle.
                                            if (!passengers[0].CanBoardVehicle(vehls[0])) {
                                                passengers.RemoveAt(0);
                                                continue;
                                            }
                                            passengers[0].MoveTo(vehls[0].point, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed());
                                            passengers[0].BoardVehicle(vehls[0]);
                                            Select.instance.RemoveUnitFromSelection(passengers[0]);
                                            passengers.RemoveAt(0);
                                        }
                                        vehls.RemoveAt(0);
                                    }
                                    return;
                                }
                            }
                        }
                    }
                }
                // A water vehicle offers boarding to selected passengers, sorted mainly by
                // gimmeSpace from largest to smallest and then by distance.
                if (vehlBlueprint.movementType == UnitBlueprint.MovementType.water && vehicle.FreeCrewSlots() > 0) {
                    List<Unit> passengers = selUnits.FindAll(x => vehlBlueprint.passangerTypes.Contains(x.type)).
                        FindAll(x => x.CanBoardVehicle(vehicle)).FindAll(x => x.type != Unit.Type.nuke).OrderBy(x => Point.SquareDist(vehicle.point, x.point)).ToList().
                        OrderByDescending(x => x.GetBlueprint().gimmeSpace).ToList();
                    if (passengers.Count > 0) {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected) {
                            List<Unit> vehls = new List<Unit>(UnitsCloseToTile(vehicle.point, 15, false, vehicle.type));
                            forceCursor = Localize.Translate("Board {0}", vehlBlueprint.TranslatedNameSingular());
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                            if (clicked) {
                                Sound.instance.PlayUnitConfirmation(passengers);
                                // Limits the outer loop to 1000 rounds.
                                int issue = 0;
                                while (vehls.Count > 0 && passengers.Count > 0) {
                                    issue++;
                                    if(issue > 1000) {
                                        break;
                                    }
                                    Point shoreIn, shoreOut;
                                    // For each boat, Utils.FindShore returns a shore pair between
                                    // the boat and the first passenger. The boat moves to shoreIn.
                                    // Passengers get a move to shoreOut inserted ahead of the
                                    // ActionDrive, and the ActionDrive is appended to their list.
                                    // A boat for which no shore is found is skipped without
                                    // loading.
                                    if (Utils.FindShore(vehls[0].point, passengers[0].point, out shoreIn, out shoreOut)) {
                                        vehls[0].MoveTo(shoreIn, ActionMoveTo.MovePriority.high, null, true);
                                        while (vehls[0].FreeCrewSlots() > 0 && passengers.Count() > 0) {
                                            if (!passengers[0].CanBoardVehicle(vehls[0])) {
                                                passengers.RemoveAt(0);
                                                continue;
                                            }
                                            // Holding Shift keeps a passenger's existing actions,
                                            // and the boarding steps are added after them.
                                            if (!Settings.ShiftPressed()) {
                                                passengers[0].ClearActions();
                                            }
                                            ActionDrive goOnBoard = new ActionDrive(passengers[0], vehls[0]);
                                            // The move to shoreOut is placed before goOnBoard, so
                                            // each passenger walks to the shore before boarding.
                                            passengers[0].InsertMoveTo(shoreOut, ActionMoveTo.MovePriority.high, goOnBoard);
                                            passengers[0].BoardVehicle(vehls[0]);
                                            passengers[0].actions.Add(goOnBoard);
                                            Select.instance.RemoveUnitFromSelection(passengers[0]);
                                            passengers.RemoveAt(0);
                                        }
                                    }
                                    vehls.RemoveAt(0);
                                }
                                return;
                            }
                        }
                    }
                }
                // Aircraft use the same driver and passenger flow as ground vehicles. Here drivers
                // are ordered by where their type appears in driverTypes, with distance as the
                // tie-breaker. The passenger sort key is the aircraft's own gimmeSpace, which is
                // the same for every unit, so passengers keep their distance order.
                if (vehlBlueprint.movementType == UnitBlueprint.MovementType.air) {
                    int crewSlots = vehicle.FreeCrewSlots();
                    if (crewSlots > 0) {
                        List<Unit> drivers = selUnits.FindAll(x => vehicle.GetBlueprint().driverTypes.Contains(x.type)).
                            FindAll(x => x.CanBoardVehicle(vehicle)).OrderBy(x => Point.SquareDist(vehicle.point, x.point)).ToList().
                            OrderBy(x => vehicle.GetBlueprint().driverTypes.IndexOf(x.type)).ToList();
                        List<Unit> passengers = selUnits.FindAll(x => vehicle.GetBlueprint().passangerTypes.Contains(x.type)).
                            FindAll(x => x.CanBoardVehicle(vehicle)).FindAll(x => x.type != Unit.Type.nuke).OrderBy(x => Point.SquareDist(vehicle.point, x.point)).ToList().
                            OrderByDescending(x => vehicle.GetBlueprint().gimmeSpace).ToList();
                        if ((!vehicle.HasDriver() && drivers.Count > 0) || (vehicle.HasDriver() && passengers.Count > 0)) {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected) {
                                if (crewSlots == 1) {
                                    forceCursor = Localize.Translate("Pilot {0}", vehlBlueprint.TranslatedNameSingular());
                                } else {
                                    forceCursor = Localize.Translate("Board {0}", vehlBlueprint.TranslatedNameSingular());
                                }
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.drive);
                                if (clicked) {
                                    if (drivers.Count > 0) {
                                        Sound.instance.PlayUnitConfirmation(drivers);
                                    } else if (passengers.Count > 0) {
                                        Sound.instance.PlayUnitConfirmation(passengers);
                                    }
                                    if (!vehicle.HasDriver()) {
                                        drivers[0].MoveTo(vehicle.point, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed());
                                        drivers[0].BoardVehicle(vehicle);
                                        Select.instance.RemoveUnitFromSelection(drivers[0]);
                                        return;
                                    }
                                    List<Unit> vehls = new List<Unit>(UnitsCloseToTile(vehicle.point, 15, false, vehicle.type));
                                    while (vehls.Count > 0 && passengers.Count > 0) {
                                        while (vehls[0].FreeCrewSlots() > 0 && passengers.Count > 0) {
                                            if (!passengers[0].CanBoardVehicle(vehls[0])) {
                                                passengers.RemoveAt(0);
                                                continue;
                                            }
                                            passengers[0].MoveTo(vehls[0].point, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed());
                                            passengers[0].BoardVehicle(vehls[0]);
                                            Select.instance.RemoveUnitFromSelection(passengers[0]);
                                            passengers.RemoveAt(0);
                                        }
                                        vehls.RemoveAt(0);
                                    }
                                    return;
                                }
                            }
                        }
                    }
                }
                // Offers to pick up the clicked unit when it has no workplace. Candidates are
                // selected vehicles that have a driver, have a free slot, list the clicked unit's
                // type among their passengers and are not boats. The option counts as soon as one
                // candidate exists. The cursor and the order use the first candidate, by distance,
                // that the clicked unit can board.
                if(vehicle.GetWorkplace() == null) {
                    List<Unit> vehicles = selUnits.FindAll(x => x.GetBlueprint().isVehicle).FindAll(x => x.HasDriver()).FindAll(x => x.FreeCrewSlots() > 0)
                        .FindAll(x => x.GetBlueprint().passangerTypes.Contains(vehicle.type)).FindAll(x => x.GetBlueprint().movementType != UnitBlueprint.MovementType.water)
                        .OrderBy(x => Point.SquareDist(vehicle.point, x.point)).ToList();
                    if(vehicles.Count > 0) {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected) {
                            for (int i = 0; i < vehicles.Count; i++) {
                                if (vehicle.CanBoardVehicle(vehicles[i])) {
                                    forceCursor = Localize.Translate("Pick up {0}", vehlBlueprint.TranslatedNameSingular());
                                    GameCursor.instance.ForceCursor(GameCursor.CursorType.pickup);
                                    if (clicked) {
                                        vehicles[i].MoveTo(vehicle.point, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed());
                                        vehicle.ClearActions();
                                        vehicle.actions.Add(new ActionDrive(vehicle, vehicles[i]));
                                        Sound.instance.PlayUnitConfirmation(new List<Unit>() { vehicles[i] });
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            //Liberate
            if (biome != null && biome.type == Biome.BiomeType.city && BuildingManager.instance.Liberation(point) < 100f && Tech.TechUnlocked(Tech.TechType.liberateHouse)) {
                // A city tile with Liberation below 100 and the liberateHouse tech unlocked can be
                // repaired by every selected unit except boats and nukes. The hint text is set
                // only when no enemy is on the tile, but the option is still counted and can still
                // be clicked.
                List<Unit> liberants = selUnits.Where(x => x.GetBlueprint().movementType != UnitBlueprint.MovementType.water).Where(x => x.type != Unit.Type.nuke).ToList();
                if(liberants.Count > 0) {
                    multiOptions++;
                    if (multiOptions == multiOptionsSelected) {
                        if (!simManager.sim.horde.EnemyPresent(point)) {
                            forceCursor = Localize.Translate("Repair house");
                        }
                        if (clicked) {
                            foreach(Unit unit in liberants) {
                                if (!Settings.ShiftPressed()) {
                                    unit.ClearActions();
                                }
                                unit.actions.Add(new ActionLiberate(unit, point));
                            }
                            Sound.instance.PlayUnitConfirmation();
                            return;
                        }
                    }
                }
            }
            // The building blocks below only run when a building stands on the clicked tile. Each
            // block may add its own option.
            Building building = BuildingManager.instance.GetBuilding(point, false);
            if (building != null) {
                BuildingBlueprint buildBlueprint = building.GetBlueprint();
                // With enemies on the building's tile, the command becomes an ordinary move.
                // SendUnits then marks the resulting moves as attack moves because of the same
                // enemy check.
                if (simManager.sim.horde.EnemyPresent(point)) {
                    multiOptions++;
                    if (multiOptions == multiOptionsSelected) {
                        if (clicked) {
                            if (GameManager.instance.gameView == GameManager.GameView.ground) {
                                SendSelectedUnitsTo(Ground.instance.groundCam.GetMouseVector().x, Ground.instance.groundCam.GetMouseVector().z);
                            } else {
                                SendSelectedUnitsTo(point);
                            }
                            Sound.instance.PlayUnitConfirmation();
                            return;
                        }
                    }
                }
                // A job is offered when the building has a free job and at least one selected unit
                // is not already among its workers. CheckWorkers runs before the applicants are
                // chosen.
                if (building.HasFreeJob() && selUnits.Except(building.workers).Count() > 0) {
                    building.CheckWorkers();
                    List<Unit> applicants;
                    // The applicants depend on the building. Walls that are not cannons take
                    // persons with ranged damage. Storage buildings ask AcceptsWorker. Every other
                    // building takes persons. Except for walls, jobApplicationWeight is the main
                    // sort key and distance breaks ties.
                    if (buildBlueprint.functionWall && !buildBlueprint.functionCannon) {
                        applicants = selUnits.Where(x => x.GetBlueprint().isPerson).Where(x => x.RangedDamage(true) > 0).
                            OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();
                    } else if (buildBlueprint.functionStorage) {
                        applicants = selUnits.Where(x => building.AcceptsWorker(x)).OrderBy(x => Point.SquareDist(building.point, x.point)).
                            OrderBy(x => x.GetBlueprint().jobApplicationWeight).ToList();
                    } else {
                        applicants = selUnits.Where(x => x.GetBlueprint().isPerson).OrderBy(x => Point.SquareDist(building.point, x.point)).
                            OrderBy(x => x.GetBlueprint().jobApplicationWeight).ToList();
                    }
                    if (applicants.Count > 0) {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected) {
                            if (buildBlueprint.functionWall) {
                                forceCursor = Localize.Translate("Post in {0}", buildBlueprint.TranslatedNameSingular());
                            } else {
                                forceCursor = Localize.Translate("Assign job in {0}", buildBlueprint.TranslatedNameSingular());
                            }
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                            if (clicked) {
                                Sound.instance.PlayUnitConfirmation(applicants);
                                for (int j = 0; j < applicants.Count; j++) {
                                    // HasFreeJob is checked again for each applicant, so once the
                                    // jobs are filled the remaining applicants are not given
                                    // orders.
                                    if (building.HasFreeJob()) {
                                        Unit employee = applicants[j];
                                        // A person assigned to a depot boards the closest free
                                        // cart within range 100, and the cart takes the job
                                        // instead. When no cart is free, the person is employed
                                        // directly.
                                        if (buildBlueprint.functionDepot && !employee.GetBlueprint().isVehicle) {
                                            Unit cart = simManager.sim.areas.FindClosestFreeVehicle(building.point, 100, Unit.Type.cart);
                                            if(cart != null) {
                                                employee.BoardVehicle(cart);
                                                cart.SetWorkplace(building);
                                                Select.instance.RemoveUnitFromSelection(employee);
                                                continue;
                                            }
                                        }
                                        employee.ClearActions();
                                        employee.SetWorkplace(building);
                                        if (buildBlueprint.functionFactory) {
                                            employee.actions.Add(new ActionWork(employee, building));
                                        }
                                        if (buildBlueprint.functionResourceCollector) {
                                            if (buildBlueprint.infiniteResources) {
                                                employee.actions.Add(new ActionWork(employee, building));
                                            } else {
                                                employee.actions.Add(new ActionGatherResource(employee, building));
                                            }
                                        }
                                        // The move to the clicked tile is put ahead of the work
                                        // actions, so the employee reaches the building before
                                        // starting work.
                                        employee.InsertMoveTo(point, ActionMoveTo.MovePriority.high);
                                        // A single applicant stays selected. With several
                                        // applicants, each one assigned is removed from the
                                        // selection.
                                        if (applicants.Count > 1) {
                                            Select.instance.RemoveUnitFromSelection(employee);
                                        }
                                    }
                                }
                                return;
                            }
                        }
                    }
                }
                // An open fitting station offers up to two options: one for units without a ranged
                // weapon and one for units that have a ranged weapon. Both require CanEquipFrom to
                // find at least one useful item for the unit.
                if (buildBlueprint.type == Building.Type.fittingStation && building.status == Building.Status.open) {
                    StorageBuilding fittingStation = building as StorageBuilding;
                    bool meleeShow = false;
                    List<Unit> selectUnits = new List<Unit>();
                    // For each material type, counts how many eligible units could take one. These
                    // counts fill the equipment lines of the hint.
                    int[] totalAmounts = new int[MatManager.NumOfMatTypes()];
                    for (int j = selUnits.Count - 1; j >= 0; j--) {
                        Unit unit = selUnits[j];
                        if (CanEquipFrom(unit, fittingStation, out int[] amounts)) {
                            if (unit.RangedWeapon() == Mats.Type.none) {
                                for (int a = 0; a < amounts.Length; a++) {
                                    totalAmounts[a] += amounts[a];
                                }
                                meleeShow = true;
                            }
                        }
                    }
                    if (meleeShow) {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected) {
                            forceCursor = "";
                            // The training line is added above the list only when at least one of
                            // three particular material types is counted.
                            if(totalAmounts[5] > 0 || totalAmounts[19] > 0 || totalAmounts[21] > 0) {
                                forceCursor += Localize.Translate("Train in melee combat in {0}", buildBlueprint.TranslatedNameSingular()) + "\n";
                            }
                            forceCursor += Localize.Translate("Get equipment:");
                            // Writes one line per material counted. A count of 1 uses the singular
                            // name and larger counts use the plural name; for example, 3 becomes
                            // the count followed by the plural name.
                            for (int i = 0; i < totalAmounts.Length; i++) {
                                if (totalAmounts[i] == 1) {
                                    forceCursor += "\n " + totalAmounts[i] + " " +  MatManager.instance.blueprints[i].TranslatedNameSingular();
                                } else if (totalAmounts[i] > 1) {
                                    forceCursor += "\n " + totalAmounts[i] + " " + MatManager.instance.blueprints[i].TranslatedNamePlural();
                                }
                            }
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.pickup);
                            if (clicked) {
                                for (int j = selUnits.Count - 1; j >= 0; j--) {
                                    Unit unit = selUnits[j];
                                    if (CanEquipFrom(unit, fittingStation, out int[] amounts)) {
                                        if (unit.RangedWeapon() == Mats.Type.none) {
                                            meleeShow = true;
                                            unit.ClearActions();
                                            unit.actions.Add(new ActionEquip(unit, fittingStation));
                                            // After the clear, actions[0] is the new equip action,
                                            // so the move to the station is inserted ahead of it.
                                            unit.InsertMoveTo(point, ActionMoveTo.MovePriority.high, 0.45f, unit.actions[0]);
                                            selectUnits.Add(unit);
                                        }
                                    }
                                }
                                Sound.instance.PlayUnitConfirmation(selectUnits);
                                return;
                            }
                        }
                    }
                    bool rangedShow = false;
                    selectUnits.Clear();
                    for (int j = selUnits.Count - 1; j >= 0; j--) {
                        Unit unit = selUnits[j];
                        if (CanEquipFrom(unit, fittingStation, out int[] amounts)) {
                            if (unit.RangedWeapon() != Mats.Type.none) {
                                for (int a = 0; a < amounts.Length; a++) {
                                    totalAmounts[a] += amounts[a];
                                }
                                rangedShow = true;
                            }
                        }
                    }
                    if (rangedShow) {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected) {
                            forceCursor = "";
                            if (totalAmounts[5] > 0 || totalAmounts[19] > 0 || totalAmounts[21] > 0) {
                                forceCursor += Localize.Translate("Retrain in melee combat in {0}", buildBlueprint.TranslatedNameSingular()) + "\n";
                            }
                            forceCursor += Localize.Translate("Get equipment:");
                            for (int i = 0; i < totalAmounts.Length; i++) {
                                if (totalAmounts[i] == 1) {
                                    forceCursor += "\n " + totalAmounts[i] + " " + MatManager.instance.blueprints[i].TranslatedNameSingular();
                                } else if (totalAmounts[i] > 1) {
                                    forceCursor += "\n " + totalAmounts[i] + " " + MatManager.instance.blueprints[i].TranslatedNamePlural();
                                }
                            }
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.pickup);
                            if (clicked) {
                                for (int j = selUnits.Count - 1; j >= 0; j--) {
                                    Unit unit = selUnits[j];
                                    if (CanEquipFrom(unit, fittingStation, out int[] amounts)) {
                                        if (unit.RangedWeapon() != Mats.Type.none) {
                                            for (int a = 0; a < amounts.Length; a++) {
                                                totalAmounts[a] += amounts[a];
                                            }
                                            unit.ClearActions();
                                            unit.actions.Add(new ActionEquip(unit, fittingStation));
                                            unit.InsertMoveTo(point, ActionMoveTo.MovePriority.high, 0.45f, unit.actions[0]);
                                            selectUnits.Add(unit);
                                        }
                                    }
                                }
                                Sound.instance.PlayUnitConfirmation(selectUnits);
                                return;
                            }
                        }
                    }
                }
                // Works the same way as the fitting station, but splits units by melee weapon:
                // units without one get the training option and units with one get the retraining
                // option.
                if (buildBlueprint.type == Building.Type.firingRange && building.status == Building.Status.open) {
                    StorageBuilding firingRange = building as StorageBuilding;
                    bool meleeShow = false;
                    List<Unit> selectUnits = new List<Unit>();
                    int[] totalAmounts = new int[MatManager.NumOfMatTypes()];
                    for (int j = selUnits.Count - 1; j >= 0; j--) {
                        Unit unit = selUnits[j];
                        if (CanEquipFrom(unit, firingRange, out int[] amounts)) {
                            if (unit.MeleeWeapon() == Mats.Type.none) {
                                for (int a = 0; a < amounts.Length; a++) {
                                    totalAmounts[a] += amounts[a];
                                }
                                meleeShow = true;
                            }
                        }
                    }
                    if (meleeShow) {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected) {
                            forceCursor = "";
                            // The training line is added only when at least one of three
                            // particular material types is counted.
                            if (totalAmounts[6] > 0 || totalAmounts[16] > 0 || totalAmounts[20] > 0) {
                                forceCursor += Localize.Translate("Train in ranged combat in {0}", buildBlueprint.TranslatedNameSingular()) + "\n";
                            }
                            forceCursor += Localize.Translate("Get equipment:");
                            for (int i = 0; i < totalAmounts.Length; i++) {
                                if (totalAmounts[i] == 1) {
                                    forceCursor += "\n " + totalAmounts[i] + " " + MatManager.instance.blueprints[i].TranslatedNameSingular();
                                } else if (totalAmounts[i] > 1) {
                                    forceCursor += "\n " + totalAmounts[i] + " " + MatManager.instance.blueprints[i].TranslatedNamePlural();
                                }
                            }
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.pickup);
                            if (clicked) {
                                for (int j = selUnits.Count - 1; j >= 0; j--) {
                                    Unit unit = selUnits[j];
                                    if (CanEquipFrom(unit, firingRange, out int[] amounts)) {
                                        if (unit.MeleeWeapon() == Mats.Type.none) {
                                            for (int a = 0; a < amounts.Length; a++) {
                                                totalAmounts[a] += amounts[a];
                                            }
                                            unit.ClearActions();
                                            unit.actions.Add(new ActionEquip(unit, firingRange));
                                            unit.InsertMoveTo(point, ActionMoveTo.MovePriority.high, 0.45f, unit.actions[0]);
                                            selectUnits.Add(unit);
                                        }
                                    }
                                }
                                Sound.instance.PlayUnitConfirmation(selectUnits);
                                return;
                            }
                        }
                    }
                    bool rangedShow = false;
                    selectUnits.Clear();
                    for (int j = selUnits.Count - 1; j >= 0; j--) {
                        Unit unit = selUnits[j];
                        if (CanEquipFrom(unit, firingRange, out int[] amounts)) {
                            if (unit.MeleeWeapon() != Mats.Type.none) {
                                for (int a = 0; a < amounts.Length; a++) {
                                    totalAmounts[a] += amounts[a];
                                }
                                rangedShow = true;
                            }
                        }
                    }
                    if (rangedShow) {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected) {
                            forceCursor = "";
                            if (totalAmounts[6] > 0 || totalAmounts[16] > 0 || totalAmounts[20] > 0) {
                                forceCursor += Localize.Translate("Retrain in ranged combat in {0}", buildBlueprint.TranslatedNameSingular()) + "\n";
                            }
                            forceCursor += Localize.Translate("Get equipment:");
                            for (int i = 0; i < totalAmounts.Length; i++) {
                                if (totalAmounts[i] == 1) {
                                    forceCursor += "\n " + totalAmounts[i] + " " + MatManager.instance.blueprints[i].TranslatedNameSingular();
                                } else if (totalAmounts[i] > 1) {
                                    forceCursor += "\n " + totalAmounts[i] + " " + MatManager.instance.blueprints[i].TranslatedNamePlural();
                                }
                            }
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.pickup);
                            if (clicked) {
                                for (int j = selUnits.Count - 1; j >= 0; j--) {
                                    Unit unit = selUnits[j];
                                    if (CanEquipFrom(unit, firingRange, out int[] amounts)) {
                                        if (unit.MeleeWeapon() != Mats.Type.none) {
                                            for (int a = 0; a < amounts.Length; a++) {
                                                totalAmounts[a] += amounts[a];
                                            }
                                            unit.ClearActions();
                                            unit.actions.Add(new ActionEquip(unit, firingRange));
                                            unit.InsertMoveTo(point, ActionMoveTo.MovePriority.high, 0.45f, unit.actions[0]);
                                            if (selUnits.Count > 1) {
                                                selectUnits.Add(unit);
                                            }
                                        }
                                    }
                                }
                                Sound.instance.PlayUnitConfirmation(selectUnits);
                                return;
                            }
                        }
                    }
                }
                //replace soldiers with housekeepers...
                if (!building.GetBlueprint().functionWall) {
                    // Not offered on walls. It needs at least one recruit or veteran among the
                    // building's workers, a housekeeper in the selection, and at least one
                    // selected unit that does not already work there.
                    if(building.workers.Any(unit => unit.type == Unit.Type.recruit || unit.type == Unit.Type.veteran)) {
                        if (selUnits.Any(unit => unit.type == Unit.Type.housekeeper) && selUnits.Except(building.workers).Count() > 0) {
                            building.CheckWorkers();
                            List<Unit> replacements = selUnits.Where(unit => unit.type == Unit.Type.housekeeper).
                                OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();
                            if (replacements.Count > 0) {
                                multiOptions++;
                                if (multiOptions == multiOptionsSelected) {
                                    forceCursor = Localize.Translate("Replace soldiers with housekeepers");
                                    GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                                    if (clicked) {
                                        Sound.instance.PlayUnitConfirmation(replacements);
                                        for (int j = 0; j < replacements.Count; j++) {
                                            if (building.workers.Any(x => x.type == Unit.Type.recruit || x.type == Unit.Type.veteran)) {
                                                // For each housekeeper, a veteran is removed before
                                                // a recruit, and each call passes the housekeeper's
                                                // tile. The housekeeper is hired only if a removal
                                                // succeeded, so no more housekeepers are hired than
                                                // soldiers are removed.
                                                if (building.RemoveWorkerOfType(Unit.Type.veteran, replacements[j].point) || building.RemoveWorkerOfType(Unit.Type.recruit, replacements[j].point)) {
                                                    Unit employee = replacements[j];
                                                    employee.ClearActions();
                                                    employee.SetWorkplace(building);
                                                    if (buildBlueprint.functionFactory) {
                                                        employee.actions.Add(new ActionWork(employee, building));
                                                    }
                                                    if (buildBlueprint.functionResourceCollector) {
                                                        if (buildBlueprint.infiniteResources) {
                                                            employee.actions.Add(new ActionWork(employee, building));
                                                        } else {
                                                            employee.actions.Add(new ActionGatherResource(employee, building));
                                                        }
                                                    }
                                                    employee.InsertMoveTo(point, ActionMoveTo.MovePriority.high);
                                                    if (replacements.Count > 1) {
                                                        Select.instance.RemoveUnitFromSelection(employee);
                                                    }
                                                }
                                            }
                                        }
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
                // Carts can replace person workers in storage buildings and construction offices
                // whose allowed workers include carts.
                if (buildBlueprint.functionStorage || buildBlueprint.functionConstructionOffice) {
                    if (buildBlueprint.allowedWorkers.Contains(Unit.Type.cart)) {
                        if (building.workers.Any(unit => unit.GetBlueprint().isPerson)) {
                            if (selUnits.Any(unit => unit.type == Unit.Type.cart) && selUnits.Except(building.workers).Count() > 0) {
                                building.CheckWorkers();
                                List<Unit> replacements = selUnits.Where(unit => unit.type == Unit.Type.cart).
                                    OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();
                                if (replacements.Count > 0) {
                                    multiOptions++;
                                    if (multiOptions == multiOptionsSelected) {
                                        forceCursor = Localize.Translate("Replace workers with carts");
                                        GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                                        if (clicked) {
                                            Sound.instance.PlayUnitConfirmation(replacements);
                                            for (int j = 0; j < replacements.Count; j++) {
                                                if (building.workers.Any(x => x.GetBlueprint().isPerson)) {
                                                    // Removal is tried in this order: elite, veteran,
                                                    // recruit, housekeeper. The || stops at the first
                                                    // successful removal, so each cart replaces at most
                                                    // one person.
                                                    if (building.RemoveWorkerOfType(Unit.Type.elite, replacements[j].point) || building.RemoveWorkerOfType(Unit.Type.veteran, replacements[j].point) ||
                                                        building.RemoveWorkerOfType(Unit.Type.recruit, replacements[j].point) || building.RemoveWorkerOfType(Unit.Type.housekeeper, replacements[j].point)) {
                                                        Unit employee = replacements[j];
                                                        employee.ClearActions();
                                                        employee.SetWorkplace(building);
                                                        employee.InsertMoveTo(point, ActionMoveTo.MovePriority.high);
                                                        if (replacements.Count > 1) {
                                                            Select.instance.RemoveUnitFromSelection(employee);
                                                        }
                                                    }
                                                }
                                            }
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Trucks can replace persons or carts. Carts are the last type tried, after all
                // person types.
                if (buildBlueprint.functionStorage || buildBlueprint.functionConstructionOffice) {
                    if (buildBlueprint.allowedWorkers.Contains(Unit.Type.truck)) {
                        if (building.workers.Any(unit => unit.GetBlueprint().isPerson || unit.type == Unit.Type.cart)) {
                            if (selUnits.Any(unit => unit.type == Unit.Type.truck) && selUnits.Except(building.workers).Count() > 0) {
                                building.CheckWorkers();
                                List<Unit> replacements = selUnits.Where(unit => unit.type == Unit.Type.truck).
                                    OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();
                                if (replacements.Count > 0) {
                                    multiOptions++;
                                    if (multiOptions == multiOptionsSelected) {
                                        forceCursor = Localize.Translate("Replace workers with trucks");
                                        GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                                        if (clicked) {
                                            Sound.instance.PlayUnitConfirmation(replacements);
                                            for (int j = 0; j < replacements.Count; j++) {
                                                if (building.workers.Any(x => x.GetBlueprint().isPerson || x.type == Unit.Type.cart)) {
                                                    if (building.RemoveWorkerOfType(Unit.Type.elite, replacements[j].point) || building.RemoveWorkerOfType(Unit.Type.veteran, replacements[j].point) ||
                                                        building.RemoveWorkerOfType(Unit.Type.recruit, replacements[j].point) || building.RemoveWorkerOfType(Unit.Type.housekeeper, replacements[j].point) ||
                                                        building.RemoveWorkerOfType(Unit.Type.cart, replacements[j].point)) {
                                                        Unit employee = replacements[j];
                                                        employee.ClearActions();
                                                        employee.SetWorkplace(building);
                                                        employee.InsertMoveTo(point, ActionMoveTo.MovePriority.high);
                                                        if (replacements.Count > 1) {
                                                            Select.instance.RemoveUnitFromSelection(employee);
                                                        }
                                                    }
                                                }
                                            }
                                            return;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                //replace rafts with barges...
                if(building.type == Building.Type.port) {
                    // At a port, barges can replace rafts one for one. A barge is hired only after
                    // a raft removal succeeds.
                    if (building.workers.Any(unit => unit.type == Unit.Type.raft)) {
                        if (selUnits.Any(unit => unit.type == Unit.Type.barge) && selUnits.Except(building.workers).Count() > 0) {
                            building.CheckWorkers();
                            List<Unit> replacements = selUnits.Where(unit => unit.type == Unit.Type.barge).
                                OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();
                            if (replacements.Count > 0) {
                                multiOptions++;
                                if (multiOptions == multiOptionsSelected) {
                                    forceCursor = Localize.Translate("Replace rafts with barges");
                                    GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                                    if (clicked) {
                                        Sound.instance.PlayUnitConfirmation(replacements);
                                        for (int j = 0; j < replacements.Count; j++) {
                                            if (building.workers.Any(x => x.type == Unit.Type.raft) && building.RemoveWorkerOfType(Unit.Type.raft, replacements[j].point)) {
                                                Unit employee = replacements[j];
                                                employee.ClearActions();
                                                employee.SetWorkplace(building);
                                                employee.InsertMoveTo(point, ActionMoveTo.MovePriority.high);
                                                if (replacements.Count > 1) {
                                                    Select.instance.RemoveUnitFromSelection(employee);
                                                }
                                            }
                                        }
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
                // An open port whose rally point is not its own tile lets every selected unit
                // except housekeepers rally to it. Shift is passed inverted as the second argument
                // of RallyTo.
                if(building.type == Building.Type.port && building.rallyPoint != building.point &&
                    building.status == Building.Status.open) {
                    List<Unit> workers = selUnits.Where(x => x.type != Unit.Type.housekeeper).ToList();
                    if (workers.Count > 0) {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected) {
                            forceCursor = Localize.Translate("Go to ship transfer");
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.drive);
                            if (clicked) {
                                foreach (Unit unit in workers) {
                                    unit.RallyTo(building.point, !Settings.ShiftPressed());
                                }
                                Sound.instance.PlayUnitConfirmation(workers);
                                return;
                            }
                        }
                    }
                }
                // Open hospitals take persons below 80 percent of their maximum hit points, the
                // most injured first. For example, at 100 maximum, a unit at 79.9 qualifies and
                // one at 80 does not.
                if (buildBlueprint.functionHospital &&
                    building.status == Building.Status.open) {
                    List<Unit> patients = selUnits.Where(x => x.GetBlueprint().isPerson).
                        Where(x => x.Health() < x.GetBlueprint().hitpoints * 0.8f).OrderBy(x => x.Health()).ToList();
                    if (patients.Count > 0) {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected) {
                            HospitalBuilding hospital = building as HospitalBuilding;
                            forceCursor = Localize.Translate("Get medical treatment in {0}", buildBlueprint.TranslatedNameSingular());
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.heal);
                            if (clicked) {
                                for (int j = 0; j < patients.Count; j++) {
                                    patients[j].ClearActions();
                                    patients[j].actions.Add(new ActionInHospital(patients[j], hospital));
                                    // Units that go to the hospital leave the selection only when
                                    // more than one unit is selected.
                                    if (selUnits.Count > 1) {
                                        Select.instance.RemoveUnitFromSelection(patients[j]);
                                    }
                                }
                                Sound.instance.PlayUnitConfirmation(patients);
                                return;
                            }
                        }

                    }
                }
                // A launch pad without a nuke accepts the first nearest selected unit that carries
                // a nuke. The unit moves to the pad, and the pad records that nuke in
                // nukeOnThaWay.
                if (buildBlueprint.type == Building.Type.launchPad && building.status == Building.Status.open) {
                    LaunchPadBuilding launchPad = building as LaunchPadBuilding;
                    if (launchPad.NukeStatus() == LaunchPadBuilding.NukeInstalation.none) {
                        List<Unit> canarry = selUnits.Where(x => x.NukeInCargo() != null).OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();
                        if (canarry.Count > 0) {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected) {
                                forceCursor = Localize.Translate("Install nuke");
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                                if (clicked) {
                                    canarry[0].MoveTo(building.point, ActionMoveTo.MovePriority.high, null, true);
                                    launchPad.nukeOnThaWay = canarry[0].NukeInCargo();
                                    Sound.instance.PlayUnitConfirmation();
                                    return;
                                }
                            }
                        }
                    }
                }

                if (buildBlueprint.type == Building.Type.spaceShuttleRamp && building.status == Building.Status.open) {
                    LaunchPadBuilding launchPad = building as LaunchPadBuilding;
                    if (launchPad.OcupiedSpace() < LaunchPadBuilding.passangerCapacity) {
                        // The allowed passenger types come from the space shuttle's blueprint.
                        List<Unit.Type> ptypes = blueprints[(int)Unit.Type.spaceShuttle].passangerTypes;
                        List<Unit> passangers = selUnits.Where(x => ptypes.Contains(x.type)).Where(x => x.NukeInCargo() == null).
                            OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();
                        if (passangers.Count > 0) {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected) {
                                forceCursor = Localize.Translate("Board space shuttle");
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.enter);
                                if (clicked) {
                                    // Starts from the space already taken and adds each
                                    // passenger's space after boarding it. The capacity check runs
                                    // before each passenger, so boarding stops at the first
                                    // passenger met once the total has reached capacity.
                                    int spaceOcc = launchPad.OcupiedSpace();
                                    for(int j = 0; j < passangers.Count; j++) {
                                        if (spaceOcc >= LaunchPadBuilding.passangerCapacity) {
                                            break;
                                        }
                                        passangers[j].ClearActions();
                                        passangers[j].SetWorkplace(null);
                                        passangers[j].actions.Add(new ActionBoardSpaceShuttle(passangers[j], building));
                                        spaceOcc += launchPad.SpaceOfUnit(passangers[j]);
                                        Select.instance.RemoveUnitFromSelection(passangers[j]);
                                    }
                                    Sound.instance.PlayUnitConfirmation();
                                    return;
                                }
                            }
                        }
                    }
                }

                // Any open StorageBuilding offers supply pickup. Only units with more than 1 free
                // capacity, with supplies ready for them here and without a deliverMats action
                // already scheduled take part.
                if (building is StorageBuilding && building.status == Building.Status.open) {
                    StorageBuilding storageBuilding = building as StorageBuilding;
                    //deliver supplies
                    List<Unit> canPickSupplies = selUnits.Where(x => x.mats.TotalFreeCapacity() > 1).Where(x => storageBuilding.HasReadySuplies(x)).
                        Where(x => !x.ActionTypeScheduled(Action.Type.deliverMats)).OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();
                    if(canPickSupplies.Count > 0) {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected) {
                            forceCursor = Localize.Translate("Pick up supplies from {0}", storageBuilding.GetBlueprint().TranslatedNameSingular());
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.pickup);
                            if (clicked) {
                                // Starts from the amount of each supply material available in the
                                // store. Each unit's share is subtracted, never going below zero,
                                // and units stop being sent once everything is covered. For
                                // example, with 10 available and 6 per unit, the first unit leaves
                                // 4, the second brings it to 0, and the loop stops after that
                                // second unit.
                                int[] requestedAmounts = new int[MatManager.NumOfMatTypes()];
                                for (int i = 0; i < requestedAmounts.Length; i++) {
                                    if (MatManager.instance.blueprints[i].isSupply) {
                                        requestedAmounts[i] = storageBuilding.storage.NumOfMats(i, MatContainer.MatAmountParam.available);
                                    }
                                }
                                Sound.instance.PlayUnitConfirmation(canPickSupplies);
                                for (int j = 0; j < canPickSupplies.Count; j++) {
                                    canPickSupplies[j].ClearActions();
                                    int[] available = storageBuilding.ReadySupplyMats(canPickSupplies[j]);
                                    for (int i = 0; i < available.Length; i++) {
                                        if (requestedAmounts[i] > available[i]) {
                                            requestedAmounts[i] -= available[i];
                                        } else {
                                            requestedAmounts[i] = 0;
                                        }
                                    }
                                    ActionDeliverMats deliveryMats = new ActionDeliverMats(canPickSupplies[j], storageBuilding, ActionDeliverMats.DeliverDirection.fromBuilding, available);
                                    canPickSupplies[j].actions.Add(deliveryMats);
                                    // The move to the store is inserted ahead of the delivery
                                    // action, so the unit collects on arrival.
                                    canPickSupplies[j].InsertMoveTo(storageBuilding.point, ActionMoveTo.MovePriority.high, deliveryMats);
                                    // After the delivery, the unit steps to a random neighbouring
                                    // cell it can stand on, if one exists, so it does not stay on
                                    // the store's tile.
                                    Point cellIn = Grid.Around8PointRandom(storageBuilding.point, canPickSupplies[j].GetBlueprint().movementType);
                                    if (cellIn != null) {
                                        canPickSupplies[j].actions.Add(new ActionMoveTo(canPickSupplies[j], cellIn, ActionMoveTo.MovePriority.high));
                                    }
                                    bool stopCheck = true;
                                    for (int i = 0; i < requestedAmounts.Length; i++) {
                                        if (requestedAmounts[i] > 0) {
                                            stopCheck = false;
                                        }
                                    }
                                    if (stopCheck) {
                                        break;
                                    }
                                }
                                return;
                            }
                        }
                    }
                }
                // An open vehicle factory offers two options. One lets persons outside a vehicle
                // fetch a stored vehicle they can drive; the second sort makes unit type, highest
                // first, the main key. The other sends damaged vehicles of a type the factory
                // produces for repairs.
                if (buildBlueprint.functionVehicleFactory && building.status == Building.Status.open) {
                    FactoryBuilding garage = building as FactoryBuilding;
                    Unit.Type[] vehicleTypes = garage.VehiclesStored();
                    if (vehicleTypes.Length > 0) {
                        List<Unit> vehicleDrivers = selUnits.Where(x => x.GetBlueprint().isPerson).Where(x => VehiclesDrivenBy(vehicleTypes, x)).
                            Where(x => x.inVehicle == null).
                            OrderBy(x => Point.SquareDist(building.point, x.point)).OrderByDescending(x => (int)x.type).ToList();
                        if (vehicleDrivers.Count > 0) {
                            multiOptions++;
                            if (multiOptions == multiOptionsSelected) {
                                //pick up
                                int typeIndex = -1;
                                // Goes through the stored vehicle types from last to first,
                                // skipping types that are disabled or out of stock and skipping
                                // tanks in the demo. typeIndex becomes the first such type that
                                // some selected driver can drive, and the loop stops there. On a
                                // click, pickup orders go out before that check, taking drivers
                                // from the end of the list, at most as many as that type has in
                                // stock.
                                for (int i = vehicleTypes.Length - 1; i >= 0; i--) {
                                    int vehicleCount = garage.storage.NumOfMats(blueprints[(int)vehicleTypes[i]].matType, MatContainer.MatAmountParam.stored);
                                    if (garage.storage.enabled[(int)blueprints[(int)vehicleTypes[i]].matType] && vehicleCount != 0) {
                                        if (GameManager.instance.isDemo && vehicleTypes[i] == Unit.Type.tank) {
                                            continue;
                                        }
                                        if (typeIndex == -1) {
                                            for (int j = 0; j < vehicleDrivers.Count; j++) {
                                                if (blueprints[(int)vehicleTypes[i]].driverTypes.Contains(vehicleDrivers[j].type)) {
                                                    typeIndex = (int)vehicleTypes[i];
                                                    break;
                                                }
                                            }
                                        }
                                        if (clicked) {
                                            Sound.instance.PlayUnitConfirmation(vehicleDrivers);
                                            int vehicleRetrieved = 0;
                                            //actionPickupVehicle
                                            for (int j = vehicleDrivers.Count - 1; j >= 0; j--) {
                                                if (vehicleRetrieved < vehicleCount) {
                                                    vehicleDrivers[j].ClearActions();
                                                    vehicleDrivers[j].actions.Add(new ActionPickupVehicle(vehicleDrivers[j], garage));
                                                    if (vehicleDrivers.Count > 1) {
                                                        Select.instance.RemoveUnitFromSelection(vehicleDrivers[j]);
                                                    }
                                                    // Drivers who are given a pickup are removed from
                                                    // the list, so a later vehicle type cannot order
                                                    // them again.
                                                    vehicleDrivers.RemoveAt(j);
                                                    vehicleRetrieved++;
                                                }
                                            }
                                        }
                                        if (typeIndex > -1) {
                                            break;
                                        }
                                    }
                                }
                                GameCursor.instance.ForceCursor(GameCursor.CursorType.drive);
                                if (typeIndex > -1) {
                                    forceCursor = Localize.Translate("Pick up {0} from {1}", blueprints[typeIndex].TranslatedNameSingular(), garage.GetBlueprint().TranslatedNameSingular());
                                }
                                // A click returns here whether or not a vehicle type matched. The
                                // cursor was set either way, but hint text appears only when
                                // typeIndex was found.
                                if (clicked) {
                                    return;
                                }
                            }
                        }
                    }
                    List<Unit> repairs = selUnits.Where(x => x.GetBlueprint().isVehicle).Where(x => x.Health() < x.GetBlueprint().hitpoints).
                        Where(x => garage.ProducesVehicle(x.type)).OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();
                    if (repairs.Count > 0) {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected) {
                            forceCursor = Localize.Translate("Send for repairs");
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.heal);
                            if (clicked) {
                                Sound.instance.PlayUnitConfirmation(repairs);
                                for (int j = 0; j < repairs.Count; j++) {
                                    repairs[j].ClearActions();
                                    repairs[j].actions.Add(new ActionGetRepairs(repairs[j], garage));
                                    if (repairs.Count > 1) {
                                        Select.instance.RemoveUnitFromSelection(repairs[j]);
                                    }
                                }
                                return;
                            }
                        }
                    }
                }
                // Repair stations take damaged vehicles other than boats. After the repairs, each
                // vehicle moves back, at low priority, to the tile it stood on when ordered.
                if (buildBlueprint.functionRepairStation && building.status == Building.Status.open) {
                    List<Unit> repairs = selUnits.Where(x => x.GetBlueprint().isVehicle).Where(x => x.Health() < x.GetBlueprint().hitpoints).
                        Where(x => x.GetBlueprint().movementType != UnitBlueprint.MovementType.water).OrderBy(x => Point.SquareDist(building.point, x.point)).ToList();
                    if (repairs.Count > 0) {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected) {
                            forceCursor = Localize.Translate("Send for repairs");
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.heal);
                            if (clicked) {
                                Sound.instance.PlayUnitConfirmation(repairs);
                                for (int j = 0; j < repairs.Count; j++) {
                                    repairs[j].ClearActions();
                                    repairs[j].actions.Add(new ActionGetRepairs(repairs[j], building));
                                    repairs[j].actions.Add(new ActionMoveTo(repairs[j], repairs[j].point, ActionMoveTo.MovePriority.low, null));
                                    if (repairs.Count > 1) {
                                        Select.instance.RemoveUnitFromSelection(repairs[j]);
                                    }
                                }
                                return;
                            }
                        }
                    }
                }
                // Offered for buildings under construction or below full health, to persons, carts
                // and trucks. With stable LINQ sorting, mats carried is the main key, then
                // jobApplicationWeight, then distance, so emptier carriers are chosen first.
                if (building.status == Building.Status.construction || building.Health() < building.GetBlueprint().hitpoints) {
                    List<Unit> constructants = selUnits.Where(x => x.GetBlueprint().isPerson || x.type == Unit.Type.cart || x.type == Unit.Type.truck).
                        OrderBy(x => Point.SquareDist(building.point, x.point)).OrderBy(x => x.GetBlueprint().jobApplicationWeight).
                        OrderBy(x => x.mats.TotalNumOfMats()).ToList();
                    if (constructants.Count > 0) {
                        multiOptions++;
                        if (multiOptions == multiOptionsSelected) {
                            forceCursor = Localize.Translate("Construct {0}", buildBlueprint.TranslatedNameSingular());
                            GameCursor.instance.ForceCursor(GameCursor.CursorType.construct);
                            if (clicked) {
                                Sound.instance.PlayUnitConfirmation(constructants);
                                // Units are assigned to the first building in the list until their
                                // summed mat capacity reaches that building's material need. The
                                // first building is then dropped, so later units go to the next
                                // one. For example, with a need of 20 and capacity 8 each, units
                                // one to three go to the first building (8, 16, 24).
                                int amount = buildBlueprint.AmountOfConstructionMats(building.point);
                                int sumAmount = 0;
                                List<Building> buildings = new List<Building>();
                                buildings.Add(building);
                                //build in line....
                                if (buildBlueprint.constructInLine) {
                                    // Buildings that construct in line also pull in other
                                    // construction sites of the same type within range 30, and
                                    // these are served after the clicked one.
                                    buildings.AddRange(simManager.sim.areas.GetBuildings(building.point, building.type, 30, Building.Status.construction));
                                }
                                for (int i = 0; i < constructants.Count; i++) {
                                    if(buildings.Count == 0) {
                                        break;
                                    }
                                    Unit unit = constructants[i];
                                    unit.ClearActions();
                                    unit.actions.Add(new ActionConstruct(unit, buildings[0]));
                                    sumAmount += unit.mats.capacity;
                                    if (constructants.Count > 1) {
                                        Select.instance.RemoveUnitFromSelection(unit);
                                    }
                                    if (sumAmount >= amount) {
                                        if (buildings.Count <= 0) {
                                            break;
                                        }
                                        buildings.RemoveAt(0);
                                    }
                                }
                                return;
                            }
                        }
                    }
                }
            }
            //exit vehicle
            if (CanMoveOver(UnitBlueprint.MovementType.ground, point)) {
                // On a ground-passable tile, boats carrying more than one seated crew can
                // disembark. Each boat gets a deploy action toward the tile, preceded by a move to
                // the shoreIn point that FindShore returns. Boats without a shore pair get no
                // order but are still counted for the option.
                List<Unit> drivers = selUnits.FindAll(x => x.GetBlueprint().movementType == UnitBlueprint.MovementType.water).
                    FindAll(x => x.NumOfSeatedCrew() > 1);
                if (drivers.Count > 0) {
                    multiOptions++;
                    if(multiOptions == multiOptionsSelected) {
                        forceCursor = Localize.Translate("Disembark");
                        GameCursor.instance.ForceCursor(GameCursor.CursorType.moveTo);
                        if (clicked) {
                            for (int d = 0; d < drivers.Count; d++) {
                                if (Utils.FindShore(drivers[d].point, point, out Point shoreIn, out Point shoreOut)) {
                                    drivers[d].ClearActions();
                                    drivers[d].actions.Add(new ActionDeploy(drivers[d], point, shoreIn));
                                    drivers[d].InsertMoveTo(shoreIn, ActionMoveTo.MovePriority.high, drivers[d].actions[0]);
                                }
                            }
                            Sound.instance.PlayUnitConfirmation(drivers);
                            return;
                        }
                    }
                }
            }

            // Reached only when no option above handled the click: a plain move. The ground view
            // uses the exact world position under the mouse, and the orbital view uses the tile
            // with a random offset.
            if (clicked) {
                if (GameManager.instance.gameView == GameManager.GameView.ground) {
                    SendSelectedUnitsTo(Ground.instance.groundCam.GetMouseVector().x, Ground.instance.groundCam.GetMouseVector().z);
                } else {
                    SendSelectedUnitsTo(point);
                }
            }
            // Tab cycles through the commands counted on this call. A selection past the last one
            // wraps back to 1, which also corrects it when the cursor moves to a target with fewer
            // options.
            if (Input.GetKeyDown(KeyCode.Tab)) {
                multiOptionsSelected++;
            }
            if(multiOptionsSelected > multiOptions) {
                multiOptionsSelected = 1;
            }
            if(forceCursor != "") {
                // The Tab hint is added whenever more than one command applies to the target.
                if (multiOptions == 1) {
                    CursorInfo.forceString = forceCursor;
                } else {
                    CursorInfo.forceString = forceCursor + "\n" + Localize.Translate("TAB-change command");
                }
            }
        }

        /// <summary>
        /// For each material type other than index 0 that is enabled in the station and has an
        /// available amount, marks 1 in amounts if the unit lacks that equipment and can equip it.
        /// Returns true when at least one type was marked, so each entry of amounts is 0 or 1 for a
        /// single unit.
        /// </summary>
        private bool CanEquipFrom(Unit unit, StorageBuilding fittingStation, out int[] amounts) {
            bool worthIt = false;
            amounts = new int[MatManager.NumOfMatTypes()];
            for (int i = 1; i < MatManager.NumOfMatTypes(); i++) {
                if (fittingStation.storage.enabled[i] && fittingStation.storage.NumOfMats(i, MatContainer.MatAmountParam.available) > 0) {
                    if (!unit.HasEquipment((Mats.Type)i)) {
                        if (unit.CanEquip((Mats.Type)i)) {
                            worthIt = true;
                            amounts[i]++;
                        }
                    }
                }
            }
            return worthIt;
        }

        /// <summary>
        /// Looks the unit's ID up in the ground spawner's dictionary and returns null when the unit
        /// has no spawned object.
        /// </summary>
        public UnitObject GetUnitObject(Unit unit) {
            UnitObject spawned;
            if (Ground.instance.unitSpawner.spawned.TryGetValue(unit.ID, out spawned)) {
                return spawned;
            }
            return null;
        }

        /// <summary>
        /// Adds SimRandom.Value01 to each tile coordinate, so units sent to a tile do not all aim
        /// at its corner, then plays the move sound.
        /// </summary>
        private void SendSelectedUnitsTo(Point point) {
            SendUnits(point.x + SimRandom.Value01(), point.y + SimRandom.Value01(), Select.instance.selectedUnits);
            Sound.instance.PlayUnitMovement();
        }

        /// <summary>
        /// Passes the exact world coordinates from the ground view through without any random
        /// offset.
        /// </summary>
        private void SendSelectedUnitsTo(float x, float z) {
            SendUnits(x, z, Select.instance.selectedUnits);
            Sound.instance.PlayUnitMovement();
        }

        /// <summary>
        /// Same offset as the tile version above, but for any list of units and without sound.
        /// </summary>
        public void SendUnits(Point point, List<Unit> units) {
            SendUnits(point.x + SimRandom.Value01(), point.y + SimRandom.Value01(), units);
        }

        /// <summary>
        /// Sends a single unit straight to (x, z). In a group, the first unit goes to that exact
        /// point and the others to random spots within spreadRadius, or to the centre band of the
        /// target tile when their spot is impassable. Everything returns early while
        /// dontClusterLine is running or when the list is empty.
        /// </summary>
        public void SendUnits(float x, float z, List<Unit> units) {
            if(dontClusterLine > 0) {
                return;
            }
            Point to = Grid.Vec3ToPoint(new Vector3(x, 0, z));
            if (units.Count == 0) {
                return;
            }
            if (units.Count == 1) {
                RemoveHealReturn(units[0]);
                units[0].MoveTo(x, z, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed());
            } else {
                pathBufferLong = null;
                unitBufferLong.Clear();
                // A long shared path is computed only for more than 10 units without Shift, when
                // the first unit is farther from the target than the area size times the
                // long-pathfinder threshold for ground movement.
                if (units.Count > 10 && !Settings.ShiftPressed() && 
                    Point.Distance(units[0].point, to) > Area.areaSize * ActionMoveTo.SwitchToLongPathfinderThreshhold(UnitBlueprint.MovementType.ground)) {
                    BufferPathsLong(to);
                }
                float allMoveArea = 0;
                foreach (Unit unit in units) {
                    allMoveArea += unit.GetBlueprint().gimmeSpace;
                }
                // Radius of a circle whose area is the group's total gimmeSpace divided by
                // maxUnitsOnTile. For example, 20 units with gimmeSpace 1 give 20 / 40 = 0.5, and
                // sqrt(0.5 / 3.14) is about 0.40.
                float spreadRadius = Mathf.Sqrt((allMoveArea / maxUnitsOnTile) / 3.14f);
                for (int i = 0; i < units.Count; i++) {
                    if (i == 0) {
                        RemoveHealReturn(units[0]);
                        units[0].MoveTo(x, z, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed());
                    } else {
                        Unit unit = units[i];
                        RemoveHealReturn(unit);
                        Vector2 deviation = UnityEngine.Random.insideUnitCircle;
                        Vector3 worldPoint = new Vector3(x + deviation.x * spreadRadius, 0f, z + deviation.y * spreadRadius);
                        Point point = Grid.Vec3ToPoint(worldPoint);
                        // Buffered units receive a new ActionMoveTo built on the shared long path.
                        // The goal is their spread tile when they can stand on it, and the exact
                        // target tile otherwise.
                        if (pathBufferLong != null && unitBufferLong.Contains(unit)) {
                            unit.ClearActions();
                            if (CanMoveOver(blueprints[(int)unit.type].movementType, point)) {
                                unit.actions.Add(new ActionMoveTo(unit, pathBufferLong.longPath, unit.point, point));
                            } else {
                                unit.actions.Add(new ActionMoveTo(unit, pathBufferLong.longPath, unit.point, to));
                            }
                        } else if (CanMoveOver(blueprints[(int)unit.type].movementType, point)) {
                            unit.MoveTo(worldPoint.x, worldPoint.z, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed());
                        } else {
                            // The offset Value01 × 0.5 + 0.25 lies between 0.25 and 0.75 when
                            // Value01 is between 0 and 1, keeping the fallback target away from
                            // the tile edges.
                            unit.MoveTo(to.x + SimRandom.Value01() * 0.5f + 0.25f, to.y + SimRandom.Value01() * 0.5f + 0.25f, ActionMoveTo.MovePriority.high, null, !Settings.ShiftPressed());
                        }
                    }
                }
            }
            // If enemies are on the target tile, each unit whose current action is a move is
            // switched to an attack move.
            if (simManager.sim.horde.EnemyPresent(to)) {
                foreach (Unit unit in units) {
                    if (unit.CurrentActionType() == Action.Type.moveTo) {
                        (unit.CurrentAction() as ActionMoveTo).attackMove = true;
                    }
                }
            }
        }

        /// <summary>
        /// Computes a ground path from the first selected unit's tile to the target, with 8000
        /// passed as the last argument. The target is added at index 0. A flood of size 32 is then
        /// run from the same tile, and every selected ground unit standing on a flooded tile is
        /// listed to share the path. When no path is found, pathBufferLong stays null and the units
        /// path individually.
        /// </summary>
        private void BufferPathsLong(Point toPoint) {
            pathBufferLong = new LongPathfinder(Select.instance.selectedUnits[0].point, toPoint, UnitBlueprint.MovementType.ground, 8000);
            if(pathBufferLong.longPath == null || pathBufferLong.longPath.Count == 0) {
                pathBufferLong = null;
                return;
            }
            pathBufferLong.longPath.Insert(0, toPoint);
            FloodPathfinder floodPath = new FloodPathfinder(Select.instance.selectedUnits[0].point, 32, UnitBlueprint.MovementType.ground);
            foreach(Unit unit in Select.instance.selectedUnits) {
                if(unit.GetBlueprint().movementType != UnitBlueprint.MovementType.water && 
                    unit.GetBlueprint().movementType != UnitBlueprint.MovementType.air) {
                    if (floodPath.flooded.ContainsKey(unit.point)) {
                        unitBufferLong.Add(unit);
                    }
                }
            }
        }

        /// <summary>
        /// Returns 2 when the squared distance times the number of units is below 100, and 0.5
        /// otherwise. For example, a squared distance of 9 with 10 units gives 90, so the result is
        /// 2.
        /// </summary>
        private float MovePriority(Point start, Point goal, int numOfUnits) {
            float priority;
            if ((float)Point.SquareDist(start, goal) * (float)numOfUnits < 100) {
                priority = 2f;
            } else {
                priority = 0.5f;
            }
            return priority;
        }

        /// <summary>
        /// Returns null without creating anything when the unit type cannot stand on the point.
        /// Otherwise the new unit is queued in unitsToAdd rather than being placed in the
        /// simulation at once.
        /// </summary>
        public Unit AddUnit(Unit.Type type, Point point, Point house = null) {
            if(!CanMoveOver(blueprints[(int)type].movementType, point)) {
                return null;
            }
            Unit unit = new Unit(type, point, house);
            simManager.sim.unitsToAdd.Add(unit);
            return unit;
        }

        /// <summary>
        /// Skips the passability check that AddUnit makes. The unit is queued and put into the
        /// vehicle in the same call.
        /// </summary>
        public Unit AddUnitInVehicle(Unit.Type type, Point point, Point house, Unit vehicle) {
            Unit unit = new Unit(type, point, house);
            simManager.sim.unitsToAdd.Add(unit);
            unit.BoardVehicle(vehicle);
            return unit;
        }

        /// <summary>
        /// Returns null for IDs not present in the simulation's unit dictionary.
        /// </summary>
        public Unit GetUnit(int ID) {
            Unit unit = null;
            if (simManager.sim.simData.units.TryGetValue(ID, out unit)) {
                return unit;
            }
            return null;
        }

        /// <summary>
        /// Searches only the units of the area that contains the point, keeping those on exactly
        /// that tile with nonzero health. includeCrew decides whether seated crew are kept. The
        /// result is a new array, and empty when there is no area or the area has no units.
        /// </summary>
        public Unit[] UnitsOnTile(Point point, bool includeCrew) {
            Area area = simManager.sim.areas.GetAreaFromWorldPoint(point);
            if (area == null || area.units == null || area.units.Count == 0) {
                return new Unit[0];
            }
            List<Unit> returnUnits = new List<Unit>();
            for (int i = area.units.Count - 1; i >= 0; i--) {
                Unit unit = area.units[i];
                if (unit == null || unit.point != point || unit.Health() == 0) {
                    continue;
                } 
                if(!includeCrew && unit.IsSeatedCrew()) {
                    continue;
                }
                returnUnits.Add(unit);
            }
            return returnUnits.ToArray();
        }

        /// <summary>
        /// Cheaper yes-or-no form of the query above. It stops at the first living unit on the tile
        /// and, unlike the array form, does not exclude seated crew.
        /// </summary>
        public bool UnitsOnTile(Point point) {
            Area area = simManager.sim.areas.GetAreaFromWorldPoint(point);
            if (area == null || area.units == null || area.units.Count == 0) {
                return false;
            }
            for (int i = area.units.Count - 1; i >= 0; i--) {
                Unit unit = area.units[i];
                if (unit == null || unit.point != point || unit.Health() == 0) {
                    continue;
                } 
                return true;
            }
            return false;
        }

        /// <summary>
        /// dist is compared with the squared tile distance, so 15 reaches units about 3.9 tiles
        /// away. Only units in the area that contains the point are checked, and each is enqueued
        /// with its squared distance as the priority.
        /// </summary>
        public Unit[] UnitsCloseToTile(Point point, int dist, bool includeCrew) {
            Area area = simManager.sim.areas.GetAreaFromWorldPoint(point);
            if (area == null || area.units == null || area.units.Count == 0) {
                return new Unit[0];
            }
            SimplePriorityQueue<Unit> returnUnits = new SimplePriorityQueue<Unit>();
            for (int i = area.units.Count - 1; i >= 0; i--) {
                Unit unit = area.units[i];
                if (unit == null) {
                    continue;
                }
                float d = Point.SquareDist(unit.point, point);
                if (d > dist || unit.Health() == 0) {
                    continue;
                }
                if (!includeCrew && unit.IsSeatedCrew()) {
                    continue;
                }
                returnUnits.Enqueue(unit, d);
            }
            return returnUnits.ToArray();
        }

        /// <summary>
        /// Same as the overload above, with units of any other type skipped before the distance
        /// check.
        /// </summary>
        public Unit[] UnitsCloseToTile(Point point, int dist, bool includeCrew, Unit.Type type) {
            Area area = simManager.sim.areas.GetAreaFromWorldPoint(point);
            if (area == null || area.units == null || area.units.Count == 0) {
                return new Unit[0];
            }
            SimplePriorityQueue<Unit> returnUnits = new SimplePriorityQueue<Unit>();
            for (int i = area.units.Count - 1; i >= 0; i--) {
                Unit unit = area.units[i];
                if (unit == null) {
                    continue;
                }
                if(unit.type != type) {
                    continue;
                }
                float d = Point.SquareDist(unit.point, point);
                if (d > dist || unit.Health() == 0) {
                    continue;
                }
                if (!includeCrew && unit.IsSeatedCrew()) {
                    continue;
                }
                returnUnits.Enqueue(unit, d);
            }
            return returnUnits.ToArray();
        }

        /// <summary>
        /// Same as UnitsOnTile without crew, except that seated nukes are still returned.
        /// </summary>
        public Unit[] UnitsOnTileSatView(Point point) {
            Area area = simManager.sim.areas.GetAreaFromWorldPoint(point);
            if (area == null || area.units == null || area.units.Count == 0) {
                return new Unit[0];
            }
            List<Unit> returnUnits = new List<Unit>();
            for (int i = area.units.Count - 1; i >= 0; i--) {
                Unit unit = area.units[i];
                if (unit == null || unit.point != point || unit.Health() == 0) {
                    continue;
                } 
                if(unit.IsSeatedCrew() && unit.type != Unit.Type.nuke) {
                    continue;
                }
                returnUnits.Add(unit);
            }
            return returnUnits.ToArray();
        }

        /// <summary>
        /// Runs UnitsOnTile for each cell that Grid.Around9Points returns and joins the results.
        /// Each cell looks up its own area, so cells that lie in a neighbouring area are searched
        /// correctly.
        /// </summary>
        public Unit[] UnitsAroundTile(Point point, bool includeCrew) {
            Point[] around = Grid.Around9Points(point);
            List<Unit> returnUnits = new List<Unit>();
            foreach(Point cell in around) {
                returnUnits.AddRange(UnitsOnTile(cell, includeCrew));
            }
            return returnUnits.ToArray();
        }

        /// <summary>
        /// Counts units with health above zero on the exact tile within the point's area. Unlike
        /// the array queries, there is no null check on the units.
        /// </summary>
        public int NumOfAliveUnitsOnTile(Point point) {
            Area area = simManager.sim.areas.GetAreaFromWorldPoint(point);
            if (area == null || area.units == null || area.units.Count == 0) {
                return 0;
            }
            int count = 0;
            for (int i = area.units.Count - 1; i >= 0; i--) {
                Unit unit = area.units[i];
                if (unit.point == point && unit.Health() > 0) {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// range is a squared tile distance, as in UnitsCloseToTile. Only the point's own area is
        /// searched.
        /// </summary>
        public bool UnitsInVicinity(Point point, int range) {
            Area area = simManager.sim.areas.GetAreaFromWorldPoint(point);
            if (area == null || area.units == null || area.units.Count == 0) {
                return false;
            }
            for (int i = area.units.Count - 1; i >= 0; i--) {
                Unit unit = area.units[i];
                if(unit.Health() > 0 && Point.SquareDist(unit.point, point) <= range) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Goes through every spawned unit object rather than one area, so the cost grows with the
        /// total number of spawned units.
        /// </summary>
        public UnitObject[] UnitsObjectsOnTile(Point point) {
            unitObjectsOnTile.Clear();
            foreach (UnitObject unit in Ground.instance.unitSpawner.spawned.Values) {
                if(unit.unit.point == point) {
                    unitObjectsOnTile.Add(unit);
                }
            }
            return unitObjectsOnTile.ToArray();
        }

        public UnitObject[] AliveUnitsObjectsOnTile(Point point) {
            unitObjectsOnTile.Clear();
            foreach (UnitObject unit in Ground.instance.unitSpawner.spawned.Values) {
                if (unit.unit.point == point && unit.unit.Health() > 0) {
                    unitObjectsOnTile.Add(unit);
                }
            }
            return unitObjectsOnTile.ToArray();
        }

        /// <summary>
        /// Builds formation slots for a ctrl-drag. Selected units are split into vehicles, melee
        /// units and all others, and each group fills ranks behind the line that starts at from.
        /// Within a rank, slots alternate on both sides of from at 0, −0.5, +0.5, −1.0, +1.0 world
        /// units. A new rank 0.5 units further back starts every maxOnLine units, and each group
        /// starts 1.0 units behind the previous group. The three arrays hold only slot positions,
        /// in melee, other, vehicle order.
        /// </summary>
        public Vector2[][] LineOfUnits(Vector3 from, Vector3 to) {
            List<int> meleeUnits = new List<int>();
            List<int> nonMeleeUnits = new List<int>();
            List<int> vehicleUnits = new List<int>();
            Vector2 beginn = Vector2.zero;
            List<Vector2> vecs = new List<Vector2>();
            List<Vector2> vecsNonMelee = new List<Vector2>();
            List<Vector2> vecsVehicles = new List<Vector2>();
            Vector2 poinntClosestTo = Ground.instance.groundCam.GetMousePoint();
            Unit[] units = Select.instance.selectedUnits.ToArray();
            for (int i = 0; i < units.Length; i++) {
                if (units[i].Filter(Unit.UnitFilter.vehicle)) {
                    vehicleUnits.Add(i);
                } else if (units[i].Filter(Unit.UnitFilter.melee)) {
                    meleeUnits.Add(i);
                } else {
                    nonMeleeUnits.Add(i);
                }
            }
            Vector3 lineRay = to - from;
            // Crossing the drag direction with world up gives the sideways direction on the ground
            // plane. Units step along it by unitSpacingInLine.
            Vector3 crossRay = Vector3.Cross(lineRay, Vector3.up);
            Vector3 stepCrossRay = crossRay.normalized * unitSpacingInLine;
            // Depth steps go backwards from the drag direction at twice heightOffset, so one
            // unitSpacingInLine of heightOffset moves a rank 0.5 world units back.
            Vector3 stepLineRay = -lineRay.normalized * 2f;
            // Ten slots per world unit of drag, with a minimum of 5. For example, a drag of 1.3
            // units allows 13 units per rank.
            int maxOnLine = Mathf.FloorToInt(lineRay.magnitude * 10);
            if (maxOnLine < 5) {
                maxOnLine = 5;
            }
            bool goLeft = false;
            float heightOffset = 0;
            int countOnLine = 0;
            int onLine = 0;
            for (int i = 0; i < meleeUnits.Count; i++) {
                goLeft = !goLeft;
                Vector3 lineVec;
                if (goLeft) {
                    lineVec = from + stepCrossRay * onLine + stepLineRay * heightOffset;
                } else {
                    lineVec = from - stepCrossRay * onLine + stepLineRay * heightOffset;
                }
                Vector2 point = new Vector2(lineVec.x, lineVec.z);
                vecs.Add(point);
                countOnLine++;
                if (goLeft) {
                    // onLine grows by 2 after each left-hand placement, so the mirrored right-hand
                    // slot uses the same distance from the start, giving 0, −2, +2, −4, +4 steps.
                    onLine += 2;
                }
                if (countOnLine >= maxOnLine) {
                    heightOffset += unitSpacingInLine;
                    countOnLine = 0;
                    onLine = 0;
                    goLeft = false;
                }
            }
            // Leaves an extra gap before the next group only when this group placed any units.
            if (meleeUnits.Count > 0) {
                heightOffset += unitSpacingInLine * 2;
            }
            countOnLine = 0;
            onLine = 0;
            goLeft = false;
            for (int i = 0; i < nonMeleeUnits.Count; i++) {
                goLeft = !goLeft;
                Vector3 lineVec;
                if (goLeft) {
                    lineVec = from + stepCrossRay * onLine + stepLineRay * heightOffset;
                } else {
                    lineVec = from - stepCrossRay * onLine + stepLineRay * heightOffset;
                }
                Vector2 point = new Vector2(lineVec.x, lineVec.z);
                vecsNonMelee.Add(point);
                countOnLine++;
                if (goLeft) {
                    onLine += 2;
                }
                if (countOnLine >= maxOnLine) {
                    heightOffset += unitSpacingInLine;
                    countOnLine = 0;
                    onLine = 0;
                    goLeft = false;
                }
            }
            if (nonMeleeUnits.Count > 0) {
                heightOffset += unitSpacingInLine * 2;
            }
            countOnLine = 0;
            onLine = 0;
            goLeft = false;
            for (int i = 0; i < vehicleUnits.Count; i++) {
                goLeft = !goLeft;
                Vector3 lineVec;
                if (goLeft) {
                    lineVec = from + stepCrossRay * onLine + stepLineRay * heightOffset;
                } else {
                    lineVec = from - stepCrossRay * onLine + stepLineRay * heightOffset;
                }
                Vector2 point = new Vector2(lineVec.x, lineVec.z);
                vecsVehicles.Add(point);
                countOnLine++;
                if (goLeft) {
                    onLine += 2;
                }
                if (countOnLine >= maxOnLine) {
                    heightOffset += unitSpacingInLine;
                    countOnLine = 0;
                    onLine = 0;
                    goLeft = false;
                }
            }
            return new Vector2[3][] { vecs.ToArray(), vecsNonMelee.ToArray(), vecsVehicles.ToArray() };
        }

        /// <summary>
        /// Places slots along the dragged path for melee, ranged and vehicle units in that order.
        /// Each group's rank is the path shifted sideways by a multiple of each segment's
        /// perpendicular. Groups stack toward the side where comingFrom lies, and each group starts
        /// two steps past the previous one. Returns null when fewer than two path points exist.
        /// arrowPos gets the middle point and the tip of the perpendicular drawn from it.
        /// </summary>
        public Vector2[][] SprayOfUnits(List<Vector2> inputVectors, Vector2 comingFrom, out Vector2[] arrowPos) {
            arrowPos = new Vector2[2];
            if(inputVectors.Count < 2) {
                return null;
            }
            float side = -1;
            List<Unit>[] lineSort = new List<Unit>[3];

            Vector2 pos = Ground.instance.groundCam.GetMousePoint();
            List<Unit> globalUnitList = new List<Unit>(Select.instance.selectedUnits);
            lineSort[0] = globalUnitList.FindAll(x => x.Filter(Unit.UnitFilter.melee)).ToList();
            lineSort[1] = globalUnitList.FindAll(x => x.Filter(Unit.UnitFilter.ranged)).ToList();
            lineSort[2] = globalUnitList.FindAll(x => x.Filter(Unit.UnitFilter.vehicle)).ToList();

            List<Vector2>[] sortedStrip = new List<Vector2>[3];
            int state = 0;
            int middle = inputVectors.Count / 2;
            arrowPos[0] = inputVectors[middle];
            arrowPos[1] = inputVectors[middle] + Vector2.Perpendicular(inputVectors[middle] - inputVectors[middle-1]);
            // Rotates the arrow so it points to the side nearer comingFrom, which is the selection
            // centre. side then carries the same direction into every rank offset below.
            if (Vector2.Distance(comingFrom, arrowPos[0]) > Vector2.Distance(comingFrom, arrowPos[1])) {
                side = 1f;
            }
            arrowPos[1] = inputVectors[middle] + Vector2.Perpendicular(inputVectors[middle] - inputVectors[middle - 1]) * side;
            for (int l = 0; l < 3; l++) {
                sortedStrip[l] = new List<Vector2>();
                if (lineSort[l].Count == 0) {
                    continue;
                }
                int lines = 0;
                // More units than path points: full copies of the path are laid out, one rank per
                // copy, lineUnits of them. Units still left after that fill slots around the
                // middle point in the order middle, middle−1, middle+1, middle−2, middle+2, one
                // rank further out.
                if(lineSort[l].Count > inputVectors.Count) {
                    int lineUnits = lineSort[l].Count / inputVectors.Count;
                    bool gotAllUnits = false;
                    int allInLines = inputVectors.Count / lineUnits;
                    for (int i = state; i < state + lineUnits; i++) {
                        for (int v = 0; v < inputVectors.Count; v++) {
                            Vector2 newPoint = inputVectors[v];
                            if (v == 0) {
                                newPoint -= Vector2.Perpendicular(inputVectors[v] - inputVectors[v + 1]) * i * side;
                            } else {
                                newPoint += Vector2.Perpendicular(inputVectors[v] - inputVectors[v - 1]) * i * side;
                            }
                            sortedStrip[l].Add(newPoint);
                            lines++;
                            if (lines >= lineSort[l].Count) {
                                gotAllUnits = true;
                                break;
                            }
                        }
                        if (gotAllUnits) {
                            break;
                        }
                    }
                    // state moves past the ranks used here, one extra when the full ranks held
                    // everyone and two when a partial rank was added, leaving a gap before the
                    // next group.
                    state += lineUnits;
                    if (lines >= lineSort[l].Count) {
                        state++;
                    } else {
                        int multiplier = 0;
                        for (int i = lines; i < lineSort[l].Count; i++) {
                            int ii = middle + multiplier;
                            Vector2 newPoint = inputVectors[ii];
                            if (ii == 0) {
                                newPoint -= Vector2.Perpendicular(inputVectors[ii] - inputVectors[ii+1]) * state * side;
                            } else {
                                newPoint += Vector2.Perpendicular(inputVectors[ii] - inputVectors[ii-1]) * state * side;
                            }
                            sortedStrip[l].Add(newPoint);
                            if(multiplier >= 0) {
                                multiplier++;
                            }
                            multiplier = -multiplier;
                        }
                        state += 2;
                    }
                } else {
                    // As many or fewer units than points: the first point, then one point after
                    // every skip steps, with the last slot moved onto the path's final point. For
                    // example, 10 points and 4 units give skip 2.499 and slots at points 0, 3, 5
                    // and 9.
                    sortedStrip[l].Add(inputVectors[0] + Vector2.Perpendicular(inputVectors[1] - inputVectors[0]) * state * side);
                    // The 0.001 is subtracted so that an exact ratio still reaches the threshold
                    // despite floating-point rounding in the running total.
                    float skip = (float)inputVectors.Count / (float)lineSort[l].Count - 0.001f;
                    float controlSkip = 0f;
                    for (int v = 1; v < inputVectors.Count; v++) {
                        controlSkip += 1f;
                        if (controlSkip >= skip) {
                            Vector2 newPoint = inputVectors[v] + Vector2.Perpendicular(inputVectors[v] - inputVectors[v - 1]) * state * side;
                            sortedStrip[l].Add(newPoint);
                            lines++;
                            if (lines > lineSort[l].Count) {
                                break;
                            }
                            controlSkip -= skip;
                        }
                    }
                    sortedStrip[l][sortedStrip[l].Count-1] = inputVectors[inputVectors.Count - 1] + Vector2.Perpendicular(inputVectors[inputVectors.Count - 1] - inputVectors[inputVectors.Count - 2]) * state * side;
                    state += 2;
                }
            }
            Vector2[][] toreturn = new Vector2[3][];
            for (int l = 0; l < 3; l++) {
                toreturn[l] = sortedStrip[l].ToArray();
            }
            return toreturn;
        }

        /// <summary>
        /// Number keys 1 to 4 map to groups 0 to 3 when released. Holding left control stores the
        /// current selection, and without it the stored group is selected. Right control is not
        /// checked here.
        /// </summary>
        private void GroupSelections() {
            if(Input.GetKey(KeyCode.LeftControl)) {
                if(Input.GetKeyUp(KeyCode.Alpha1)) {
                    SetGroupSelection(0);
                }
                if (Input.GetKeyUp(KeyCode.Alpha2)) {
                    SetGroupSelection(1);
                }
                if (Input.GetKeyUp(KeyCode.Alpha3)) {
                    SetGroupSelection(2);
                }
                if (Input.GetKeyUp(KeyCode.Alpha4)) {
                    SetGroupSelection(3);
                }
            } else {
                if (Input.GetKeyUp(KeyCode.Alpha1)) {
                    SelectGroupSelection(0);
                }
                if (Input.GetKeyUp(KeyCode.Alpha2)) {
                    SelectGroupSelection(1);
                }
                if (Input.GetKeyUp(KeyCode.Alpha3)) {
                    SelectGroupSelection(2);
                }
                if (Input.GetKeyUp(KeyCode.Alpha4)) {
                    SelectGroupSelection(3);
                }
            }
        }

        /// <summary>
        /// Replaces the group's stored IDs with those of the current selection. With nothing
        /// selected, the group keeps its old contents.
        /// </summary>
        public void SetGroupSelection(int keyNum) {
            if(Select.instance.selectedUnits.Count == 0) {
                return;
            }
            simManager.sim.simData.selectGroups[keyNum].Clear();
            foreach (Unit unit in Select.instance.selectedUnits) {
                simManager.sim.simData.selectGroups[keyNum].Add(unit.ID);
            }
            Sound.instance.PlayUnitConfirmation();
        }

        /// <summary>
        /// Clears the selection and adds back each stored unit that still exists, has health above
        /// zero and is not seated crew. Dead or missing IDs stay in the group. An empty group
        /// leaves the current selection as it is.
        /// </summary>
        public void SelectGroupSelection(int keyNum) {
            if(simManager.sim.simData.selectGroups[keyNum].Count == 0) {
                return;
            }
            Select.instance.ClearUnitSelection();
            foreach (int unitID in simManager.sim.simData.selectGroups[keyNum]) {
                Unit unit = GetUnit(unitID);
                if (unit != null && unit.Health() > 0 && !unit.IsSeatedCrew()) {
                    Select.instance.AddUnitToSelection(unit);
                }
            }
            Select.instance.unitMenu.ShowInfo();
            Ground.instance.unitSpawner.ChangeUnderlineOverlay();
            Sound.instance.PlayUnitSelection();
        }

        /// <summary>
        /// Returns true when the driver can take at least one of the listed vehicle types. A unit
        /// without a workplace is checked against each vehicle's driverTypes. A unit with a
        /// workplace is checked against the vehicle types that its building accepts as workers.
        /// </summary>
        public bool VehiclesDrivenBy(Unit.Type[] vehicles, Unit driver) {
            for (int i = 0; i < vehicles.Length; i++) {
                Building building = driver.GetWorkplace();
                if(building == null) {
                    if (blueprints[(int)vehicles[i]].driverTypes.Contains(driver.type)) {
                        return true;
                    }
                } else {
                    if (building.GetBlueprint().allowedWorkers.Contains(vehicles[i])) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds up the stored amounts of every material enabled in the office and compares the
        /// total with HireCost. A mix of different materials counts toward the same total.
        /// </summary>
        public bool HireReady(StorageBuilding workOfice) {
            int numOfMats = 0;
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++) {
                if (workOfice.storage.enabled[i]) {
                    numOfMats += workOfice.storage.NumOfMats(i, MatContainer.MatAmountParam.stored);
                }
            }
            return numOfMats >= HireCost();
        }

        /// <summary>
        /// For example, a ResourceNeed of 3 gives 3 × 10 = 30.
        /// </summary>
        public int HireCost() {
            return House.ResourceNeed() * baseHirePrice;
        }
    }
}
