using System;
using System.Linq;
using Brinetor;
using Example;
using UnityEngine;
using Xunit;

namespace Brinetor.Tests
{
    public class EconomyJobsTests : JobTests
    {
        /// <summary>
        /// Eight tiles east of the city point, so the camps placed here sit next to the city
        /// without overlapping MapMaker.City itself.
        /// </summary>
        static readonly Point Camp = MapMaker.City + new Point(8, 0);
        /// <summary>
        /// A fixed map tile with wood near it: the lumber camp goes here, and the gathering test
        /// looks for its nearest tree from here.
        /// </summary>
        static readonly Point Woods = new Point(122, 52);

        /// <summary>Points the mouse at the tile, through the ground camera (which may still be moving).</summary>
        static void Aim(Point point)
        {
            // Both the camera and the tile can move between frames, so callers aim again before
            // every frame rather than once per click.
            Input.mousePosition = Ground.instance.groundCam.cam.WorldToScreenPoint(Grid.PointToVec3(point) + Utils.halfVec);
        }

        /// <summary>Presses and releases the mouse button on the tile, a frame each.</summary>
        static void Click(Point point, int button = 0)
        {
            // A first frame with the mouse over the tile and no button held, so hover logic such
            // as placement previews runs before the press.
            Aim(point);
            Scene.Frame();
            Aim(point);
            Input.mouseButtonsDown.Add(button);
            Input.heldMouseButtons.Add(button);
            Scene.Frame();
            // Cleared right after the frame so the press counts in one frame only; without this a
            // later frame would see a second press.
            Input.mouseButtonsDown.Clear();
            Input.heldMouseButtons.Clear();
            Aim(point);
            // The release comes a frame after the press, in its own frame, and is cleared after it
            // in the same way.
            Input.mouseButtonsUp.Add(button);
            Scene.Frame();
            Input.mouseButtonsUp.Clear();
        }

        /// <summary>Presses the mouse on one tile, drags it to another and lets go there.</summary>
        static void Drag(Point from, Point to)
        {
            // Same start as Click: a hover frame over the first tile, then a one-frame press
            // there.
            Aim(from);
            Scene.Frame();
            Aim(from);
            Input.mouseButtonsDown.Add(0);
            Input.heldMouseButtons.Add(0);
            Scene.Frame();
            // Only the down set is cleared here; the held set stays, so the next frame sees the
            // button still held while the mouse is over the target tile.
            Input.mouseButtonsDown.Clear();
            Aim(to);
            Scene.Frame();
            Aim(to);
            // The held set is cleared in the same step that adds the release, so the last frame
            // reads GetMouseButton false and GetMouseButtonUp true with the mouse still over the
            // target tile.
            Input.heldMouseButtons.Clear();
            Input.mouseButtonsUp.Add(0);
            Scene.Frame();
            Input.mouseButtonsUp.Clear();
        }

        static ConstructItem MenuItem(Construction.ConstructionCategory category, Building.Type type)
        {
            // The subcategory is picked by the category's enum value as index; passing true
            // includes inactive items, so this works before the category is opened, and Single
            // throws unless exactly one item builds the type.
            return Scene.construction.subCategories[(int)category].GetComponentsInChildren<ConstructItem>(true).Single(i => i.buildingType == type);
        }

        [Fact]
        public void TheMenuPlacesATentAndAConcreteWallDrawnAcrossAPalisadeTakesItOver()
        {
            Sim sim = Game.Landed();
            Point wall = Camp + new Point(0, 6);
            // Three palisade tiles at x 0, 1 and 2 of the wall row; the drag below runs from x -1
            // to x 3, so it covers all three and one free tile at each end.
            for (int x = 0; x < 3; x++) Game.Instant(Building.Type.palisade, wall + new Point(x, 0));
            Game.ToGround(wall);
            // A tent from the civic menu, a click on the ground.
            MenuItem(Construction.ConstructionCategory.civic, Building.Type.refugeeTent).Click();
            Click(Camp + new Point(0, -4));
            // A concrete wall drawn from beside the palisade to past its end.
            MenuItem(Construction.ConstructionCategory.wall, Building.Type.concreteWall).Click();
            Drag(wall + new Point(-1, 0), wall + new Point(3, 0));
            // Leaves placement mode before stepping, so the later frames and steps place nothing
            // more.
            Scene.construction.CancelConstruction();
            // The placements are read only after two sim steps.
            Game.Step();
            Game.Step();
            Assert.Equal(Building.Type.refugeeTent, sim.simData.buildings[Camp + new Point(0, -4)].type);
            // All five tiles from -1 to 3 must be concrete wall: the two free ends as well as the
            // three tiles that held palisade.
            for (int x = -1; x <= 3; x++) Assert.Equal(Building.Type.concreteWall, sim.simData.buildings[wall + new Point(x, 0)].type);
        }

        [Fact]
        public void AGravelRoadDrawnAcrossAPalisadeLeavesAGateAtTheCrossing()
        {
            Sim sim = Game.Landed();
            Point wall = Camp + new Point(0, 6);
            // A vertical palisade of three tiles, y -1 to 1, which the horizontal road from x -3
            // to x 3 crosses at its middle tile.
            for (int y = -1; y <= 1; y++) Game.Instant(Building.Type.palisade, wall + new Point(0, y));
            Game.ToGround(wall);
            MenuItem(Construction.ConstructionCategory.road, Building.Type.gravelRoad).Click();
            Drag(wall + new Point(-3, 0), wall + new Point(3, 0));
            Scene.construction.CancelConstruction();
            Game.Step();
            Game.Step();
            // The crossed middle tile becomes a gate, while the next tile east of it is plain
            // road.
            Assert.Equal(Building.Type.palisadeGate, sim.simData.buildings[wall].type);
            Assert.Equal(Building.Type.gravelRoad, sim.simData.buildings[wall + new Point(1, 0)].type);
        }

        [Fact]
        public void ConstructionPlacesBuildsAndDemolishes()
        {
            Sim sim = Game.Landed();
            Building camp = Scene.Build(Building.Type.smallCamp, Camp);
            Game.Step();
            // The same instance is stored in the building table, not a copy.
            Assert.Same(camp, sim.simData.buildings[Camp]);
            // A tile that holds a building takes no other.
            Assert.Null(Scene.buildingManager.AddBuilding(Camp, Building.Type.well));

            // The player opens the production category, reads the shop's popup, then picks the
            // lumber camp and places it by mouse: the trees in its reach are marked on the way.
            Game.ToGround(Woods);
            // Opening a category shows only its own subcategory panel; production is the fourth,
            // index 3, as the next assert checks.
            Scene.construction.categories.GetComponent<ConstructionCategories>().Click((int)Construction.ConstructionCategory.production);
            Assert.Equal(new[] { false, false, false, true, false }, Scene.construction.subCategories.Select(c => c.activeSelf));
            ConstructItem[] items = Scene.construction.subCategories[3].GetComponentsInChildren<ConstructItem>();
            items.Single(i => i.buildingType == Building.Type.carpentersShop).ShowPopup();
            BuildingInfoPanel popup = ConstructionMenu.instance.infoPanel;
            Assert.True(popup.gameObject.activeSelf);
            // Only active material rows are read, so the popup must list exactly one construction
            // material, with amount 5.
            Assert.Equal(new[] { "5" }, popup.constrMatMaster.GetComponentsInChildren<MatItemMenu>(false).Select(m => m.amountText.text));
            items.Single(i => i.buildingType == Building.Type.lumberCamp).Click();
            Aim(Woods);
            Scene.Frame();
            // One frame with the mouse over the woods is enough for the placement preview to draw
            // ground marks.
            Assert.True(GroundMarks.instance.markMaster.childCount > 0);
            Click(Woods);
            Game.Step();
            Assert.Equal(Building.Type.lumberCamp, sim.simData.buildings[Woods].type);
            // Ends lumber-camp placement so the shop below is built through Scene.Build alone.
            Scene.construction.CancelConstruction();

            Building shop = Scene.Build(Building.Type.carpentersShop, Camp + new Point(0, 3));
            Assert.Equal(Building.Status.construction, shop.status);
            ConstructionSite site = shop.constructionSite;

            // Constructors bring the five wood that the shop needs, then build it.
            Assert.True(Game.RunUntil(() => shop.status == Building.Status.open, 2));
            // The delivered array is indexed by the material's enum value; 5 matches the shop's
            // wood need.
            Assert.Equal(5, site.delivered[(int)Mats.Type.wood]);
            // A finished building starts at the full hitpoints of its blueprint.
            Assert.Equal(shop.GetBlueprint().hitpoints, shop.Health());
            // Demolish from the building's panel.
            Select.instance.selectedBuilding = shop;
            // A frame lets the panel take up the new selection before Demolish is called on it.
            Scene.Frame();
            Scene.buildingMenu.Demolish();
            // Demolishing also clears the selection, which is checked before the step that removes
            // the building.
            Assert.Null(Select.instance.selectedBuilding);
            Game.Step();
            Assert.False(sim.simData.buildings.ContainsKey(shop.point));

            // Instant build.
            GameManager.instance.cheats.instaBuild.isOn = true;
            Building well = Scene.Build(Building.Type.well, Camp + new Point(0, -3));
            Game.Step();
            GameManager.instance.cheats.instaBuild.isOn = false;
            Assert.Equal(Building.Status.open, well.status);
        }

        [Fact]
        public void AGravelRoadGetsItsWoodAndThenItsStoneFromTheHills()
        {
            Game.Landed();
            Scene.Build(Building.Type.smallCamp, Camp);
            // A road is built in line; this one needs a wood and a stone, the stone from the hills
            // eight tiles east.
            Building road = Scene.Build(Building.Type.gravelRoad, new Point(139, 60));
            // The time limit covers both deliveries: the wood and then the stone fetched from the
            // hills.
            Assert.True(Game.RunUntil(() => road.status == Building.Status.open, 1));
        }

        [Fact]
        public void AUnitSentToGatherWoodChopsTheAmountItWasAskedFor()
        {
            Sim sim = Game.Landed();
            Scene.WaitForStep();
            Unit unit = sim.simData.units.Values.First(u => u.GetBlueprint().isPerson && u.GetWorkplace() == null);
            // The tree nearest Woods within the search distance the material manager uses.
            Point tree = sim.areas.FindNearestResource(Woods, Mats.Type.wood, MatManager.resourceSearchDistance);
            unit.ClearActions();
            unit.actions.Add(new ActionGatherResourceFree(unit, Mats.Type.wood, tree, 3));
            // Runs in quarter-second steps while the gather action is still queued, up to 20000
            // steps (5000 seconds of game time), so a unit that never finishes ends the loop
            // rather than the test.
            for (int i = 0; i < 20000 && unit.actions.OfType<ActionGatherResourceFree>().Any(); i++) Game.Seconds(0.25f);
            // The unit stops at the asked three, not at what a full carry would hold.
            Assert.Equal(3, unit.mats.NumOfMats(Mats.Type.wood));
        }

        [Fact]
        public void StaffingHiringAndRallyPoint()
        {
            Sim sim = Game.Landed();
            StorageBuilding camp = (StorageBuilding)Scene.Build(Building.Type.smallCamp, Camp);
            // Auto-hire staffs the camp up to its default.
            Assert.True(Game.RunUntil(() => camp.workers.Count == 2, 0.5));

            Select.instance.selectedBuilding = camp;
            // Five clicks more than a default of two would exceed any small capacity; the desired
            // count is capped at the blueprint's capacity, and the following wait for four workers
            // expects that capacity to be four.
            for (int i = 0; i < 5; i++) Scene.buildingMenu.MoreWorkers();
            Assert.Equal(camp.GetBlueprint().workerCapacity, camp.desiredWorkers);
            Assert.True(Game.RunUntil(() => camp.workers.Count == 4, 0.5));
            // A full camp takes no one more.
            Scene.WaitForStep();
            Unit outsider = sim.simData.units.Values.First(u => u.GetBlueprint().isPerson && u.GetWorkplace() == null);
            // The camp is full, so the assignment is refused and the unit keeps no workplace.
            outsider.SetWorkplace(camp);
            Assert.Equal(4, camp.workers.Count);
            Assert.Null(outsider.GetWorkplace());
            Scene.buildingMenu.LessWorkers();
            Assert.True(Game.RunUntil(() => camp.workers.Count == 3, 0.2));
            // Five clicks from three stop at zero desired workers, not below.
            for (int i = 0; i < 5; i++) Scene.buildingMenu.LessWorkers();
            Assert.Equal(0, camp.desiredWorkers);
            Assert.True(Game.RunUntil(() => camp.workers.Count == 0, 0.2));
            Scene.buildingMenu.MoreWorkers();
            Assert.True(Game.RunUntil(() => camp.workers.Count == 1, 0.2));
            Scene.buildingMenu.EmptyBuilding();
            Assert.Empty(camp.workers);

            // Hiring takes the hire cost from the store; short of it nothing is hired.
            int cost = UnitManager.instance.HireCost();
            Scene.WaitForStep();
            camp.storage.AddMats(Mats.Type.wood, cost - 1);
            // Counted in the queue the sim takes new units from: a house may add one of its own.
            int queued = sim.unitsToAdd.Count;
            Scene.buildingMenu.Hire();
            Assert.Equal(queued, sim.unitsToAdd.Count);
            camp.storage.AddMats(Mats.Type.wood, 1);
            Scene.buildingMenu.Hire();
            // Only the entries past the earlier count are this hire's, which keeps a house's own
            // addition from being taken for it.
            Unit hired = sim.unitsToAdd.Skip(queued).Single();
            Game.Step();
            // The hired unit joins the sim at the next step, as a housekeeper.
            Assert.Equal(Unit.Type.housekeeper, sim.simData.units[hired.ID].type);
            Assert.Equal(0, camp.storage.NumOfMats(Mats.Type.wood));
            Assert.True(sim.simData.workerHired);

            // Backpacks from the store for the workers.
            Scene.buildingMenu.MoreWorkers();
            Assert.True(Game.RunUntil(() => camp.workers.Count == 1, 0.2));
            Scene.WaitForStep();
            // One backpack for the one worker, so the worker is equipped if the order reaches
            // them.
            camp.storage.AddMats(Mats.Type.backpack, 1);
            Scene.buildingMenu.EquipBackpacks();
            Unit worker = camp.workers[0];
            Assert.True(Game.RunUntil(() => worker.HasEquipment(Mats.Type.backpack), 0.5));

            // Rally point: the button, then a click on the ground.
            Game.ToGround(Camp);
            Select.instance.selectedBuilding = camp;
            Scene.buildingMenu.RallyPoint();
            Point rally = Camp + new Point(3, 3);
            Click(rally);
            Assert.Equal(rally, camp.rallyPoint);
            // Once the ground click sets the rally point, the panel's rally button is no longer
            // enabled.
            Assert.False(Scene.buildingMenu.rallyPoint.enabled);
            // The camp's model shows a tent for each of its workers.
            BuildingObject model = Ground.instance.buildingSpawner.GetBuildingObject(camp);
            Assert.NotEmpty(camp.workers);
            // Counts tent positions holding exactly one child, one per worker.
            Assert.Equal(camp.workers.Count, model.tentPositions.Count(t => t.childCount == 1));
        }

        /// <summary>Selects the building and lets its panel show it (FixedUpdate).</summary>
        static void SelectBuilding(Building building)
        {
            Select.instance.selectedBuilding = building;
            Scene.Frame(0.1f);
            Scene.Frame(0.1f);
        }

        static int Row(Mats.Type type)
        {
            // IndexOf gives -1 for a material not in matOrder, and indexing a row list with that
            // throws.
            return Array.IndexOf(MatManager.instance.matOrder, type);
        }

        [Fact]
        public void TheGroundViewStaysOnThePointItZoomedOnto()
        {
            Game.Landed();
            Game.ToGround(Woods);
            // Sixty frames give the camera time to finish moving before its centre is read.
            for (int i = 0; i < 60; i++) Scene.Frame();
            Point centre = Ground.instance.groundCam.ScreenCenter();
            // Within three tiles of the woods; the message shows the centre actually reached.
            Assert.True(Point.Distance(centre, Woods) < 3, centre + " is the centre");
        }

        [Fact]
        public void AnOpenDepotInViewShowsItsInfoBox()
        {
            Game.Landed();
            Building depot = Game.Instant(Building.Type.depot, Woods);
            Game.ToGround(Woods);
            // The flag is raised before the single frame after which the box's showing state is
            // checked.
            RectTransformRearranger.redraw = true;
            Scene.Frame();
            Assert.True(Ground.instance.buildingSpawner.GetBuildingObject(depot).infoBox.showing);
        }

        [Fact]
        public void ABuildingIsPlacedWithAClickOnAShownInfoBox()
        {
            Sim sim = Game.Landed();
            Point tent = Camp + new Point(1, -3);
            Building camp = Game.Instant(Building.Type.smallCamp, Camp + new Point(0, -4));
            Game.ToGround(camp.point);
            RectTransformRearranger.redraw = true;
            Scene.Frame();
            InfoBox box = Ground.instance.buildingSpawner.GetBuildingObject(camp).infoBox;
            Aim(tent);
            // The tent tile lies under the camp's shown info box icon, so the click below lands on
            // the box; the test then expects the tent to be placed anyway.
            Assert.True(box.showing && RectTransformUtility.RectangleContainsScreenPoint(box.icon.rectTransform, Input.mousePosition));
            MenuItem(Construction.ConstructionCategory.civic, Building.Type.refugeeTent).Click();
            Click(tent);
            Game.Step();
            Assert.Equal(Building.Type.refugeeTent, sim.simData.buildings[tent].type);
        }

        [Fact]
        public void AWallsPanelLeavesTheGameUIShown()
        {
            Game.Landed();
            Building wall = Game.Instant(Building.Type.palisade, Camp + new Point(0, 6));
            Building lumber = Game.Instant(Building.Type.lumberCamp, Woods);
            Game.ToGround(Camp);
            foreach (Building building in new[] { wall, lumber })
            {
                SelectBuilding(building);
                // The game UI and the building panel must both stay shown, for a wall and for a
                // lumber camp alike.
                Assert.True(UI.instance.gameUI.activeSelf);
                Assert.True(Scene.buildingMenu.gameObject.activeInHierarchy);
            }
        }

        [Fact]
        public void StorageLimitsAndEnabledMaterials()
        {
            Game.Landed();
            StorageBuilding camp = (StorageBuilding)Scene.Build(Building.Type.smallCamp, Camp);
            StorageBuilding lumber = (StorageBuilding)Scene.Build(Building.Type.lumberCamp, Woods);
            Game.Step();
            camp.storage.AddMats(Mats.Type.wood, 10);
            Game.ToGround(Camp);
            SelectBuilding(camp);
            // The camp's model shows a box of the wood it holds.
            BuildingObject model = Ground.instance.buildingSpawner.GetBuildingObject(camp);
            // Only active sprite renderers count, and one must show the wood icon from the
            // material blueprints.
            Assert.Contains(model.matContainerObject.GetComponentsInChildren<SpriteRenderer>(false), r => r.sprite == MatManager.instance.blueprints[(int)Mats.Type.wood].icon);
            LogisticItemMenu wood = Scene.buildingMenu.logistics.mats[Row(Mats.Type.wood)];

            // The slider is a share of the capacity.
            wood.limit.value = 25;
            wood.SetLimit();
            // The slider is a percentage: 25 gives a quarter of the capacity, for example 25 of
            // 100, with integer division for other capacities.
            Assert.Equal(camp.storage.capacity / 4, camp.storage.GetLimit(Mats.Type.wood));
            Assert.Contains("Click to disable", Scene.buildingMenu.logistics.mats[Row(Mats.Type.wood)].popup.moreLines);

            wood.ClickDisable();
            Assert.False(camp.storage.enabled[(int)Mats.Type.wood]);
            // A frame lets the panel swap the disabled material's row for its disabled row.
            Scene.Frame(0.1f);
            LogisticsMenuDisabled disabled = Scene.buildingMenu.logistics.disabledMats[Row(Mats.Type.wood)];
            Assert.True(disabled.gameObject.activeSelf);
            disabled.ClickEnable();
            Assert.True(camp.storage.enabled[(int)Mats.Type.wood]);

            // A resource collector's materials can't be disabled, and its rows don't offer it.
            SelectBuilding(lumber);
            wood = Scene.buildingMenu.logistics.mats[Row(Mats.Type.wood)];
            Assert.DoesNotContain("Click to disable", wood.popup.moreLines);
            // On a resource collector the click is ignored and wood stays enabled.
            wood.ClickDisable();
            Assert.True(lumber.storage.enabled[(int)Mats.Type.wood]);
        }

        [Fact]
        public void RoutesPlannedAndDeleted()
        {
            Sim sim = Game.Landed();
            StorageBuilding camp = (StorageBuilding)Scene.Build(Building.Type.smallCamp, Camp);
            Game.Step();
            // The player picks the depot in the construction menu and clicks the ground twice.
            Game.ToGround(Camp);
            ConstructItem item = Scene.construction.subCategories[0].GetComponentsInChildren<ConstructItem>(true).Single(i => i.buildingType == Building.Type.depot);
            item.Click();
            Click(Camp + new Point(0, 4));
            Click(Camp + new Point(10, 8));
            Scene.WaitForStep();
            // Both depots are read back from their tiles, so this also checks the two clicks
            // placed them.
            StorageBuilding from = (StorageBuilding)Scene.buildingManager.GetBuilding(Camp + new Point(0, 4));
            StorageBuilding to = (StorageBuilding)Scene.buildingManager.GetBuilding(Camp + new Point(10, 8));
            Assert.NotNull(from);
            Assert.NotNull(to);
            Scene.construction.CancelConstruction();
            // No route to itself, none twice, none back for the same material.
            from.AddConnection(from, Mats.Type.wood);
            Assert.Empty(from.connections);
            from.AddConnection(to, Mats.Type.wood);
            from.AddConnection(to, Mats.Type.wood);
            // The second identical call and the reverse route for the same material are both
            // ignored, leaving one outgoing entry on from and one incoming on to.
            to.AddConnection(from, Mats.Type.wood);
            Assert.Single(from.connections);
            Assert.Empty(to.connections);
            Assert.Single(to.inConnections);

            // The depot's route button for stone, then the other depot.
            SelectBuilding(from);
            Scene.buildingMenu.logistics.mats[Row(Mats.Type.stone)].SetRoute();
            Assert.True(RoutePlanner.instance.enabled);
            // Sets the planned route to run out of the selected depot to the one picked, which
            // adds a stone route beside the wood one.
            RoutePlanner.instance.routeOut = true;
            RoutePlanner.instance.PlotRoute(to);
            Assert.False(RoutePlanner.instance.enabled);
            Assert.Equal(2, from.connections.Count);
            // A delivery on its way from a depot with two routes in is counted once.
            Scene.WaitForStep();
            Unit hauler = from.workers.First();
            // A delivery of three wood queued on one of the source depot's workers.
            hauler.actions.Add(new ActionDeliverMats(hauler, to, ActionDeliverMats.DeliverDirection.toBuilding, Mats.Type.wood, 3));
            Assert.Equal(3, to.IncomingMats(Mats.Type.wood));

            // The route's arrow deletes its material; the panel deletes all routes of one.
            // (The arrows show in the orbital view; one from their pool, as LongArrows sets it.)
            LongArrow arrow = LongArrows.instance.pool.Request(LongArrows.instance.transform).GetComponent<LongArrow>();
            // The arrow carries both materials of the route, so deleting stone through it must
            // leave wood.
            arrow.SetLine(from.point, to.point, new System.Collections.Generic.List<Mats.Type> { Mats.Type.wood, Mats.Type.stone }, from, true);
            arrow.DeleteRoute((int)Mats.Type.stone);
            Assert.Equal(0, from.NumOfConnectionsOf(Mats.Type.stone));
            Assert.Equal(1, from.NumOfConnectionsOf(Mats.Type.wood));
            // Deleting from the destination side also removes the source's outgoing entry.
            to.DeleteAllRoutesOf(Mats.Type.wood);
            Assert.Empty(from.connections);
            Assert.Empty(to.inConnections);

            // A depot that is demolished leaves no route to it in its source's list.
            camp.AddConnection(to, Mats.Type.wood);
            Assert.Single(camp.connections);
            Game.Step();
            // The demolition is applied by the step after it, and the source's route list must be
            // empty then.
            Scene.buildingManager.Demolish(to.point);
            Game.Step();
            Assert.Empty(camp.connections);
        }

        [Fact]
        public void CleanupKeepsTheConstructorsAtWork()
        {
            Sim sim = Game.Landed();
            Scene.Build(Building.Type.smallCamp, Camp);
            // Wood only in the woods, and much of it: the constructors gather it, over many steps
            // and past a cleanup of the sites.
            int[] needs = Scene.buildingManager.blueprints[(int)Building.Type.carpentersShop].constructionMaterials;
            // The blueprint array is shared, so this raises the shop's wood cost for later builds
            // until it is set back to five below.
            needs[(int)Mats.Type.wood] = 100;
            Building shop = Scene.Build(Building.Type.carpentersShop, Camp + new Point(0, 3));
            int kept = 0, dropped = 0;
            // At most 150 steps, ending early once the shop opens.
            for (int i = 0; i < 150 && shop.status == Building.Status.construction; i++)
            {
                Game.Step();
                foreach (Unit unit in sim.simData.units.Values)
                {
                    // A unit counts when any of its actions constructs this shop; it must also be
                    // on the shop's constructor list, or it is counted as dropped.
                    if (unit.actions.Any(a => a is ActionConstruct c && c.buildingPoint == shop.point))
                    {
                        if (shop.constructors.Contains(unit)) kept++; else dropped++;
                    }
                }
            }
            // Set back before the asserts, so a failed assert does not leave the higher wood cost
            // in place.
            needs[(int)Mats.Type.wood] = 5;
            Assert.True(kept > 0);
            Assert.Equal(0, dropped);
        }
    }
}
