/*
 * Chooses the mouse cursor each frame from the current view and what lies under the pointer.
 * Update gives way to the start game menu and to UI elements. It then hands the orbital and ground
 * views to OrbitalCursor and GroundCursor, which choose between select, move, blocked and
 * interaction cursors from the selection, terrain and buildings under the mouse. ForceCursor sets
 * a one-shot override that the next of these two calls applies and clears. Setting cursorType
 * swaps the system cursor texture only when the value changes.
 */
using UnityEngine;

namespace Brinetor
{
    public class GameCursor : MonoBehaviour
    {
        public static GameCursor instance;
        /// <summary>
        /// instance is assigned in Start, so code running before this object's Start sees it as
        /// null.
        /// </summary>
        private void Start()
        {
            instance = this;
        }
        public enum CursorType
        {
            normal,
            moveTo,
            noPassage,
            select,
            interact,
            liberate,
            melee,
            construct,
            demolish,
            pickup,
            setRally,
            heal,
            drive,
            enter,
            moveToShift,
        }
        /// <summary>
        /// Indexed by CursorType value, so the textures must follow the enum order, one per member.
        /// </summary>
        public Texture2D[] cursors;

        private CursorType _cursorType;
        public CursorType cursorType {
            get {
                return _cursorType;
            }

            set
            {
                // Unchanged values return early, so the texture is set only when the type actually
                // changes.
                if (value == _cursorType)
                    return;
                _cursorType = value;
                Cursor.SetCursor(cursors[(int)_cursorType], hotspot, CursorMode.Auto);
            }
        }
        /// <summary>
        /// Pixel offset of the click point within each cursor texture.
        /// </summary>
        Vector2 hotspot = new Vector2(3, 3);
        public LayerMask allSelectable;
        public LayerMask indicators;
        public StartGameMenu startGame;
        void Update()
        {
            // While the start game menu is open, the cursor is left as it was.
            if (startGame.gameObject.activeSelf == true)
                return;
            if (MouseOverUI.IsMouseOverUI())
            {
                cursorType = CursorType.normal;
                return;
            }
            switch (GameManager.instance.gameView)
            {
                case GameManager.GameView.none:
                case GameManager.GameView.menu:
                    cursorType = CursorType.normal;
                    break;
                case GameManager.GameView.orbital:
                    OrbitalCursor();
                    break;
                case GameManager.GameView.ground:
                    // During construction or demolition this component leaves the cursor as last
                    // set.
                    if (Construction.instance.constructType == Building.Type.none && !Construction.instance.demolishing)
                        GroundCursor();
                    break;
            }
        }

        Point pathStart = new Point(-1, -1);
        Point pathEnd = new Point(-1, -1);
        void OrbitalCursor()
        {
            // A forced cursor applies for one frame and then clears. normal doubles as the
            // no-override value, so normal itself cannot be forced.
            if (forceCursor != CursorType.normal)
            {
                cursorType = forceCursor;
                forceCursor = CursorType.normal;
                return;
            }
            // With nothing selected, only a hit on the indicators layer decides between select and
            // normal.
            if (Select.instance.selectedUnits.Count == 0)
            {
                if (Physics.Raycast(Orbital.instance.orbitalCamera.orbitCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity, indicators))
                    cursorType = CursorType.select;
                else
                    cursorType = CursorType.normal;
                return;
            }

            Point point = Orbital.instance.orbitalCamera.RaycastMouseToPoint();
            if (point == null)
            {
                cursorType = CursorType.normal;
                return;
            }
            if (Grid.instance.GetBiome(point) == null)
            {
                cursorType = CursorType.normal;
                return;
            }
            // Passability is checked only for the movement type of the first selected unit;
            // holding shift shows the alternate move cursor.
            if (UnitManager.instance.CanMoveOver(UnitManager.instance.blueprints[(int)Select.instance.selectedUnits[0].type].movementType, point))
                if (Settings.ShiftPressed())
                    cursorType = CursorType.moveToShift;
                else
                    cursorType = CursorType.moveTo;
            else
                cursorType = CursorType.noPassage;
        }

        private CursorType forceCursor = CursorType.normal;
        public void ForceCursor(CursorType type)
        {
            forceCursor = type;
        }
        void GroundCursor()
        {
            if (forceCursor != CursorType.normal)
            {
                cursorType = forceCursor;
                forceCursor = CursorType.normal;
                return;
            }
            // select unit
            if (Select.instance.selectedUnits.Count == 0)
            {
                // With nothing selected, a hit on any allSelectable layer shows the select cursor.
                if (Physics.Raycast(Ground.instance.groundCam.cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, Mathf.Infinity, allSelectable))
                    cursorType = CursorType.select;
                else
                    cursorType = CursorType.normal;
                return;
            }
            // move unit
            Point point = Ground.instance.groundCam.GetMousePoint();
            // An x of -1 marks a mouse position off the ground grid.
            if (point.x == -1)
            {
                cursorType = CursorType.normal;
                return;
            }
            // Enemies on the tile give the melee cursor ahead of the water check, as long as some
            // selected unit deals damage.
            if (SimManager.instance.sim.horde.EnemyPresent(point) && Select.instance.SelectedUnitsCauseAnyDamage())
            {
                cursorType = CursorType.melee;
                return;
            }
            // cannot move to water
            if (Grid.instance.GetBiome(point) == null)
            {
                cursorType = CursorType.normal;
                return;
            }
            if (UnitManager.instance.CanMoveOver(UnitManager.instance.blueprints[(int)Select.instance.selectedUnits[0].type].movementType, point))
            {
                Biome.BiomeType biomeUnderMouse = Select.instance.ResourceUnderMouse();
                if (biomeUnderMouse != Biome.BiomeType.none)
                {
                    // A city tile shows liberate only while its liberation is below 100 and the
                    // liberateHouse tech is unlocked; every other resource tile shows a move
                    // cursor.
                    if (biomeUnderMouse == Biome.BiomeType.city && BuildingManager.instance.Liberation(point) < 100 && Tech.TechUnlocked(Tech.TechType.liberateHouse))
                        cursorType = CursorType.liberate;
                    else
                    if (Settings.ShiftPressed())
                        cursorType = CursorType.moveToShift;
                    else
                        cursorType = CursorType.moveTo;
                }
                else
                {
                    Building building = BuildingManager.instance.GetBuilding(point, false);
                    if (building == null)
                    {
                        if (Settings.ShiftPressed())
                            cursorType = CursorType.moveToShift;
                        else
                            cursorType = CursorType.moveTo;
                    }
                    else
                    {
                        // Buildings with a free job are interactive, except walls, which need at
                        // least one ranged unit in the selection and otherwise show no passage.
                        if (building.HasFreeJob())
                        {
                            if (building.GetBlueprint().functionWall)
                            {
                                if (Select.instance.UnitSelectionContainsFilter(Unit.UnitFilter.ranged, true))
                                    cursorType = CursorType.interact;
                                else
                                    cursorType = CursorType.noPassage;
                            }
                            else
                                cursorType = CursorType.interact;
                        }
                        else
                        {
                            // Without a free job, the first matching rule wins: fittings and
                            // destroyed buildings are interactive, walls with moveHendicap above
                            // 100000 block, hospitals are interactive, and anything else is a move
                            // target.
                            if (building.GetBlueprint().functionFitting)
                                cursorType = CursorType.interact;
                            else if (building.status == Building.Status.destroyed)
                                cursorType = CursorType.interact;
                            else if (building.GetBlueprint().functionWall && building.GetBlueprint().moveHendicap > 100000)
                                cursorType = CursorType.noPassage;
                            else if (building.GetBlueprint().functionHospital)
                                cursorType = CursorType.interact;
                            else
                                if (Settings.ShiftPressed())
                                cursorType = CursorType.moveToShift;
                            else
                                cursorType = CursorType.moveTo;
                        }
                    }
                }
            }
            else
                cursorType = CursorType.noPassage;

        }
    }
}
