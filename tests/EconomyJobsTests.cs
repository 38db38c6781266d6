using System;
using System.Linq;
using Brinetor;
using Example;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Brinetor.Tests
{
    public class EconomyJobsTests
    {
        readonly ITestOutputHelper output;
        public EconomyJobsTests(ITestOutputHelper output) { this.output = output; }

        static readonly Point Camp = MapMaker.City + new Point(8, 0);
        static readonly Point Woods = new Point(122, 52);

        /// <summary>Runs frames until the sim has made one more step, and waits for it.</summary>
        static void Step()
        {
            Scene.WaitForStep();
            int steps = SimManager.instance.sim.stepCount;
            for (int i = 0; i < 100 && SimManager.instance.sim.stepCount == steps; i++)
            {
                Scene.Frame(0.25f);
            }
            Scene.WaitForStep();
        }

        /// <summary>Zooms the globe in on the point until the ground view takes over.</summary>
        static void ToGround(Point point)
        {
            // A new game opens the tech panel; the player closes it first.
            Tech.instance.techPanel.SetActive(false);
            GameManager.instance.orbitalCamera.ZoomOnPoint(point);
            for (int i = 0; i < 600 && GameManager.instance.gameView != GameManager.GameView.ground; i++)
            {
                Scene.Frame();
            }
            Scene.Frame();
        }

        /// <summary>Points the mouse at the tile, through the ground camera (which may still be moving).</summary>
        static void Aim(Point point)
        {
            Input.mousePosition = Ground.instance.groundCam.cam.WorldToScreenPoint(Grid.PointToVec3(point) + Utils.halfVec);
        }

        /// <summary>Presses and releases the mouse button on the tile, a frame each.</summary>
        static void Click(Point point, int button = 0)
        {
            Aim(point);
            Scene.Frame();
            Aim(point);
            Input.mouseButtonsDown.Add(button);
            Input.heldMouseButtons.Add(button);
            Scene.Frame();
            Input.mouseButtonsDown.Clear();
            Input.heldMouseButtons.Clear();
            Aim(point);
            Input.mouseButtonsUp.Add(button);
            Scene.Frame();
            Input.mouseButtonsUp.Clear();
        }

        /// <summary>Runs the sim until the condition holds or the hours are up.</summary>
        static bool RunUntil(Func<bool> done, double hours)
        {
            for (int i = 0; i < hours * 10 && !done(); i++)
            {
                Scene.RunHours(0.1);
            }
            Scene.WaitForStep();
            return done();
        }

        [Fact]
        public void ConstructionPlacesBuildsAndDemolishes()
        {
            Sim sim = Game.Landed();
            Building camp = Scene.Build(Building.Type.smallCamp, Camp);
            Step();
            Assert.Same(camp, sim.simData.buildings[Camp]);
            // A tile that holds a building takes no other.
            Assert.Null(Scene.buildingManager.AddBuilding(Camp, Building.Type.well));
            Scene.Build(Building.Type.lumberCamp, Woods);
            Building shop = Scene.Build(Building.Type.carpentersShop, Camp + new Point(0, 3));
            Assert.Equal(Building.Status.construction, shop.status);
            ConstructionSite site = shop.constructionSite;

            // Constructors bring the five wood that the shop needs, then build it.
            Assert.True(RunUntil(() => shop.status == Building.Status.open, 2));
            Assert.Equal(5, site.delivered[(int)Mats.Type.wood]);
            Assert.Equal(shop.GetBlueprint().hitpoints, shop.Health());
            // Demolish from the building's panel.
            Select.instance.selectedBuilding = shop;
            Scene.Frame();
            Scene.buildingMenu.Demolish();
            Assert.Null(Select.instance.selectedBuilding);
            Step();
            Assert.False(sim.simData.buildings.ContainsKey(shop.point));

            // Instant build.
            GameManager.instance.cheats.instaBuild.isOn = true;
            Building well = Scene.Build(Building.Type.well, Camp + new Point(0, -3));
            Step();
            GameManager.instance.cheats.instaBuild.isOn = false;
            Assert.Equal(Building.Status.open, well.status);
            foreach (string e in Debug.errors.Take(20)) output.WriteLine("ERR " + e);
        }

        [Fact]
        public void StaffingHiringAndRallyPoint()
        {
            Sim sim = Game.Landed();
            StorageBuilding camp = (StorageBuilding)Scene.Build(Building.Type.smallCamp, Camp);
            // Auto-hire staffs the camp up to its default.
            Assert.True(RunUntil(() => camp.workers.Count == 2, 0.5));

            Select.instance.selectedBuilding = camp;
            for (int i = 0; i < 5; i++) Scene.buildingMenu.MoreWorkers();
            Assert.Equal(camp.GetBlueprint().workerCapacity, camp.desiredWorkers);
            Assert.True(RunUntil(() => camp.workers.Count == 4, 0.5));
            Scene.buildingMenu.LessWorkers();
            Assert.True(RunUntil(() => camp.workers.Count == 3, 0.2));
            for (int i = 0; i < 5; i++) Scene.buildingMenu.LessWorkers();
            Assert.Equal(0, camp.desiredWorkers);
            Assert.True(RunUntil(() => camp.workers.Count == 0, 0.2));
            Scene.buildingMenu.MoreWorkers();
            Assert.True(RunUntil(() => camp.workers.Count == 1, 0.2));
            Scene.buildingMenu.EmptyBuilding();
            Assert.Empty(camp.workers);

            // Hiring takes the hire cost from the store; short of it nothing is hired.
            int cost = UnitManager.instance.HireCost();
            Scene.WaitForStep();
            camp.storage.AddMats(Mats.Type.wood, cost - 1);
            int units = sim.simData.units.Count;
            Scene.buildingMenu.Hire();
            Step();
            Assert.Equal(units, sim.simData.units.Count);
            camp.storage.AddMats(Mats.Type.wood, 1);
            Scene.buildingMenu.Hire();
            Step();
            Assert.Equal(units + 1, sim.simData.units.Count);
            Assert.Equal(0, camp.storage.NumOfMats(Mats.Type.wood));
            Assert.True(sim.simData.workerHired);

            // Backpacks from the store for the workers.
            Scene.buildingMenu.MoreWorkers();
            Assert.True(RunUntil(() => camp.workers.Count == 1, 0.2));
            Scene.WaitForStep();
            camp.storage.AddMats(Mats.Type.backpack, 1);
            Scene.buildingMenu.EquipBackpacks();
            Unit worker = camp.workers[0];
            Assert.True(RunUntil(() => worker.HasEquipment(Mats.Type.backpack), 0.5));

            // Rally point: the button, then a click on the ground.
            ToGround(Camp);
            Select.instance.selectedBuilding = camp;
            Scene.buildingMenu.RallyPoint();
            Point rally = Camp + new Point(3, 3);
            Click(rally);
            Assert.Equal(rally, camp.rallyPoint);
            Assert.False(Scene.buildingMenu.rallyPoint.enabled);
            foreach (string e in Debug.errors.Take(20)) output.WriteLine("ERR " + e);
        }
    }
}
