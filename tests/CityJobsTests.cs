using System;
using System.Linq;
using Brinetor;
using Example;
using UnityEngine;
using Xunit;

namespace Brinetor.Tests
{
    public class CityJobsTests : JobTests
    {
        static readonly Point Hall = MapMaker.City + new Point(8, 0);

        [Fact]
        public void CityHallGrowsTheCityFromItsPlan()
        {
            Sim sim = Game.Landed();
            CityHallBuilding hall = (CityHallBuilding)Game.Instant(Building.Type.cityHall, Hall);
            Assert.Equal(Building.Status.open, hall.status);
            // The player picks the second plan on the hall's panel.
            Select.instance.selectedBuilding = hall;
            CityPlans.instance.plans[1].planLine.Click();
            Assert.Equal(1, hall.planIndex);
            Assert.True(CityPlans.instance.plans[1].planLine.selectedImg.activeSelf);
            Assert.False(CityPlans.instance.plans[0].planLine.selectedImg.activeSelf);
            // The player gives it a mayor; he founds the plan's buildings, in order.
            Scene.buildingMenu.MoreWorkers();
            Assert.True(Game.RunUntil(() => hall.workers.Count > 0, 0.5));
            Assert.True(Game.RunUntil(() => sim.simData.buildings.Values.Any(b => b.type == Building.Type.smallCamp), 3));
            Assert.True(Game.RunUntil(() => sim.simData.buildings.Values.Any(b => b.type == Building.Type.palisadeTower), 6));
        }

        [Fact]
        public void TheBasicPlansMayorFoundsTheMarketplaceAfterTheLumberCamp()
        {
            Sim sim = Game.Landed();
            CityHallBuilding hall = (CityHallBuilding)Game.Instant(Building.Type.cityHall, Hall);
            Select.instance.selectedBuilding = hall;
            CityPlans.instance.plans[0].planLine.Click();
            Scene.buildingMenu.MoreWorkers();
            Assert.True(Game.RunUntil(() => sim.simData.buildings.Values.Any(b => b.type == Building.Type.marketplace), 3));
            Assert.Contains(sim.simData.buildings.Values, b => b.type == Building.Type.lumberCamp);
        }

        [Fact]
        public void UnitsLiberateHousesOfTheCity()
        {
            Sim sim = Game.Landed();
            // The nearest city tile that still needs repair, as a liberator looks for the next.
            Point target = Scene.buildingManager.FindHouseToLiberate(MapMaker.City, 5);
            Assert.NotNull(target);
            Assert.True(Scene.buildingManager.Liberation(target) < 100);
            Assert.Null(Scene.buildingManager.FindHouseToLiberate(MapMaker.City + new Point(40, 40), 5));
            // The player sends a free unit to repair it (UnitManager.GroundInteract on a click).
            Scene.WaitForStep();
            Unit unit = sim.simData.units.Values.First(u => u.GetBlueprint().isPerson && u.GetWorkplace() == null);
            unit.ClearActions();
            unit.actions.Add(new ActionLiberate(unit, target));
            Assert.True(Game.RunUntil(() => Scene.buildingManager.Liberation(target) >= 100, 3));
            House house = sim.simData.houses[target];
            // A repaired house gets its housekeeper, and the unit goes on to the next house.
            Assert.NotEqual(-1, house.inhabitants[0]);
            Scene.RunHours(0.01);
            Assert.Equal(Unit.Type.housekeeper, sim.simData.units[house.inhabitants[0]].type);
            Assert.True(Game.RunUntil(() => unit.actions.OfType<ActionLiberate>().Any(a => a.destination != target), 0.2));
        }

        [Fact]
        public void NoWorkerIsSentToRepairAHouseWithBugsNearIt()
        {
            Sim sim = Game.Landed();
            Scene.WaitForStep();
            // The search a liberator's workplace makes for the next ruined house.
            House nearest = sim.areas.FindRuinedHouse(Hall, 10, null);
            Assert.NotNull(nearest);
            sim.horde.AddEnemy(nearest.point, Horde.EnemyType.crawler, 5);
            Assert.NotEqual(nearest.point, sim.areas.FindRuinedHouse(Hall, 10, null)?.point);
        }

        [Fact]
        public void RefugeeTentsHouseRefugeesNearTheirCamp()
        {
            Sim sim = Game.Landed();
            Building camp = Game.Instant(Building.Type.refugeeCamp, Hall);
            Building tent = Game.Instant(Building.Type.refugeeTent, Hall + new Point(3, 3));
            Assert.Equal(Building.Status.open, tent.status);
            // A finished tent brings its refugee, who lives in it.
            Unit refugee = sim.simData.units.Values.Single(u => u.isRefugee);
            Assert.Equal(tent.point, refugee.house);
            // A tent outside every camp's reach is cleared away.
            Building far = Game.Instant(Building.Type.refugeeTent, Hall + new Point(0, 25));
            Assert.True(Game.RunUntil(() => !sim.simData.buildings.ContainsKey(far.point), 2));
            Assert.True(sim.simData.buildings.ContainsKey(tent.point));
            // Without the camp its tents go, and their refugees with them.
            Scene.buildingManager.Demolish(camp.point);
            Assert.True(Game.RunUntil(() => !sim.simData.buildings.ContainsKey(tent.point), 2));
            Assert.True(Game.RunUntil(() => !sim.simData.units.Values.Any(u => u.isRefugee && u.Health() > 0), 2));
        }

        [Fact]
        public void FactoryTurnsItsRecipeInputsIntoOutput()
        {
            Sim sim = Game.Landed();
            FactoryBuilding shop = (FactoryBuilding)Game.Instant(Building.Type.carpentersShop, Hall);
            Assert.True(Game.RunUntil(() => shop.NumOfPresentWorkers() > 0, 1));
            Scene.WaitForStep();
            shop.storage.AddMats(Mats.Type.wood, 2);
            // The first recipe: two wood make a wooden bat, in ten seconds of work.
            Assert.True(Game.RunUntil(() => shop.storage.NumOfMats(Mats.Type.woodenBat) > 0, 1));
            // The recipes take turns: a backpack next, from wood its workers bring in.
            Assert.True(Game.RunUntil(() => shop.storage.NumOfMats(Mats.Type.backpack) > 0, 1));
            // A batch that has taken its wood waits while its output's store is full, and ends once
            // there is room.
            for (int i = 0; i < 400 && shop.production <= 0f; i++) Game.Seconds(0.25f);
            int recipe = shop.lastProductionIndex;
            Mats.Type made = shop.GetBlueprint().production[recipe].output[0].matType;
            int full = shop.storage.GetLimit(made);
            shop.storage.AddMats(made, full - shop.storage.NumOfMats(made));
            Game.Seconds(5);
            Assert.True(shop.production > 0f);
            Assert.Equal(recipe, shop.lastProductionIndex);
            shop.storage.RemoveMats(made, full);
            Assert.True(Game.RunUntil(() => shop.storage.NumOfMats(made) > 0, 1));
            // An advanced armory with a worker makes its armour, rifle and baton in turn, then a
            // grenade launcher of metal scrap.
            FactoryBuilding armory = (FactoryBuilding)Game.Instant(Building.Type.advancedArmory, Hall + new Point(0, 4));
            Select.instance.selectedBuilding = armory;
            Scene.buildingMenu.MoreWorkers();
            Scene.WaitForStep();
            armory.storage.AddMats(Mats.Type.plasticScrap, 3);
            armory.storage.AddMats(Mats.Type.metalScrap, 10);
            armory.storage.AddMats(Mats.Type.electronicScrap, 2);
            Assert.True(Game.RunUntil(() => armory.storage.NumOfMats(Mats.Type.granadeLauncher) > 0, 1));
        }

        [Fact]
        public void DepotCartCarriesItsRoutesMaterial()
        {
            Game.Landed();
            StorageBuilding from = (StorageBuilding)Game.Instant(Building.Type.depot, Hall);
            StorageBuilding to = (StorageBuilding)Game.Instant(Building.Type.depot, Hall + new Point(10, 8));
            from.AddConnection(to, Mats.Type.wood);
            // A cart driven by a housekeeper waits by the depot; the player asks for a worker.
            Scene.WaitForStep();
            Unit cart = UnitManager.instance.AddUnit(Unit.Type.cart, Hall + new Point(0, 2));
            Unit driver = UnitManager.instance.AddUnit(Unit.Type.housekeeper, Hall + new Point(0, 2));
            Scene.RunHours(0.01);
            driver.BoardVehicle(cart);
            driver.ClearActions();
            driver.actions.Add(new ActionDrive(driver, cart));
            (driver.CurrentAction() as ActionDrive).isSeated = true;
            from.storage.AddMats(Mats.Type.wood, 60);
            Select.instance.selectedBuilding = from;
            Scene.buildingMenu.MoreWorkers();
            Assert.True(Game.RunUntil(() => from.workers.Any(u => u.type == Unit.Type.cart), 1));
            // The cart takes a full load of wood along the route; the twenty left make no full
            // load and stay.
            Assert.True(Game.RunUntil(() => to.storage.NumOfMats(Mats.Type.wood) == 40, 2));
            Scene.RunHours(0.5);
            Assert.Equal(20, from.storage.NumOfMats(Mats.Type.wood));
            Assert.Equal(40, to.storage.NumOfMats(Mats.Type.wood));
        }
    }
}
