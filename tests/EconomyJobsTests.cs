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
    }
}
