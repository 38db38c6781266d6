/*
 * Keeps the selected building's info panel in sync with the game and carries out the panel's
 * button actions. FixedUpdate passes Select.instance.selectedBuilding to ShowInfo on every physics
 * step, and ShowInfo redraws everything from scratch: header, action buttons, warnings, worker
 * slots, status panels and ground marks. ShowConstruction and ShowOpen fill in the part that
 * depends on status. The public handlers act on the same selected building, and several of them
 * set the selection to null. Because the refresh runs every step, the panel hides itself on the
 * next step after that.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class SelectedBuildingMenu : MonoBehaviour
    {
        public TextMeshProUGUI typeInfo;
        public BuildingInfoPanel infoPanel;
        public Image icon;
        public LogisticsMenu logistics;
        public RectTransform workersPanel;
        /// <summary>
        /// Slot widgets for workers, indexed by slot. ShowInfo reads indices up to the blueprint's
        /// workerCapacity, so this array needs at least that many entries.
        /// </summary>
        public UnitIcon[] workers;
        public TextMeshProUGUI workersHeading;
        public Sprite noWorkerIcon;
        /// <summary>
        /// One panel per Building.Status value, matched by the enum's integer value. Only the panel
        /// whose index equals the current status is shown.
        /// </summary>
        public GameObject[] contentPanels;
        public TextMeshProUGUI constructionStatus;
        public StorageMenu matsConstr;
        public TextMeshProUGUI openInfo;
        public RoutePlanner routePlanner;
        public GameObject warnings;
        public TextMeshProUGUI warningText;
        public RecipeMenu recipeMenu;

        /// <summary>
        /// Popup texts for an occupied slot, an empty slot, and a slot past desiredWorkers. Each is
        /// handed whole to MenuPopup.SetPopupText.
        /// </summary>
        public string[] workerPopup;
        public string[] noWorkerPopup;
        public string[] blockedWorkerPopup;

        public GameObject rallyPointButton;
        public GameObject nuclearButton;
        public GameObject lessWorkers;
        public GameObject moreWorkers;
        /// <summary>
        /// Parallel to workers. A cross is shown on every slot whose index is at or past the
        /// building's desiredWorkers.
        /// </summary>
        public GameObject[] redCrosses;
        public GameObject emptyBuilding;
        public RectTransform Healthfill;
        public TextMeshProUGUI Healthtext;
        public Image healthColor;
        public GameObject cityplan;
        public GameObject launchNuke;
        public GameObject launchShuttle;

        public SelectedUnitMenu unitMenu;
        public RallyPoint rallyPoint;

        public MenuPopup rallyPointPopup;

        public GameObject routeForAllPanel;
        public GameObject deleteAllRoutesButton;
        public GameObject backpacksButton;

        /// <summary>
        /// Tint for an empty worker slot. The 0.25 alpha dims the icon while keeping it visible.
        /// </summary>
        public Color noWorkerColor = new Color(1f, 1f, 1f, 0.25f);

        void Update()
        {
            // Escape deselects the building, but only if no other handler has already consumed the
            // key this frame. It is also ignored while the route planner is open, so Escape goes
            // to the planner instead.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (EscResponse.alreadyCalled == false && !routePlanner.enabled)
                {
                    Select.instance.selectedBuilding = null;
                    gameObject.SetActive(false);
                    // Marks the press as consumed so later Escape handlers in the same frame do
                    // nothing.
                    EscResponse.alreadyCalled = true;
                }
            }
        }

        void FixedUpdate()
        {
            // Redraws on every physics step so values that change during the simulation stay
            // current.
            ShowInfo(Select.instance.selectedBuilding);
        }

        public void ShowInfo(Building building)
        {
            // Nothing is selected, so the whole menu is hidden. The same path runs on the step
            // after any action below sets the selection to null.
            if (building == null)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);

            // The blueprint is looked up by the integer value of the building's type, so the
            // blueprints array must be ordered by Building.Type.
            BuildingBlueprint blueprint = BuildingManager.instance.blueprints[(int)building.type];
            typeInfo.text = blueprint.TranslatedNameSingularCapital();
            infoPanel.Fill(blueprint.type, building.point);
            icon.sprite = blueprint.icon;

            if (blueprint.rallyPointAllowed)
            {
                rallyPointButton.SetActive(true);
                // A rally point equal to the building's own point is treated as unset, so no rally
                // marker is drawn.
                if (building.point != building.rallyPoint)
                {
                    rallyPoint.ShowRally(building);
                }
                if (building.type == Building.Type.launchPad)
                {
                    rallyPointPopup.SetPopupText("Set target");
                }
                else if (building.type == Building.Type.spaceShuttleRamp)
                {
                    rallyPointPopup.SetPopupText("Set destination");
                }
                else
                {
                    rallyPointPopup.SetPopupText("Set rally point");
                }
            }
            else
            {
                rallyPointButton.SetActive(false);
            }

            if (blueprint.functionRadar)
            {
                var radar = building as RadarBuilding;
                // The code treats a nonzero foundX as a located silo. The same test decides the
                // "Nuke silo found!" text and GotoSilo.
                nuclearButton.SetActive(radar.foundX != 0);
            }
            else
            {
                nuclearButton.SetActive(false);
            }

            if (blueprint.type == Building.Type.launchPad)
            {
                var launch = building as LaunchPadBuilding;
                // The launch button appears only in the targetLocked state, which is the same
                // state LaunchRocket requires.
                launchNuke.SetActive(launch.NukeStatus() == LaunchPadBuilding.NukeInstalation.targetLocked);
            }
            else
            {
                launchNuke.SetActive(false);
            }

            if (blueprint.type == Building.Type.spaceShuttleRamp)
            {
                var launch = building as LaunchPadBuilding;
                // These are the same two conditions LaunchShuttle checks: a destination other than
                // the ramp itself, and at least one passenger.
                launchShuttle.SetActive(launch.rallyPoint != launch.point && launch.passengers.Count > 0);
            }
            else
            {
                launchShuttle.SetActive(false);
            }

            if (blueprint.functionDepot)
            {
                routeForAllPanel.SetActive(true);
                var storage = building as StorageBuilding;
                bool hasRoutes = false;
                for (int type = 0; type < MatManager.NumOfMatTypes(); type++)
                {
                    // The loop stops at the first enabled material that has any connection,
                    // because a single route is enough to show the delete-all button.
                    if (storage.storage.enabled[type] && storage.NumOfConnectionsOf((Mats.Type)type) > 0)
                    {
                        hasRoutes = true;
                        break;
                    }
                }
                deleteAllRoutesButton.SetActive(hasRoutes);
            }
            else
            {
                routeForAllPanel.SetActive(false);
            }

            //warning
            string warning = building.Warning();
            // Building.Warning returns an empty string when there is nothing to report, and then
            // the warning box is hidden.
            if (warning == "")
            {
                warnings.SetActive(false);
            }
            else
            {
                warnings.SetActive(true);
                warningText.text = warning;
            }

            //specific panels
            if (building is StorageBuilding)
            {
                logistics.Fill(building as StorageBuilding);
                logistics.gameObject.SetActive(true);
            }
            else
            {
                logistics.gameObject.SetActive(false);
            }

            // Shown only under the conditions that let EquipBackpacks do something; see
            // ShowBackpackButton.
            backpacksButton.SetActive(ShowBackpackButton(building));

            //empty building button
            bool hasPassengers = false;
            // The empty button appears for a wall-type building that holds workers, or for a
            // shuttle ramp that holds passengers. EmptyBuilding handles both cases.
            if (blueprint.functionWall && blueprint.workerCapacity > 0 && building.workers.Count > 0)
            {
                hasPassengers = true;
            }
            if (building.type == Building.Type.spaceShuttleRamp && (building as LaunchPadBuilding).passengers.Count > 0)
            {
                hasPassengers = true;
            }
            emptyBuilding.SetActive(hasPassengers);

            //workers
            if (blueprint.workerCapacity == 0)
            {
                workersPanel.gameObject.SetActive(false);
            }
            else
            {
                workersPanel.gameObject.SetActive(true);
                workersHeading.text = Localize.Translate(blueprint.workerHeading);

                //available workers
                int velikostWorkersPanelu = 106;
                for (int i = 0; i < blueprint.workerCapacity; i++)
                {
                    workers[i].gameObject.SetActive(true);
                    // Slots below workers.Count show real units. The rest are placeholders with no
                    // unit and a dimmed icon.
                    if (i < building.workers.Count)
                    {
                        velikostWorkersPanelu += building.workers[i].GetBlueprint().iconWidth;
                        workers[i].Fill(building.workers[i]);
                        workers[i].icon.color = Color.white;
                        // A slot at or past desiredWorkers gets the blocked text even while a
                        // worker still fills it. This happens when the desired count was lowered
                        // below the current staff.
                        if (i >= building.desiredWorkers)
                        {
                            workers[i].icon.GetComponent<MenuPopup>().SetPopupText(blockedWorkerPopup);
                        }
                        else
                        {
                            workers[i].icon.GetComponent<MenuPopup>().SetPopupText(workerPopup);
                        }

                        // Refreshes the worker's selector, in line with the "rout points" note.
                        Ground.instance.unitSpawner.UpdateSelector(building.workers[i]); //rout points
                    }
                    else
                    {
                        velikostWorkersPanelu += 32;
                        workers[i].Fill(null);
                        workers[i].icon.color = noWorkerColor;
                        if (i >= building.desiredWorkers)
                        {
                            workers[i].icon.GetComponent<MenuPopup>().SetPopupText(blockedWorkerPopup);
                        }
                        else
                        {
                            workers[i].icon.GetComponent<MenuPopup>().SetPopupText(noWorkerPopup);
                        }
                    }

                    redCrosses[i].SetActive(i >= building.desiredWorkers);
                }
                //unused worker slots
                for (int i = blueprint.workerCapacity; i < workers.Length; i++)
                {
                    workers[i].gameObject.SetActive(false);
                }
                // Wall-type buildings never show the minus and plus controls. Otherwise the two
                // buttons follow the same bounds that LessWorkers and MoreWorkers enforce: 0 and
                // workerCapacity.
                lessWorkers.SetActive(building.desiredWorkers > 0 && !blueprint.functionWall);
                moreWorkers.SetActive(building.desiredWorkers < building.GetBlueprint().workerCapacity && !blueprint.functionWall);
                // The panel is never narrower than 170. For example, a single empty slot gives 106
                // + 32 = 138, which is raised to 170.
                if (velikostWorkersPanelu < 170)
                {
                    velikostWorkersPanelu = 170;
                }
                workersPanel.sizeDelta = new Vector2(velikostWorkersPanelu, workersPanel.sizeDelta.y);
            }

            //status
            for (int i = 0; i < contentPanels.Length; i++)
            {
                contentPanels[i].SetActive((int)building.status == i);
            }

            //city plan?
            if (building.type == Building.Type.cityHall)
            {
                CityHallBuilding ch = (CityHallBuilding)building;
                // Points the shared city plan UI at this hall's plan before showing it, so the
                // checkboxes reflect the selected hall.
                CityPlans.instance.SetIndex(ch.planIndex);
                CityPlans.instance.UpdateCheckboxes();
                cityplan.SetActive(true);
            }
            else
            {
                cityplan.SetActive(false);
            }

            #region specific menu parts
            // Closed buildings get no extra text, only their status panel.
            switch (building.status)
            {
                case Building.Status.construction:
                    ShowConstruction(building);
                    break;
                case Building.Status.open:
                    ShowOpen(building);
                    break;
                case Building.Status.closed:
                    break;
            }
            #endregion

            #region ground marks
            // Ground marks are drawn only in the ground view. They are cleared first so marks from
            // the previous step or another building don't pile up.
            if (GameManager.instance.gameView == GameManager.GameView.ground)
            {
                GroundMarks.instance.Clear();
                BuildingBlueprint blue = building.GetBlueprint();

                if (building is StorageBuilding && !blue.functionDepot)
                {
                    var storage = building as StorageBuilding;
                    //we need to test for connections only - number of open routes may be untrue
                    storage.RefreshConnections();
                    GroundMarks.instance.ShowStorageConnections(storage);
                }
                if (blue.functionConstructionOffice)
                {
                    GroundMarks.instance.ShowConstructionCircles(building.point);
                }
                if (blue.functionMarketplace)
                {
                    // Draws the service reach of every marketplace within three area sizes, not
                    // just the selected one, so overlapping coverage is visible.
                    var list = BuildingManager.instance.FindBuildingsInRange(building.point, Area.areaSize * 3, Building.Type.marketplace);
                    foreach (Building bui in list)
                    {
                        GroundMarks.instance.ShowServiceCircle(bui.GetBlueprint().serviceReach, bui.point);
                    }
                }
                if (blue.functionCannon)
                {
                    // Same approach for cannons, using each cannon's rangedRange as the circle
                    // radius.
                    var list = BuildingManager.instance.FindCannonsInRange(building.point, Area.areaSize * 3);
                    foreach (Building bui in list)
                    {
                        GroundMarks.instance.ShowServiceCircle(bui.GetBlueprint().rangedRange, bui.point);
                    }
                }
            }
            #endregion
        }

        private void ShowConstruction(Building building)
        {
            // While health is exactly 1 and the blueprint needs construction materials at this
            // point, the panel lists the site's materials. Otherwise it shows progress.
            if (building.Health() == 1f && building.GetBlueprint().AmountOfConstructionMats(building.point) > 0)
            {
                matsConstr.gameObject.SetActive(true);
                constructionStatus.text = Localize.Translate("Waiting for construction materials");
                matsConstr.Fill(building.constructionSite);
            }
            else
            {
                matsConstr.gameObject.SetActive(false);
                // Progress is health as a floored percentage of full hitpoints. For example,
                // health 37.5 out of 150 shows "25%".
                constructionStatus.text = Localize.Translate("Construction progress: {0}%", 
                    Mathf.FloorToInt((building.Health() / building.GetBlueprint().hitpoints) * 100));
            }
        }

        private void ShowOpen(Building building)
        {
            // The info text is assembled in local info from a base sentence plus one fragment for
            // each function flag the blueprint has, so several fragments can combine.
            openInfo.text = "";
            string info = Localize.Translate("Building is ready.");
            BuildingBlueprint blueprit = building.GetBlueprint();

            if (blueprit.functionLogistics)
            {
                int matsNumber = (building as StorageBuilding).storage.TotalNumOfMats();
                // Storage counts as full once the total of all stored materials reaches
                // storageCapacity, so a value at or over capacity shows the warning.
                if (matsNumber >= blueprit.storageCapacity)
                {
                    info += " " + Localize.Translate("Storage is full!");
                }
            }
            if (blueprit.functionResourceCollector)
            {
                if (building.workers.Count == 0)
                {
                    info += " " + Localize.Translate("No worker!");
                }
                else if (blueprit.gatherResource == Mats.Type.water)
                {
                    // Pumping progress is production divided by the first recipe's productionTime,
                    // floored to a percent. For example, 3 out of 12 shows "25%".
                    info += " " + Localize.Translate("Pumping water: {0}%", 
                        Mathf.FloorToInt((building as ResourceCollectorBuilding).production / blueprit.production[0].productionTime * 100));
                }
                else
                {
                    info += " " + Localize.Translate("Harvesting resource:") + " "
                        + MatManager.instance.blueprints[(int)blueprit.gatherResource].TranslatedNameSingular();
                }

            }
            if (blueprit.functionFactory)
            {
                var factory = building as FactoryBuilding;
                if (factory.NumOfPresentWorkers() == 0)
                {
                    info += " " + Localize.Translate("Waiting for workers.");
                }
                else if (factory.production <= 0)
                {
                    info += " " + Localize.Translate("Waiting for resources.");
                }
                else
                {
                    // Uses the recipe at lastProductionIndex for both the product name (its first
                    // output) and the percentage. The text appears on a new line.
                    info += "\n" + Localize.Translate("Producing {0} {1}%", 
                        MatManager.instance.blueprints[(int)blueprit.production[factory.lastProductionIndex].output[0].matType].TranslatedNameSingular(), 
                        Mathf.FloorToInt(factory.production / blueprit.production[factory.lastProductionIndex].productionTime * 100));
                }
                recipeMenu.gameObject.SetActive(true);
                recipeMenu.Fill(factory);
            }
            else
            {
                recipeMenu.gameObject.SetActive(false);
            }
            if (blueprit.functionHospital)
            {
                var hospital = building as HospitalBuilding;
                int count = 0;
                // The patients collection can hold null entries, so only non-null units are
                // counted.
                foreach (Unit unit in hospital.patients)
                {
                    if (unit != null)
                    {
                        count++;
                    }
                }
                info = $"{info} {Localize.Translate("Number of patients:")} {count}";
            }
            if (blueprit.functionFarm)
            {
                var farm = building as FarmBuilding;
                int num = farm.NumOfSupportBuildings();
                info += " " + Localize.Translate("Number of {0}:{1}", BuildingManager.instance.blueprints[(int)Building.Type.field].TranslatedNamePlural(), num.ToString());
            }

            if (blueprit.functionField)
            {
                var field = building as FieldBuilding;
                // A negative growth value marks a field that has no water. Otherwise growth out of
                // FieldBuilding.growTime gives the percentage.
                if (field.growth < 0)
                {
                    info += "\n" + Localize.Translate("Waiting for water");
                }
                else
                {
                    info += " " + Localize.Translate("Growing crops {0}%",
                        (Mathf.FloorToInt((field.growth / FieldBuilding.growTime) * 100).ToString()));
                }
            }
            if (blueprit.functionRadar)
            {

                var radar = building as RadarBuilding;
                if (radar.foundX != 0)
                {
                    info += "\n" + Localize.Translate("Nuke silo found!");
                }
                // At zero progress the radar is still gathering supplies, so the panel shows
                // collected versus needed food and scrap, such as "2/5". Once progress is above
                // zero it shows the search percentage.
                if (radar.progress == 0)
                {
                    info += "\n" + Localize.Translate("Using supplies: Food {0}, Electronic scrap {1}",
                        radar.food + "/" + RadarBuilding.NukeSearchFoodNeeded(), radar.scrap + "/" + RadarBuilding.NukeSearchEscrapNeeded());
                }
                else
                {
                    info += " " + Localize.Translate("Searching for nuke silo {0}%", 
                        Mathf.FloorToInt(radar.progress / RadarBuilding.searchTime * 100).ToString());
                }
            }
            if (blueprit.functionCannon)
            {
                int ammo = (building as StorageBuilding).ammo;
                info += " " + Localize.Translate("Ammunition: {0}", ammo.ToString());
            }
            if (blueprit.functionCityHall)
            {
                // These fragments are appended with no leading space, unlike most of the fragments
                // above.
                info += Localize.Translate("City plan:") + Localize.Translate(CityPlans.instance.plans[(building as CityHallBuilding).planIndex].planName) + "\n";
                info += (building as CityHallBuilding).Decision();
            }
            if (blueprit.type == Building.Type.launchPad)
            {
                switch ((building as LaunchPadBuilding).NukeStatus())
                {
                    case LaunchPadBuilding.NukeInstalation.none:
                        info += Localize.Translate("TXT_launchPad_none");
                        break;
                    case LaunchPadBuilding.NukeInstalation.coming:
                        info += Localize.Translate("TXT_launchPad_coming");
                        break;
                    case LaunchPadBuilding.NukeInstalation.instaled:
                        info += Localize.Translate("TXT_launchPad_instaled");
                        break;
                    case LaunchPadBuilding.NukeInstalation.targetLocked:
                        info += Localize.Translate("TXT_launchPad_targetLocked");
                        break;
                }
            }
            if (blueprit.type == Building.Type.spaceShuttleRamp)
            {
                var launch = building as LaunchPadBuilding;
                int passSpace = launch.OcupiedSpace();
                // OcupiedSpace reports how much room passengers take up. Zero means the ramp is
                // empty.
                if (passSpace == 0)
                {
                    info += Localize.Translate("TXT_spaceShuttle_noPassengers");
                }
                else
                {
                    if (building.rallyPoint == building.point)
                    {
                        info += Localize.Translate("TXT_spaceShuttle_noTarget");
                    }
                    // Fills in the passenger count and the percentage of capacity used. For
                    // example, 30 units of space out of 120 gives 25.
                    info += Localize.Translate("TXT_spaceShuttle_ready{0}{1}", launch.passengers.Count, 100f * passSpace / LaunchPadBuilding.passangerCapacity);
                }
            }

            openInfo.text = info;

            //healtbar
            float proportion = building.Health() / building.GetBlueprint().hitpoints;
            // The bar's full width is 318, scaled by the health ratio. For example, half health
            // gives a width of 159.
            Healthfill.sizeDelta = new Vector2(proportion * 318, 19);
            Healthtext.text = Localize.Translate("Hitpoints {0}/{1}", Mathf.FloorToInt(building.Health()),
                Mathf.FloorToInt(building.GetBlueprint().hitpoints));
            // The colour moves from red at 0 health to green at full. Half health gives (0.25,
            // 0.25, 0).
            healthColor.color = new Color((1 - proportion) * 0.5f, proportion * 0.5f, 0);
        }

        public void Demolish()
        {
            // Demolishes by position, then clears the selection so the menu closes on the next
            // step.
            BuildingManager.instance.Demolish(Select.instance.selectedBuilding.point);
            Select.instance.selectedBuilding = null;
        }

        public void ClickWorkers(int index)
        {
            // Placeholder slots have no unit behind them, so clicking them does nothing.
            if (Select.instance.selectedBuilding.workers.Count <= index)
            {
                return;//clicked no worker
            }
            if (Input.GetMouseButtonUp(0)) //left mouse button
            {
                Select.instance.ClearUnitSelection();
                // The unit is read before the selection is cleared, because afterwards it can no
                // longer be reached through Select.
                Unit selected = Select.instance.selectedBuilding.workers[index];
                Select.instance.selectedBuilding = null;
                Select.instance.AddUnitToSelection(selected, true);
                Ground.instance.unitSpawner.UpdateSelector(selected);
            }
            if (Input.GetMouseButtonUp(1)) //right mouse button -> select all of them
            {
                Select.instance.ClearUnitSelection();

                // The workers are copied first for the same reason: the building stops being
                // reachable once selectedBuilding is set to null.
                List<Unit> all = new List<Unit>();
                for (int i = 0; i < Select.instance.selectedBuilding.workers.Count; i++)
                {
                    all.Add(Select.instance.selectedBuilding.workers[i]);
                }

                Select.instance.selectedBuilding = null;

                for (int i = 0; i < all.Count; i++)
                {
                    Unit selected = all[i];
                    Select.instance.AddUnitToSelection(selected, true);
                    Ground.instance.unitSpawner.UpdateSelector(selected);
                }
            }
            // These flags, the sounds and the unit menu refresh run after any click that gets past
            // the slot check, even if neither mouse button was released.
            Select.suspendSelection = true;
            UnitManager.suspendCommand = true;
            Sound.instance.PlayInterface(2);
            Sound.instance.PlayUnitSelection();
            unitMenu.ShowInfo();
        }

        public void View()
        {
            // The building's 2D point maps to world X and Z, with height 0.
            Ground.instance.JumpCamera(new Vector3(
                Select.instance.selectedBuilding.point.x,
                0,
                Select.instance.selectedBuilding.point.y));
        }

        public void RallyPoint()
        {
            if(Select.instance.selectedBuilding == null)
            {
                return;
            }
            rallyPoint.StartRally(Select.instance.selectedBuilding);
        }

        public void LessWorkers()
        {
            if (Select.instance.selectedBuilding == null)
            {
                return;
            }
            // Clicking the button always switches auto-employ on, even when the count is already
            // at its bound and does not change.
            Select.instance.selectedBuilding.autoEmploy = true;
            if (Select.instance.selectedBuilding.desiredWorkers == 0)
            {
                return;
            }
            Select.instance.selectedBuilding.desiredWorkers--;
        }

        public void MoreWorkers()
        {
            if (Select.instance.selectedBuilding == null)
            {
                return;
            }
            // Same as LessWorkers, but capped at the blueprint's workerCapacity.
            Select.instance.selectedBuilding.autoEmploy = true;
            if (Select.instance.selectedBuilding.desiredWorkers >= Select.instance.selectedBuilding.GetBlueprint().workerCapacity)
            {
                return;
            }
            Select.instance.selectedBuilding.desiredWorkers++;
        }

        public void EmptyBuilding()
        {
            if (Select.instance.selectedBuilding == null)
            {
                return;
            }
            if (Select.instance.selectedBuilding.type == Building.Type.spaceShuttleRamp)
            {
                var launch = Select.instance.selectedBuilding as LaunchPadBuilding;
                // Every passenger steps out with its actions cleared. Both passenger lists are
                // then emptied so they stay in step.
                foreach (Unit unit in launch.passengers)
                {
                    unit.ClearActions();
                    unit.StepOut(true);
                }
                launch.passengers.Clear();
                launch.passengerIDs.Clear();
            }
            else
            {
                // The workers are copied before RemoveAllWorkers so the former workers' selectors
                // can still be updated afterwards.
                List<Unit> workers = new List<Unit>(Select.instance.selectedBuilding.workers);
                Select.instance.selectedBuilding.RemoveAllWorkers();
                foreach (Unit unit in workers)
                {
                    Ground.instance.unitSpawner.UpdateSelector(unit);
                }
            }
        }

        public void GotoSilo()
        {
            if (Select.instance.selectedBuilding == null)
            {
                return;
            }
            var radar = Select.instance.selectedBuilding as RadarBuilding;
            if (radar.foundX != 0)
            {
                Ground.instance.JumpCamera(new Point(radar.foundX, radar.foundY));
            }
        }

        public void RouteForAll()
        {
            if (Select.instance.selectedBuilding == null)
            {
                return;
            }

            var storage = Select.instance.selectedBuilding as StorageBuilding;
            var types = new List<Mats.Type>();
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                // Route planning covers only materials that this storage accepts and whose
                // required tech is unlocked.
                if (storage.storage.enabled[i] && Tech.TechUnlocked(MatManager.instance.blueprints[i].dependsOnTech))
                {
                    types.Add((Mats.Type)i);
                }
            }

            RoutePlanner.instance.StartRoutePlanning(storage, types);
        }

        public void DeleteAllRoutes()
        {
            if (Select.instance.selectedBuilding == null)
            {
                return;
            }
            var storage = Select.instance.selectedBuilding as StorageBuilding;
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                // Routes are deleted only for material types that are enabled in this storage.
                if (storage.storage.enabled[i])
                {
                    storage.DeleteAllRoutesOf((Mats.Type)i);
                }
            }
        }

        public void Hire()
        {
            if (Select.instance.selectedBuilding == null)
            {
                return;
            }
            var storage = Select.instance.selectedBuilding as StorageBuilding;
            // Nothing is spent unless HireReady reports that this storage can hire.
            if (!UnitManager.instance.HireReady(storage))
            {
                return;
            }
            int cost = UnitManager.instance.HireCost();

            int counter = 0;
            int traded = 0;
            bool done;
            // Each pass takes one unit from every material type that has stock, in index order,
            // until traded reaches cost. For example, with cost 3 and only wood in stock, three
            // passes remove three wood. After cost × 10 passes the method stops without hiring.
            do
            {
                done = false;
                counter++;
                if (counter > cost * 10)
                {
                    return;
                }
                for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
                {
                    if (storage.storage.NumOfMats(i, MatContainer.MatAmountParam.stored) > 0)
                    {
                        storage.storage.RemoveMats((Mats.Type)i, 1);
                        traded++;
                        if (traded >= cost)
                        {
                            done = true;
                            break;
                        }
                    }
                }
            } while (!done && traded < cost);

            // The new housekeeper appears at the storage and steps out at once. The simulation
            // flag records that a hire has happened.
            UnitManager.instance.AddUnit(Unit.Type.housekeeper, storage.point).StepOut(true);
            SimManager.instance.sim.simData.workerHired = true;
        }

        public void EquipBackpacks()
        {
            if (Select.instance.selectedBuilding == null)
            {
                return;
            }
            // Looks for backpacks in buildings within 15 of the selected building. The first
            // storage found becomes the source every worker is sent to.
            if (SimManager.instance.sim.areas.LookForResourceInBuildings(
                Select.instance.selectedBuilding.point, 15, Mats.Type.backpack, out StorageBuilding building))
            {

                foreach (Unit worker in Select.instance.selectedBuilding.workers)
                {
                    // Only person-type workers without a backpack get new orders. Their current
                    // actions are cleared so equipping happens next.
                    if (worker.GetBlueprint().isPerson && !worker.HasEquipment(Mats.Type.backpack))
                    {
                        worker.ClearActions();
                        worker.actions.Add(new ActionEquip(worker, building));
                    }
                }
            }
        }

        /// <summary>
        /// Checks the same conditions as EquipBackpacks and adds that the building is a storage
        /// with at least one worker. This way the button appears only when pressing it would send
        /// someone.
        /// </summary>
        public bool ShowBackpackButton(Building building)
        {
            if (!(building is StorageBuilding))
            {
                return false;
            }
            if (building.workers.Count == 0)
            {
                return false;
            }
            bool workersWithoutBackpacks = false;
            foreach (Unit worker in building.workers)
            {
                if (worker.GetBlueprint().isPerson && !worker.HasEquipment(Mats.Type.backpack))
                {
                    workersWithoutBackpacks = true;
                }
            }
            if (!workersWithoutBackpacks)
            {
                return false;
            }
            return SimManager.instance.sim.areas.LookForResourceInBuildings(building.point, 15,
                Mats.Type.backpack, out _);
        }

        public void LaunchRocket()
        {
            if (Select.instance.selectedBuilding == null)
            {
                return;
            }
            if (Select.instance.selectedBuilding.type != Building.Type.launchPad)
            {
                return;
            }
            var launch = Select.instance.selectedBuilding as LaunchPadBuilding;
            if (launch.NukeStatus() != LaunchPadBuilding.NukeInstalation.targetLocked)
            {
                return;
            }
            // The rocket starts at the pad with a work action on the pad, followed by a
            // low-priority move to the rally point, which serves as the target.
            Unit rocket = UnitManager.instance.AddUnit(Unit.Type.rocket, launch.point);
            rocket.actions.Add(new ActionWork(rocket, launch));
            rocket.actions.Add(new ActionMoveTo(rocket, launch.rallyPoint, ActionMoveTo.MovePriority.low, null));
            Sound.instance.PlaySoundEffect(Sound.SoundType.rocketLaunch);
            // Destroying the pad and clearing the selection lets the next refresh hide the menu.
            launch.Destroy();
            Select.instance.selectedBuilding = null;
        }

        public void LaunchShuttle()
        {
            if (Select.instance.selectedBuilding == null)
            {
                return;
            }
            if (Select.instance.selectedBuilding.type != Building.Type.spaceShuttleRamp)
            {
                return;
            }
            var launch = Select.instance.selectedBuilding as LaunchPadBuilding;
            if (launch.rallyPoint == launch.point)
            {
                return;
            }
            if (launch.passengers.Count == 0)
            {
                return;
            }
            Unit shuttle = UnitManager.instance.AddUnit(Unit.Type.spaceShuttle, launch.point);
            // ClearActions runs before ActionDrive is added, so actions[0] is that drive action
            // and can be marked seated. Each passenger is moved to the shuttle's point before
            // boarding.
            foreach (Unit unit in launch.passengers)
            {
                unit.ClearActions();
                unit.point = shuttle.point;
                unit.BoardVehicle(shuttle);
                unit.actions.Add(new ActionDrive(unit, shuttle));
                ((unit.actions[0]) as ActionDrive).isSeated = true;
            }
            // The shuttle follows the same action sequence as the rocket, flying to the ramp's
            // rally point as its destination, and the ramp is then destroyed.
            shuttle.actions.Add(new ActionWork(shuttle, launch));
            shuttle.actions.Add(new ActionMoveTo(shuttle, launch.rallyPoint, ActionMoveTo.MovePriority.low, null));
            print(shuttle.crew.Count);
            print(shuttle.actions.Count);
            Sound.instance.PlaySoundEffect(Sound.SoundType.spaceShuttleLaunch);
            launch.Destroy();
            Select.instance.selectedBuilding = null;
        }
    }
}
