/*
 * Keeps track of what the player has selected: a list of units, or exactly one building, resource
 * or enemy, each with its own info menu, outline marker and sound. Each frame Update records where
 * the select button went down, turns on a drag rectangle once the mouse moves far enough, and on
 * release sends a click or a drag to either the ground or the orbital handler. Those handlers
 * raycast against per-category layer masks and write the result through the property setters,
 * which deselect the previous object, outline the new one and refresh all four menus. The
 * selectors array, reach circle, rectangle texture and shared Rect are reused for every selection,
 * so only one object can be outlined at a time. Other code can read or change the unit list
 * through the query, add, remove and filter methods, which keep the unit menu up to date.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brinetor {
    /// <summary>
    /// MonoBehaviour that owns every selection. It assumes one live instance, because Start
    /// publishes it through the static field.
    /// </summary>
    public class Select : MonoBehaviour {
        /// <summary>
        /// Set in Start, so it is still null for any code that reads it before this component's
        /// Start has run.
        /// </summary>
        public static Select instance;

        /// <summary>
        /// Its values are used as indexes into selectors; none (0) matches no index, because
        /// Outline and DeOutline start at 1.
        /// </summary>
        public enum SelectorType { none = 0, BIG = 1, small = 2 };

        /// <summary>
        /// Can hold several units at once, while the building, resource and enemy fields hold at
        /// most one object each.
        /// </summary>
        public List<Unit> selectedUnits = new List<Unit>();
        public Construction construction;
        /// <summary>
        /// World Y at which Outline puts the selector and the reach circle, whatever the height of
        /// the outlined object.
        /// </summary>
        public float selectorHeight;
        /// <summary>
        /// One marker object per SelectorType value; element 0 is never shown or hidden by this
        /// class.
        /// </summary>
        public GameObject[] selectors;
        /// <summary>
        /// Ring scaled to a building's service reach; hidden when the outlined object has no reach.
        /// </summary>
        public Transform reachCircle;

        [Header("Buildings")]
        public LayerMask maskBuildingsGround;
        public SelectedBuildingMenu buildingMenu;
        public LayerMask maskMatArrow;
        public LayerMask maskMatArrowDelete;
        public LayerMask maskBuildingOrbit;

        [Header("Resources")]
        public LayerMask maskResourcesGround;
        public SelectedResourceMenu resourceMenu;

        [Header("Units")]
        public LayerMask maskUnitsGround;
        public LayerMask maskUnitsOrbit;
        public SelectedUnitMenu unitMenu;

        [Header("Enemies")]
        public LayerMask maskEnemiesGround;
        public SelectedEnemyMenu enemyMenu;

        /// <summary>
        /// One white pixel, stretched by GUI.DrawTexture into the four edges of the drag rectangle.
        /// </summary>
        Texture2D texture;
        /// <summary>
        /// Screen position, bottom-left origin, where the select button was last pressed outside
        /// the UI; both click and drag detection measure from it.
        /// </summary>
        Vector3 downMouseVec = Vector3.zero;

        Building _selectedBuilding;
        ResourceObject _selectedResource;
        EnemyObject _selectedEnemy;
        /// <summary>
        /// True while a drag is in progress; OnGUI draws and rebuilds rect only while it is set.
        /// </summary>
        bool drawRect;
        /// <summary>
        /// Flipped on every ground click and then possibly overridden, so repeated clicks on a spot
        /// where a unit and a building overlap alternate between them.
        /// </summary>
        bool selectUnitFirst;

        /// <summary>
        /// Static so any code can make Update skip the next frame; Update clears it in that frame.
        /// </summary>
        public static bool suspendSelection;

        /// <summary>
        /// Last building picked by a ground click; clicking it again gives units priority over it.
        /// </summary>
        Building lastSelectedBuilding;

        /// <summary>
        /// Builds the rectangle texture once; Apply uploads the pixel, without which the texture
        /// would not show white.
        /// </summary>
        void Start() {
            instance = this;
            texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, Color.white);
            texture.Apply();
        }

        /// <summary>
        /// The setter deselects the old building, outlines and notifies the new one with its
        /// blueprint's service reach as the reach circle size, hides the resource and enemy menus,
        /// and shows the building menu, null included. It does not clear the resource or enemy
        /// fields; callers do that before assigning.
        /// </summary>
        public Building selectedBuilding {
            get { return _selectedBuilding; }
            set {
                // Assigning the same building again skips the deselect but still outlines it,
                // calls OnSelect and plays the sound again.
                if (_selectedBuilding != null && _selectedBuilding != value) {
                    BuildingObject bo = Ground.instance.buildingSpawner.GetBuildingObject(_selectedBuilding);
                    // The old building's object is looked up before the field is cleared, because
                    // the lookup needs the old value.
                    _selectedBuilding = null;
                    if (bo != null) {
                        DeOutline(bo.gameObject);
                        bo.OnDeSelect();
                    }
                }

                _selectedBuilding = value;
                if (_selectedBuilding != null) {
                    BuildingObject bo = Ground.instance.buildingSpawner.GetBuildingObject(_selectedBuilding);
                    if (bo != null) {
                        Outline(bo.gameObject, SelectorType.BIG, _selectedBuilding.GetBlueprint().serviceReach);
                        bo.OnSelect();
                    }
                }

                // The unit menu is refreshed without an argument, so it reads selectedUnits itself
                // rather than being told to hide.
                resourceMenu.ShowInfo(null);
                unitMenu.ShowInfo();
                enemyMenu.ShowInfo(null);
                buildingMenu.ShowInfo(_selectedBuilding);

                if (selectedBuilding != null) {
                    Sound.instance.PlayInterface(0);
                }
            }
        }

        /// <summary>
        /// Same pattern as selectedBuilding, but the outline uses the resource's own selector type
        /// with no reach circle, and the sound depends on whether the resource is a city.
        /// </summary>
        public ResourceObject selectedResource {
            get { return _selectedResource; }
            set {
                if (_selectedResource != null && _selectedResource != value) {
                    DeOutline(_selectedResource.gameObject);
                    _selectedResource.OnDeSelect();
                }
    
                _selectedResource = value;
                if (_selectedResource != null) {
                    Outline(_selectedResource.gameObject, _selectedResource.selectorType, 0);
                    _selectedResource.OnSelect();
                }

                buildingMenu.ShowInfo(null);
                unitMenu.ShowInfo();
                enemyMenu.ShowInfo(null);
                
                resourceMenu.ShowInfo(_selectedResource);

                if (selectedResource != null) {
                    if (selectedResource.type == Biome.BiomeType.city) {
                        Sound.instance.PlayInterface(1);
                    } else {
                        Sound.instance.PlayInterface(5);
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern again; a giant is cast to GiantObject to choose the sound by its type, and
        /// every non-giant enemy plays the same sound.
        /// </summary>
        public EnemyObject selectedEnemy {
            get { return _selectedEnemy; }
            set {
                if (_selectedEnemy != null && _selectedEnemy != value) {
                    DeOutline(_selectedEnemy.gameObject);
                    _selectedEnemy.OnDeSelect();
                }
    
                _selectedEnemy = value;
                if (_selectedEnemy != null) {
                    Outline(_selectedEnemy.gameObject, _selectedEnemy.selectorType, 0);
                    _selectedEnemy.OnSelect();
                }

                buildingMenu.ShowInfo(null);
                unitMenu.ShowInfo();
                resourceMenu.ShowInfo(null);

                enemyMenu.ShowInfo(selectedEnemy);
                // Reads the property, so the checks below see the value just stored.
                if (selectedEnemy != null) {
                    if (selectedEnemy.isGiant) {
                        GiantObject giantObject = (GiantObject)selectedEnemy;
                        if (giantObject.giant.type == Giant.Type.worm) {
                            Sound.instance.PlayInterface(12);
                        } else if (giantObject.giant.type == Giant.Type.floater) {
                            Sound.instance.PlayInterface(11);
                        } else {
                            Sound.instance.PlayInterface(13);
                        }
                    } else {
                        Sound.instance.PlayInterface(4);
                    }
                }
            }
        }

        /// <summary>
        /// Full single-unit click: replaces the selection, marks the unit's object and plays a
        /// voice sound. A unit with exactly 0 health is ignored and the selection is left as it
        /// was.
        /// </summary>
        public void SelectOneUnit(UnitObject unitObject) {
            if (unitObject.unit.Health() == 0) return;

            SelectOneUnit(unitObject.unit);
            unitObject.OnSelect();

            // For a vehicle the sound follows crew[0], which is read only after HasDriver; a
            // vehicle without a driver plays no sound.
            if (unitObject.unit.GetBlueprint().isVehicle) {
                if (unitObject.unit.HasDriver()) {
                    if (unitObject.unit.crew[0].type == Unit.Type.housekeeper) {
                        Sound.instance.PlaySoundEffect(Sound.SoundType.selectHousekeeper);
                    } else {
                        Sound.instance.PlaySoundEffect(Sound.SoundType.selectPeasant);
                    }
                }
            } else {
                if (unitObject.unit.type == Unit.Type.housekeeper) {
                    Sound.instance.PlaySoundEffect(Sound.SoundType.selectHousekeeper);
                } else {
                    Sound.instance.PlaySoundEffect(Sound.SoundType.selectPeasant);
                }
            }
        }
        /// <summary>
        /// Replaces the whole selection with one unit but does not call OnSelect, so no object is
        /// marked; the UnitObject overload adds that.
        /// </summary>
        public void SelectOneUnit(Unit unit) {
            ClearUnitSelection();
            selectedUnits.Add(unit);
            unitMenu.ShowInfo();
        }
        /// <summary>
        /// Passing showInfo false lets a caller add many units and refresh the menu once at the
        /// end. Duplicates are ignored, so the list never holds a unit twice.
        /// </summary>
        public void AddUnitToSelection(UnitObject unitObject, bool showInfo = true) {
            if (selectedUnits.Contains(unitObject.unit)) return;

            selectedUnits.Add(unitObject.unit);
            unitObject.OnSelect();
            if (showInfo) unitMenu.ShowInfo();
        }
        /// <summary>
        /// Same as the UnitObject overload but with no OnSelect call, for units that are known only
        /// as data, as in the orbital view.
        /// </summary>
        public void AddUnitToSelection(Unit unit, bool showInfo = true) {
            if (selectedUnits.Contains(unit)) return; // already selected
            selectedUnits.Add(unit);
            if (showInfo) unitMenu.ShowInfo();
        }
        public void RemoveUnitFromSelection(UnitObject unitObject) {
            if (!selectedUnits.Contains(unitObject.unit)) return; // not selected
            selectedUnits.Remove(unitObject.unit);
            unitObject.OnDeSelect();
            unitMenu.ShowInfo();
        }
        /// <summary>
        /// The object lookup can return null, for a unit with no spawned object, and then only the
        /// list entry is removed.
        /// </summary>
        public void RemoveUnitFromSelection(Unit unit) {
            if (!selectedUnits.Contains(unit)) return; // not selected
            selectedUnits.Remove(unit);
            UnitObject uo = UnitManager.instance.GetUnitObject(unit);
            if (uo != null) uo.OnDeSelect();
            unitMenu.ShowInfo();
        }

        /// <summary>
        /// False on an empty selection.
        /// </summary>
        public bool UnitSelectionContainsType(Unit.Type type) {
            foreach (Unit unit in selectedUnits) {
                if (unit.type == type) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True on an empty selection, because no unit breaks the rule.
        /// </summary>
        public bool UnitsInSelectionAreOnlyOfType(Unit.Type type) {
            foreach (Unit unit in selectedUnits) {
                if (unit.type != type) {
                    return false;
                }
            }
            return true;
        }        
        /// <summary>
        /// A unit passes if it is a housekeeper, or a vehicle that has a driver whose crew[0] is a
        /// housekeeper. True on an empty selection.
        /// </summary>
        public bool UnitsInSelectionAreOnlyFemale() {
            foreach (Unit unit in selectedUnits) {
                if (unit.type != Unit.Type.housekeeper) {
                    if ((!unit.GetBlueprint().isVehicle || !unit.HasDriver() || unit.crew[0].type != Unit.Type.housekeeper)) {
                        return false;    
                    }
                }
            }
            return true;
        }        
        /// <summary>
        /// Same rule as UnitsInSelectionAreOnlyFemale, applied to any given list instead of the
        /// selection.
        /// </summary>
        public bool UnitsAreOnlyFemale(List<Unit> ofUnits) {
            foreach (Unit unit in ofUnits) {
                if (unit.type != Unit.Type.housekeeper) {
                    if ((!unit.GetBlueprint().isVehicle || !unit.HasDriver() || unit.crew[0].type != Unit.Type.housekeeper)) {
                        return false;    
                    }
                }
            }
            return true;
        }        
        /// <summary>
        /// True as soon as one selected unit's blueprint is a person; false on an empty selection.
        /// </summary>
        public bool UnitsInSelectionAreAlsoPersons() {
            foreach (Unit unit in selectedUnits) {
                if (unit.GetBlueprint().isPerson) return true;
            }
            return false;
        }
        /// <summary>
        /// True if any selected unit passes the filter; Filter below instead removes the units that
        /// fail.
        /// </summary>
        public bool UnitSelectionContainsFilter(Unit.UnitFilter filter, bool considerAmmo) {
            foreach (Unit unit in selectedUnits) {
                if (unit.Filter(filter, considerAmmo)) return true;
            }
            return false;
        }
        /// <summary>
        /// Calls OnDeSelect on every spawned unit object, not only the selected ones, so this also
        /// clears marks left by building or city clicks that never added units to the list.
        /// </summary>
        public void ClearUnitSelection() {
            selectedUnits.Clear();
            foreach (UnitObject unitObject in Ground.instance.unitSpawner.spawned.Values) {
                unitObject.OnDeSelect();
            }
            unitMenu.ShowInfo();
        }
        /// <summary>
        /// Walks the list from the end, so the array comes back in the reverse of selection order.
        /// </summary>
        public Unit[] SelectedUnitsOfType(Unit.Type type) {
            List<Unit> units = new List<Unit>();
            for (int i=selectedUnits.Count-1; i>=0; i--) {
                if (selectedUnits[i].type == type) {
                    units.Add(selectedUnits[i]);
                }
            }
            return units.ToArray();
        }
        /// <summary>
        /// Melee damage from a nuke-type unit does not count; ranged damage is read with the
        /// argument true, whatever that changes.
        /// </summary>
        public bool SelectedUnitsCauseAnyDamage() {
            for (int i=selectedUnits.Count-1; i>=0; i--) {
                if (selectedUnits[i].MeleeDamage() > 0 && selectedUnits[i].type != Unit.Type.nuke) return true;
                if (selectedUnits[i].RangedDamage(true) > 0) return true;
            }
            return false;
        }
        /// <summary>
        /// Walks backwards like SelectedUnitsOfType, so the result is in reverse selection order.
        /// </summary>
        public Unit[] SelectedUnitsOfMovementType(UnitBlueprint.MovementType movement) {
            List<Unit> units = new List<Unit>();
            for (int i=selectedUnits.Count-1; i>=0; i--) {
                if (selectedUnits[i].GetBlueprint().movementType == movement) {
                    units.Add(selectedUnits[i]);
                }
            }
            return units.ToArray();
        }

        /// <summary>
        /// Runs the checks in order; any of them can end the frame before mouse input is read. The
        /// suspend flag, construction or demolition mode and rally-set mode all skip it, and the
        /// last two also cancel a drag in progress.
        /// </summary>
        void Update() {
            // Skips exactly one frame: the flag is cleared here, so the next frame runs normally.
            if (suspendSelection) {
                suspendSelection = false;
                return;
            }

            if (construction.constructType != Building.Type.none || construction.demolishing) {
                drawRect = false;
                return;
            }

            if (RallyPoint.instance.rallyMode == RallyPoint.RallyMode.set) {
                drawRect = false;
                return;
            }

            // These returns leave drawRect as it was, unlike the construction and rally checks
            // above.
            if (GameManager.instance.gameView == GameManager.GameView.menu) return;
            if (GameManager.instance.gameView == GameManager.GameView.none) return;

            // An open menu window blocks selection before the button state is read, so a press or
            // release in that frame is ignored.
            if (UI.instance.AnyMenuWindowOpened()) return;
       
            // A press over the UI does not move the start point, so a later release is measured
            // from the last press that was outside it.
            if (Settings.MouseSelectKeyDown() && !MouseOverUI.IsMouseOverUI()) {
                downMouseVec = Input.mousePosition;
            }

            // Example: with a 5-pixel minimum, a press at (100, 100) held to (104, 102) is about
            // 4.5 pixels away and is not a drag yet; at (106, 100) it is.
            if ((Settings.MouseSelectKeyPressed()) && !MouseOverUI.IsMouseOverUI() && Vector3.Distance(Input.mousePosition, downMouseVec) > Utils.MinMouseDragPixels() ) {
                drawRect = true;                
            }

            // drawRect is cleared before the handler runs, but rect still holds the last rectangle
            // OnGUI built, which is what the drag branch tests.
            if (Settings.MouseSelectKeyUp()) {
                drawRect = false;
                if (!MouseOverUI.IsMouseOverUI()) {
                    switch (GameManager.instance.gameView) {
                        case GameManager.GameView.none:
                        case GameManager.GameView.menu:
                            break;
                        case GameManager.GameView.orbital: {
                            SelectionOrbit();
                            break;
                        }
                        case GameManager.GameView.ground: {
                            SelectionGround();
                            break;
                        }
                    }
                }
            }

            // The city info is re-sent every frame while a city is selected, so its menu keeps up
            // with changing values.
            if (selectedResource != null && selectedResource.type == Biome.BiomeType.city) {
                resourceMenu.ShowInfo(_selectedResource);
            }

            // Remove all dead units from selection (happens on large area projectile hits)
            for (int i=selectedUnits.Count-1; i>=0; i--) {
                // Counts down because RemoveUnitFromSelection shortens the list; a forward loop
                // would skip the element after each removed one.
                if (selectedUnits[i].Health() <= 0) {
                    RemoveUnitFromSelection(selectedUnits[i]);
                }
            }

        }
        /// <summary>
        /// Lets UI buttons stop the click that pressed them from also selecting something on the
        /// next frame.
        /// </summary>
        public void SuspendClick() {
            suspendSelection = true;
        }

        /// <summary>
        /// Resolves a release on the ground view. A release closer to the press than the drag
        /// threshold is a click that picks one thing in a chosen order; anything else is a box
        /// selection of units.
        /// </summary>
        void SelectionGround() {
            if (UI.instance.AnyMenuWindowOpened()) return;

            // The same threshold that started the drag, so a release that drew no rectangle is
            // always treated as a click.
            if (Vector3.Distance(Input.mousePosition, downMouseVec) < Utils.MinMouseDragPixels() ) {
                // click

                GroundMarks.instance.Clear();

                // When a mother point exists and the enemy under the mouse sits on it, that enemy
                // wins over everything else and the priority logic below is skipped.
                if (SimManager.instance.sim.simData.motherPoint != null) {
                    EnemyObject enemyObject = EnemyUnderMouse();
                    if (enemyObject != null && enemyObject.point == SimManager.instance.sim.simData.motherPoint) {
                        selectedEnemy = SelectEnemyGround();
                        return;
                    }
                }



                // Starts from the flipped value. The overrides below only ever force it, so when
                // neither applies, repeated clicks alternate units first and buildings first.
                selectUnitFirst = !selectUnitFirst;
                if (selectedUnits.Count == 0) {
                    // unit takes priority unless already a unit select : wich takes priority
                    Building buildingUnderMouse = BuildingUnderMouse();
                    if (buildingUnderMouse != null) {
                        // Example: the first click on building B (not the last one, not built in
                        // line) selects B; a second click on B finds it equal to
                        // lastSelectedBuilding and tries a unit there first.
                        if ((buildingUnderMouse == lastSelectedBuilding) || buildingUnderMouse.GetBlueprint().constructInLine) {
                            selectUnitFirst = true; 
                        } else {
                            selectUnitFirst = false;
                        }
                    }
                } else {
                    // With units already selected, clicking a unit outside the selection always
                    // goes to the unit; clicking one already in it keeps the flipped value.
                    Unit unitUnderMouse = UnitUnderMouse();
                    if (unitUnderMouse != null) {
                        if (!selectedUnits.Contains(unitUnderMouse)) {
                            selectUnitFirst = true;
                        }
                    }
                }



                // Each branch falls through the categories in turn: unit or building first, then
                // the other, then enemy, then resource. SelectUnitGround empties the list when it
                // hits nothing, which is what lets the fallbacks run.
                if (selectUnitFirst) {
                    SelectUnitGround();
                    if (selectedUnits.Count == 0) {
                        selectedBuilding = SelectBuildingGround();
                        if (selectedBuilding == null) {
                            selectedEnemy = SelectEnemyGround();
                            if (_selectedEnemy == null) {
                                selectedResource = SelectResourceGround();
                            }
                        } else {
                            // If the building's blueprint has bugsAtack false and an enemy is also
                            // under the mouse, the enemy is selected too; SelectEnemyGround clears
                            // the building on the way.
                            if (!selectedBuilding.GetBlueprint().bugsAtack) {
                                if (EnemyUnderMouse() != null) {
                                    selectedEnemy = SelectEnemyGround();
                                }
                            }
                            // Stores whatever building is still selected after the enemy check,
                            // which may be null.
                            lastSelectedBuilding = selectedBuilding;
                        }
                    }
                } else {
                    selectedBuilding = SelectBuildingGround();
                    if (selectedBuilding == null) {
                        SelectUnitGround();
                        if (selectedUnits.Count == 0) {
                            selectedEnemy = SelectEnemyGround();
                            if (_selectedEnemy == null) {
                                selectedResource = SelectResourceGround();
                            }
                        }
                    } else {
                        lastSelectedBuilding = selectedBuilding;
                    }
                }






            } else {
                // drag
                if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift)) {
                    // Holding either Shift key keeps the current units and adds the boxed ones to
                    // them.
                    ClearUnitSelection();
                }
                // Tests every child of the spawner's master transform by its screen position, so a
                // unit counts when its pivot is inside the box, whatever its size.
                for (int i = 0; i < Ground.instance.unitSpawner.master.childCount; i++) {
                    Vector2 screenPos = Ground.instance.groundCam.cam.WorldToScreenPoint(Ground.instance.unitSpawner.master.GetChild(i).position);
                    // WorldToScreenPoint puts y = 0 at the bottom of the screen, while rect uses
                    // GUI space with y = 0 at the top, so y is flipped before Contains.
                    screenPos.y = Screen.height - screenPos.y;
                    if (rect.Contains(screenPos)) {
                        UnitObject unitObject = Ground.instance.unitSpawner.master.GetChild(i).GetComponent<UnitObject>();
                        // Workers, dead units, builders, seated crew and driverless vehicles are
                        // left out; see UnitIsMultiSelectable.
                        if (UnitIsMultiSelectable(unitObject.unit)) {
                            AddUnitToSelection(unitObject, false);
                        }
                    }
                }

                // Only when the box caught units are the other selections dropped; an empty box
                // with Shift held changes nothing.
                if (selectedUnits.Count > 0) {
                    selectedBuilding = null;
                    selectedResource = null;
                    selectedEnemy = null;
                    unitMenu.ShowInfo();

                    Sound.instance.PlayUnitSelection();
                }                
            }
        }

        /// <summary>
        /// Resolves a release on the orbital view. A click tries a building and then units; a drag
        /// box-selects units by their satellite markers.
        /// </summary>
        void SelectionOrbit() {
            // Uses a fixed 3-pixel click threshold instead of Utils.MinMouseDragPixels, so the two
            // views can disagree on what counts as a drag.
            if (Vector3.Distance(Input.mousePosition, downMouseVec) < 3) {
                // click
                SelectBuildingOrbit();
                if (selectedBuilding == null) {
                    SelectUnitOrbit();
                }
            } else {
                // drag
                if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift)) {
                    ClearUnitSelection();
                }
                // Cut-off distance from the camera: the camera's distance along its local -z plus
                // the earth diameter. Markers farther from the camera than this are skipped.
                float distance = -Orbital.instance.orbitalCamera.orbitCamera.transform.localPosition.z + Grid.instance.earthDiameter;
                bool someSelected = false;
                foreach (KeyValuePair<Point, SatUnit> satUnit in SatView.instance.units) {
                    // This distance check runs before the rectangle test, so skipped markers are
                    // never selected even when they fall inside the box.
                    if (Vector3.Distance(satUnit.Value.transform.position, Orbital.instance.orbitalCamera.orbitCamera.transform.position) > distance) {
                        continue;
                    }
                    Vector2 screenPos = Orbital.instance.orbitalCamera.orbitCamera.WorldToScreenPoint(satUnit.Value.transform.position);
                    screenPos.y = Screen.height - screenPos.y;
                    if (rect.Contains(screenPos)) {
                        SatUnit su = satUnit.Value.GetComponent<SatUnit>();
                        // A marker stands for units near its tile rather than one unit, so each
                        // hit can add several units.
                        Unit[] units = UnitManager.instance.UnitsCloseToTile(su.point, 4, false);
                        if (units.Length > 0) {
                            foreach (Unit unit in units) {
                                if (UnitIsMultiSelectable(unit)) {
                                    AddUnitToSelection(unit, false);
                                }
                            }
                            // Set whenever the search found units, even if none passed the
                            // multi-select check, so the sound can play with nothing new selected.
                            someSelected = true;
                        }
                    }
                }
                if (someSelected) {
                    Sound.instance.PlayUnitSelection();
                }

                // Clears the other selections only when units ended up selected; the satellite
                // view is redrawn either way.
                if (selectedUnits.Count > 0) {
                    selectedBuilding = null;
                    selectedResource = null;
                    selectedEnemy = null;
                    unitMenu.ShowInfo();
                }
                SatView.instance.ShowImmediate();
            }
        }

        /// <summary>
        /// Drag rectangle in GUI coordinates, top-left origin. OnGUI writes it and the drag
        /// branches read it after the button is released.
        /// </summary>
        Rect rect;

        /// <summary>
        /// Rebuilds rect from the press point and the current mouse position whenever a drag is
        /// active. Example: press at (100, 200), mouse at (60, 260), screen height 1080: width 40,
        /// height 60, lowX 60, lowY 1080 − 260 = 820.
        /// </summary>
        void OnGUI() {
            if (drawRect) {
                float lowX, lowY;
                float width = Mathf.Abs(Input.mousePosition.x - downMouseVec.x);
                float height = Mathf.Abs(Input.mousePosition.y - downMouseVec.y);
                if (Input.mousePosition.x < downMouseVec.x) {
                    lowX = Input.mousePosition.x;
                } else {
                    lowX = downMouseVec.x;
                }
                // The larger screen y is the top edge, and the subtraction turns it into GUI y,
                // which counts down from the top.
                if (Input.mousePosition.y > downMouseVec.y) {
                    lowY = Screen.height-Input.mousePosition.y;
                } else {
                    lowY = Screen.height-downMouseVec.y;
                }
                rect = new Rect(lowX, lowY, width, height);
                DrawRectangle(rect, 1);
            }
        }

        /// <summary>
        /// Draws only the outline, as four strips frameWidth thick: top, bottom, left, right. The
        /// inside is left clear.
        /// </summary>
        void DrawRectangle(Rect area, int frameWidth) {
            Rect lineArea = area;
            lineArea.height = frameWidth;
            GUI.DrawTexture(lineArea, texture); 
            // The bottom strip starts frameWidth above yMax so it stays inside the area.
            lineArea.y = area.yMax - frameWidth;                    
            GUI.DrawTexture(lineArea, texture); 
    
            lineArea = area;
            lineArea.width = frameWidth;
            GUI.DrawTexture(lineArea, texture); 
            // The right strip starts frameWidth left of xMax for the same reason.
            lineArea.x = area.xMax - frameWidth;
            GUI.DrawTexture(lineArea, texture); 
        }

        /// <summary>
        /// Raycast pick for a ground click. A hit clears units, resource and enemy and marks the
        /// building's workers, but only returns the building; the caller assigns it through the
        /// setter.
        /// </summary>
        Building SelectBuildingGround() {
            Ray ray = Ground.instance.groundCam.cam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, Mathf.Infinity, maskBuildingsGround)) {
                if (hit.collider == null) return null;
                BuildingObject buildingObject = hit.collider.GetComponent<BuildingObject>();
                if (buildingObject == null) {
                    // A collider without the component is taken to be a child of the building
                    // object, so its parent is checked. Unlike BuildingUnderMouse, ghost buildings
                    // are not excluded here.
                    buildingObject = hit.collider.transform.parent.GetComponent<BuildingObject>();
                }
                // Runs before the worker loop, because ClearUnitSelection deselects every spawned
                // object and would erase the worker marks.
                ClearUnitSelection();
                selectedResource = null;
                selectedEnemy = null;

                // Workers are marked with OnSelect but not added to selectedUnits, so they are
                // shown but cannot be ordered; workers with no spawned object are skipped.
                foreach (Unit worker in buildingObject.building.workers) {
                    if (Ground.instance.unitSpawner.spawned.TryGetValue(worker.ID, out UnitObject unitObject)) {
                        unitObject.OnSelect();
                    }
                }
                

                return buildingObject.building;
            }
            return null;
        }

        /// <summary>
        /// Read-only check of what building is under the cursor in either view; the selection is
        /// left alone. On the ground it ignores ghosts, in orbit it maps the satellite marker's
        /// point to a building.
        /// </summary>
        public Building BuildingUnderMouse() {
            Ray ray;
            RaycastHit hit;
            BuildingObject buildingObject;

            if (GameManager.instance.gameView == GameManager.GameView.ground) {
                ray = Ground.instance.groundCam.cam.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, maskBuildingsGround)) {
                    if (hit.collider == null) return null;
                    buildingObject = hit.collider.GetComponent<BuildingObject>();
                    if (buildingObject == null) {
                        buildingObject = hit.collider.transform.parent.GetComponent<BuildingObject>();
                    }
                    // If the hit object is a ghost or has no BuildingObject, the orbital check
                    // that follows does not apply in this view, so the result is null.
                    if (buildingObject != null && !buildingObject.isGhost) return buildingObject.building;
                }
            } 

            if (GameManager.instance.gameView == GameManager.GameView.orbital) {
                ray = Orbital.instance.orbitalCamera.orbitCamera.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, maskBuildingOrbit)) {
                    if (hit.collider == null) return null;
                    SatBuilding satBuilding = hit.collider.GetComponent<SatBuilding>();
                    if (satBuilding != null) {
                        // The orbital view has only the marker, so the building is found by its
                        // point in the building manager.
                        return BuildingManager.instance.GetBuilding(satBuilding.point, false);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Raycast pick for a resource on the ground; it clears units, building and enemy before
        /// returning the hit, which the caller assigns.
        /// </summary>
        ResourceObject SelectResourceGround() {
            Ray ray = Ground.instance.groundCam.cam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, Mathf.Infinity, maskResourcesGround)) {
                if (hit.collider == null) return null;
                ResourceObject resourceObject = hit.collider.GetComponent<ResourceObject>();
                if (resourceObject == null) {
                    resourceObject = hit.collider.transform.parent.GetComponent<ResourceObject>();
                }
                ClearUnitSelection();
                selectedBuilding = null;
                selectedEnemy = null;

                // For a city, the inhabitants of the house at that point are marked on the map,
                // again without being added to the unit selection.
                if (resourceObject.type == Biome.BiomeType.city) {
                    House house = BuildingManager.instance.GetHouse(resourceObject.point);
                    if (house != null) {
                        foreach (int unitID in house.inhabitants) {
                            // Inhabitant entries below 0 are skipped before the spawner lookup.
                            if (unitID > -1) {
                                if (Ground.instance.unitSpawner.spawned.TryGetValue(unitID, out UnitObject unitObject)) {
                                    unitObject.OnSelect();
                                }
                            }
                        }
                    }
                }

                return resourceObject;
            }
            return null;
        }
        /// <summary>
        /// Returns only the biome type, and none when not in ground view or when nothing is hit.
        /// </summary>
        public Biome.BiomeType ResourceUnderMouse() {
            Ray ray;
            RaycastHit hit;

            if (GameManager.instance.gameView == GameManager.GameView.ground) {
                ray = Ground.instance.groundCam.cam.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, maskResourcesGround)) {
                    if (hit.collider == null) return Biome.BiomeType.none;
                    ResourceObject resourceObject = hit.collider.GetComponent<ResourceObject>();
                    if (resourceObject == null) {
                        resourceObject = hit.collider.transform.parent.GetComponent<ResourceObject>();
                    }
                    return resourceObject.type;
                }
            }
            return Biome.BiomeType.none;
        }


        /// <summary>
        /// Same raycast as EnemyUnderMouse, but a hit also clears units, building and resource so
        /// the enemy setter can take over.
        /// </summary>
        EnemyObject SelectEnemyGround() {
            Ray ray = Ground.instance.groundCam.cam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, Mathf.Infinity, maskEnemiesGround)) {
                if (hit.collider == null) return null;
                EnemyObject enemyObject = hit.collider.GetComponent<EnemyObject>();
                if (enemyObject == null) {
                    enemyObject = hit.collider.transform.parent.GetComponent<EnemyObject>();
                }
                ClearUnitSelection();
                selectedBuilding = null;
                selectedResource = null;

                return enemyObject;
            }
            return null;
        }
        /// <summary>
        /// Ground view only: no view check is made, and the ground camera is always used.
        /// </summary>
        public EnemyObject EnemyUnderMouse() {
            Ray ray = Ground.instance.groundCam.cam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, Mathf.Infinity, maskEnemiesGround)) {
                if (hit.collider == null) return null;
                EnemyObject enemyObject = hit.collider.GetComponent<EnemyObject>();
                if (enemyObject == null) {
                    enemyObject = hit.collider.transform.parent.GetComponent<EnemyObject>();
                }
                return enemyObject;
            }
            return null;
        }

        /// <summary>
        /// Time of the last accepted unit click, used to detect double clicks.
        /// </summary>
        double doubleClickTime;
        /// <summary>
        /// Picks a unit under the mouse on the ground. Shift adds to the selection; a second click
        /// within 0.5 s selects every unit that the spawner reports as the same as the clicked one.
        /// A miss empties the selection.
        /// </summary>
        void SelectUnitGround() {
            Ray ray = Ground.instance.groundCam.cam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, Mathf.Infinity, maskUnitsGround)) {
                if (hit.collider == null) {
                    ClearUnitSelection();
                    return;
                }
                UnitObject unitObject = hit.collider.GetComponent<UnitObject>();
                if (unitObject == null) {
                    unitObject = hit.collider.transform.parent.GetComponent<UnitObject>();
                }
                // A third lookup on the grandparent covers colliders nested two levels under the
                // unit object.
                if (unitObject == null) {
                    unitObject = hit.collider.transform.parent.parent.GetComponent<UnitObject>();
                }
                if (unitObject == null) {
                    Debug.LogError("collider with no UnitObject");
                    return;
                }
                selectedResource = null;
                selectedBuilding = null;
                selectedEnemy = null;

                // A health of 0 passes this check; SelectOneUnit then ignores such a unit, but the
                // double-click time is still updated.
                if (unitObject.unit.Health() >= 0) {
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
                        // Example: clicks at 10.0 s and 10.3 s differ by 0.3 < 0.5, so the second
                        // is a double click. Because the time is stored on every accepted click, a
                        // third click at 10.6 s counts as one too.
                        if (Time.timeSinceLevelLoadAsDouble - doubleClickTime < 0.5) {
                            // double click
                            UnitObject[] all = Ground.instance.unitSpawner.AllSameUnitsAs(unitObject.unit);
                            for (int i = 0; i < all.Length; i++) {
                                // The menu is refreshed only for the last unit, so a group of any
                                // size updates it once.
                                AddUnitToSelection(all[i], i == all.Length - 1);
                            }
                        } else {
                            // 1 click
                            AddUnitToSelection(unitObject);
                        }
                    } else {
                        // Without Shift, a double click replaces the selection with the whole
                        // matching group.
                        if (Time.timeSinceLevelLoadAsDouble - doubleClickTime < 0.5) {
                            // double click
                            UnitObject[] all = Ground.instance.unitSpawner.AllSameUnitsAs(unitObject.unit);
                            ClearUnitSelection();
                            for (int i = 0; i < all.Length; i++) {
                                AddUnitToSelection(all[i], i == all.Length - 1);
                            }
                        } else {
                            // 1 click
                            SelectOneUnit(unitObject);                            
                        }
                    }
                    // Stored for single and double clicks alike, so a quick run of clicks keeps
                    // counting as double clicks.
                    doubleClickTime = Time.timeSinceLevelLoadAsDouble;
                }
            } else {
                ClearUnitSelection();
            }
        }

        /// <summary>
        /// Read-only unit lookup for either view. In orbit it returns the first unit on the
        /// marker's tile, not the unit nearest the cursor.
        /// </summary>
        public Unit UnitUnderMouse() {
            Ray ray;
            RaycastHit hit;
            UnitObject unitObject;

            if (GameManager.instance.gameView == GameManager.GameView.ground) {
                ray = Ground.instance.groundCam.cam.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, maskUnitsGround)) {
                    if (hit.collider == null) return null;
                    unitObject = hit.collider.GetComponent<UnitObject>();
                    if (unitObject == null) {
                        unitObject = hit.collider.transform.parent.GetComponent<UnitObject>();
                    }
                    if (unitObject == null) {
                        unitObject = hit.collider.transform.parent.parent.GetComponent<UnitObject>();
                    }
                    if (unitObject == null) {
                        Debug.LogError("collider with no UnitObject");
                        return null;
                    }
                    return unitObject.unit;
                }
            } 

            if (GameManager.instance.gameView == GameManager.GameView.orbital) {
                ray = Orbital.instance.orbitalCamera.orbitCamera.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, maskUnitsOrbit)) {
                    if (hit.collider == null) return null;
                    SatUnit satUnit = hit.collider.GetComponent<SatUnit>();
                    if (satUnit != null) {
                        Unit[] unitsInPoint = UnitManager.instance.UnitsOnTile(satUnit.point, false);
                        // Uses UnitsOnTile, the exact tile, while selection in orbit uses
                        // UnitsCloseToTile, so the two can give different units for the same
                        // marker.
                        if (unitsInPoint.Length > 0) return unitsInPoint[0];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Orbital click on a unit marker: selects all units near the marker's tile except seated
        /// crew. Every path ends with ShowImmediate so the satellite view redraws at once.
        /// </summary>
        void SelectUnitOrbit() {
            selectedBuilding = null;
            selectedResource = null;

            Ray ray = Orbital.instance.orbitalCamera.orbitCamera.ScreenPointToRay(Input.mousePosition);

            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, maskUnitsOrbit)) {
                if (hit.collider == null) {
                    ClearUnitSelection();
                    SatView.instance.ShowImmediate();
                    return;
                }
                SatUnit satUnit = hit.collider.transform.GetComponent<SatUnit>();

                selectedResource = null;
                selectedBuilding = null;
                selectedEnemy = null;

                if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift)) {
                    ClearUnitSelection();
                }

                // Unlike the drag in orbit, only seated crew are filtered here, so units
                // UnitIsMultiSelectable would reject can still be added.
                Unit[] units = UnitManager.instance.UnitsCloseToTile(satUnit.point, 4, false);
                if (units.Length != 0) {
                    foreach (Unit unit in units) {
                        if (unit.IsSeatedCrew()) {
                            continue;
                        }                    
                        AddUnitToSelection(unit, false);
                    }
                    Sound.instance.PlayUnitSelection();
                } else {
                    ClearUnitSelection();
                }

                // Refreshed once after the loop, because each add above passes showInfo false.
                unitMenu.ShowInfo();
                SatView.instance.ShowImmediate();
            } else {
                ClearUnitSelection();
                SatView.instance.ShowImmediate();
            }
        }
        /// <summary>
        /// Clears the building and resource first, so a miss leaves selectedBuilding null and
        /// SelectionOrbit goes on to try units.
        /// </summary>
        void SelectBuildingOrbit() {
            selectedBuilding = null;
            selectedResource = null;

            Ray ray = Orbital.instance.orbitalCamera.orbitCamera.ScreenPointToRay(Input.mousePosition);

            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity, maskBuildingOrbit)) {
                if (hit.collider == null) {
                    SatView.instance.ShowImmediate();
                    return;
                }
                SatBuilding satBuilding = hit.collider.transform.GetComponent<SatBuilding>();
                // The marker holds only a point, so the building comes from the building manager;
                // if none exists there the selection stays empty.
                Building building = BuildingManager.instance.GetBuilding(satBuilding.point, false);
                if (building != null) {
                    selectedResource = null;
                    ClearUnitSelection();
                    selectedEnemy = null;
                    selectedBuilding = building;
                }
                SatView.instance.ShowImmediate();
            } else {
                SatView.instance.ShowImmediate();
            }
        }

        /// <summary>
        /// Rules for box and orbital-drag selection. A unit is rejected if it has a workplace, has
        /// exactly 0 health, has a construct action scheduled, or is seated crew.
        /// </summary>
        public bool UnitIsMultiSelectable(Unit unit) {
            if (unit.GetWorkplace() != null) return false;
            if (unit.Health() == 0) return false;
            if (unit.ActionTypeScheduled(Action.Type.construct)) return false;
            if (unit.IsSeatedCrew()) return false;

            if (!unit.GetBlueprint().isPerson && !unit.HasDriver()) return false; // no drones
            return true;
        }

        /// <summary>
        /// Moves the selector of the given type onto the object, at selectorHeight, and hides every
        /// other type. A reach size of 0 hides the circle; otherwise it is scaled to twice the size
        /// on every axis.
        /// </summary>
        public void Outline(GameObject gameObject, SelectorType selectorType, float reachCircleSize) {
            Vector3 pos = gameObject.transform.position;
            pos.y = selectorHeight;
            // Starts at 1, so passing SelectorType.none hides every selector.
            for (int i = 1; i < selectors.Length; i++) {
                if ((int)selectorType == i) {
                    selectors[i].transform.position = pos;
                    selectors[i].SetActive(true);
                } else {
                    selectors[i].SetActive(false);                    
                }
            }
            if (reachCircleSize == 0) {
                reachCircle.gameObject.SetActive(false);
            } else {
                reachCircle.gameObject.SetActive(true);
                reachCircle.position = pos;
                // Example: a service reach of 5 gives a scale of (10, 10, 10).
                reachCircle.localScale = new Vector3(reachCircleSize * 2f, reachCircleSize * 2f, reachCircleSize * 2f);
            }

        }
        /// <summary>
        /// Hides every selector from index 1 and the reach circle, whichever object was outlined.
        /// </summary>
        public void DeOutline(GameObject gameObject) {
            for (int i = 1; i < selectors.Length; i++) {
                selectors[i].SetActive(false);
            }
            reachCircle.gameObject.SetActive(false);
        }

        /// <summary>
        /// Keeps only units that pass the filter, counting down because each removal shortens the
        /// list. Removal goes through RemoveUnitFromSelection, which refreshes the menu once per
        /// removed unit.
        /// </summary>
        public void Filter(Unit.UnitFilter filter, bool considerAmmo) {
            for (int i=selectedUnits.Count-1; i>=0; i--) {
                if (!selectedUnits[i].Filter(filter, considerAmmo)) {
                    RemoveUnitFromSelection(selectedUnits[i]);
                }
            }
        }
        public void Filter(Unit.UnitFilter[] filters, bool considerAmmo = false) {
            for (int i=selectedUnits.Count-1; i>=0; i--) {
                if (!selectedUnits[i].Filter(filters, considerAmmo)) {
                    RemoveUnitFromSelection(selectedUnits[i]);
                }
            }
        }
        /// <summary>
        /// Opposite of Filter: removes the units that pass and keeps the rest.
        /// </summary>
        public void InverseFilter(Unit.UnitFilter filter, bool considerAmmo) {
            for (int i=selectedUnits.Count-1; i>=0; i--) {
                if (selectedUnits[i].Filter(filter, considerAmmo)) {
                    RemoveUnitFromSelection(selectedUnits[i]);
                }
            }
        }
        public void InverseFilter(Unit.UnitFilter[] filters, bool considerAmmo = false) {
            for (int i=selectedUnits.Count-1; i>=0; i--) {
                if (selectedUnits[i].Filter(filters, considerAmmo)) {
                    RemoveUnitFromSelection(selectedUnits[i]);
                }
            }
        }
        /// <summary>
        /// Shortcuts that call the single-filter Filter with considerAmmo false.
        /// </summary>
        public void FilterMilitary() {
            Filter(Unit.UnitFilter.military, false);
        }
        public void FilterMelee() {
            Filter(Unit.UnitFilter.melee, false);
        }
        public void FilterRanged() {
            Filter(Unit.UnitFilter.ranged, false);
        }
        public void FilterNonMilitary() {
            Filter(Unit.UnitFilter.nonMilitary, false);
        }
        /// <summary>
        /// Keeps only units that have the given equipment, walking backwards for the same reason as
        /// Filter.
        /// </summary>
        public void FilterWithEquipment(Mats.Type equipment) {
            for (int i=selectedUnits.Count-1; i>=0; i--) {
                if (!selectedUnits[i].HasEquipment(equipment)) {
                    RemoveUnitFromSelection(selectedUnits[i]);
                }
            }
        }
        /// <summary>
        /// Keeps only units that do not have the given equipment.
        /// </summary>
        public void FilterWithoutEquipment(Mats.Type equipment) {
            for (int i=selectedUnits.Count-1; i>=0; i--) {
                if (selectedUnits[i].HasEquipment(equipment)) {
                    RemoveUnitFromSelection(selectedUnits[i]);
                }
            }
        }

        /// <summary>
        /// Integer average of the selected units' grid points, or null when nothing is selected.
        /// </summary>
        public Point CenterOfSelectedUnits() {
            if (selectedUnits.Count == 0) return null;
            int xs = 0;
            int ys = 0;
            foreach (Unit unit in selectedUnits) {
                xs += unit.point.x;
                ys += unit.point.y; 
            }
            // Integer division truncates. Example: points (1, 2) and (4, 6) sum to (5, 8) and give
            // (2, 4).
            xs /= selectedUnits.Count;
            ys /= selectedUnits.Count;
            return new Point(xs, ys);
        }


    } 
}
