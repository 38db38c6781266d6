using System.Collections.Generic;
using System.Linq;
using Brinetor;
using Example;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Brinetor.Tests
{
    /// <summary>
    /// Units, vehicles, the unit panel, bugs, hives, giants, fighting and nukes, from a landed free
    /// game, through the calls the game's clicks and sim make.
    /// </summary>
    public class UnitJobsTests : JobTests
    {
        readonly ITestOutputHelper output;
        public UnitJobsTests(ITestOutputHelper output) { this.output = output; }

        static List<Unit> Free(Sim sim, Unit.Type type, int count)
        {
            return sim.simData.units.Values.Where(u => u.type == type && u.inVehicle == null && u.Health() > 0).Take(count).ToList();
        }

        /// <summary>The player selects these units, as a click or a drag box does.</summary>
        static void SelectUnits(params Unit[] units)
        {
            Select.instance.ClearUnitSelection();
            foreach (Unit u in units) Select.instance.AddUnitToSelection(u);
        }

        /// <summary>Frames enough for the sat view's coroutine to go over the map again.</summary>
        static void SatViewPasses()
        {
            for (int i = 0; i < 30; i++)
            {
                Scene.Frame();
                Scene.WaitForStep();
            }
        }

        static Unit Spawn(Unit.Type type, Point point)
        {
            Scene.WaitForStep();
            Unit unit = UnitManager.instance.AddUnit(type, point);
            Scene.Frame();
            Scene.WaitForStep();
            return unit;
        }

        [Fact]
        public void SendUnitsWalksToTheGoalNearAndFarAndGivesUpAnUnreachableOne()
        {
            Sim sim = Game.Landed();
            List<Unit> recruits = Free(sim, Unit.Type.recruit, 12);
            Scene.WaitForStep();

            // Near: the short pathfinder.
            Point near = MapMaker.City + new Point(6, 3);
            UnitManager.instance.SendUnits(near, new List<Unit> { recruits[0] });
            Assert.Equal(Action.Type.moveTo, recruits[0].CurrentActionType());
            // Far (beyond the long path threshold), a group of twelve that shares one long path.
            Point far = new Point(80, 64);
            UnitManager.instance.SendUnits(far, recruits.Skip(1).ToList());
            Scene.RunHours(1);
            output.WriteLine(string.Join(" ", recruits.Select(u => u.point)));
            Assert.Equal(near, recruits[0].point);
            Assert.All(recruits.Skip(1), u => Assert.True(Point.Distance(u.point, far) <= 2, u.point + " is far from " + far));
            Assert.All(recruits, u => Assert.NotEqual(Action.Type.moveTo, u.CurrentActionType()));

            // The middle of the lake: no path for a walker; the order ends and the unit stays.
            Point lake = new Point(104, 78);
            Scene.WaitForStep();
            Point before = recruits[0].point;
            UnitManager.instance.SendUnits(lake, new List<Unit> { recruits[0] });
            Scene.RunHours(0.2);
            output.WriteLine("lake: " + recruits[0].point + " " + recruits[0].CurrentActionType());
            Assert.NotEqual(Action.Type.moveTo, recruits[0].CurrentActionType());
            Assert.NotEqual(Biome.BiomeType.water, Grid.instance.GetBiome(recruits[0].point).type);
        }

        [Fact]
        public void PeopleBoardAVehicleUpToItsSeatsRideWithItAndDisembarkOntoTheGround()
        {
            Sim sim = Game.Landed();
            Point site = MapMaker.City + new Point(9, 2);
            Unit balloon = Spawn(Unit.Type.baloon, site);
            List<Unit> crew = Free(sim, Unit.Type.recruit, 5);
            Scene.WaitForStep();
            // The board order of GroundInteract: walk to the vehicle, the first aboard drives.
            foreach (Unit u in crew.Take(4))
            {
                u.MoveTo(balloon.point, ActionMoveTo.MovePriority.high, null, true);
                u.BoardVehicle(balloon);
            }
            // Four seats: the fifth is refused.
            Assert.False(crew[4].CanBoardVehicle(balloon));
            crew[4].BoardVehicle(balloon);
            Assert.Null(crew[4].inVehicle);
            Scene.RunHours(0.1);
            Assert.True(balloon.HasDriver());
            Assert.Equal(4, balloon.NumOfSeatedCrew());

            // It flies over the lake with everyone aboard.
            Point lake = new Point(104, 78);
            Scene.WaitForStep();
            SelectUnits(balloon);
            UnitManager.instance.SendUnits(lake, Select.instance.selectedUnits);
            Scene.RunHours(0.3);
            Assert.Equal(lake, balloon.point);
            Assert.All(crew.Take(4), u => Assert.Equal(lake, u.point));

            // Over water nobody can step out.
            SelectUnits(balloon);
            Assert.False(GameManager.instance.selectedUnitMenu.buttonDisembark.activeSelf);
            // On land the passengers, all three, step out onto the tiles around; the driver stays.
            Point land = site + new Point(0, 4);
            UnitManager.instance.SendUnits(land, Select.instance.selectedUnits);
            Scene.RunHours(0.3);
            Assert.Equal(land, balloon.point);
            SelectUnits(balloon);
            Assert.True(GameManager.instance.selectedUnitMenu.buttonDisembark.activeSelf);
            GameManager.instance.selectedUnitMenu.Disembark();
            Scene.RunHours(0.05);
            output.WriteLine(string.Join(" | ", crew.Take(4).Select(u => u.point + " " + (u.inVehicle != null) + " " + u.CurrentActionType())));
            Assert.True(crew[0].IsSeatedDriver());
            Assert.All(crew.Skip(1).Take(3), u => { Assert.Null(u.inVehicle); Assert.NotEqual(land, u.point); Assert.True(Point.Distance(u.point, land) < 2); });
        }

        [Fact]
        public void ArmedUnitsKillBugsMeleeAndRangedAndGainExperience()
        {
            Sim sim = Game.Landed();
            // A recruit with a bat beside a swarm, in the default defensive stance, and an archer
            // with arrows a few tiles off.
            Point nest = MapMaker.City + new Point(10, 6);
            List<Unit> two = Free(sim, Unit.Type.recruit, 2);
            Unit fighter = two[0], archer = two[1];
            Scene.WaitForStep();
            fighter.AddEquipment(Mats.Type.woodenBat);
            archer.AddEquipment(Mats.Type.bow);
            archer.mats.AddMats(Mats.Type.quiver, 2);
            UnitManager.instance.SendUnits(nest + new Point(1, 0), new List<Unit> { fighter });
            UnitManager.instance.SendUnits(nest + new Point(4, 0), new List<Unit> { archer });
            Scene.RunHours(0.1);
            Scene.WaitForStep();
            sim.horde.AddEnemy(nest, Horde.EnemyType.crawler, 8);
            sim.horde.AddEnemy(nest + new Point(4, 4), Horde.EnemyType.crawler, 4);
            List<Action.Type> seen = new List<Action.Type>();
            for (int i = 0; i < 400 && (sim.horde.NumOfEnemies(nest) > 0 || sim.horde.NumOfEnemies(nest + new Point(4, 4)) > 0); i++)
            {
                Scene.Frame(0.25f);
                Scene.WaitForStep();
                seen.Add(fighter.CurrentActionType());
                seen.Add(archer.CurrentActionType());
            }
            output.WriteLine("killed " + sim.simData.bugsKilled[0] + " xp " + fighter.GetXP() + "/" + archer.GetXP() + " types " + fighter.type + "/" + archer.type + " arrows " + archer.arrows + " " + string.Join(",", seen.Distinct()));
            Assert.Equal(0, sim.horde.NumOfEnemies(nest));
            Assert.Equal(0, sim.horde.NumOfEnemies(nest + new Point(4, 4)));
            Assert.True(sim.simData.bugsKilled[0] >= 12);
            Assert.Contains(Action.Type.fightMelee, seen);
            Assert.Contains(Action.Type.fightRanged, seen);
            Assert.True(fighter.GetXP() > 0 || fighter.type == Unit.Type.veteran);
            Assert.True(fighter.Health() > 0);
        }

        [Fact]
        public void ExperiencePromotesARecruitToVeteranAtItsThresholdAndOnlyWhereTheTechAllows()
        {
            Sim sim = Game.Landed();
            Unit recruit = Free(sim, Unit.Type.recruit, 1)[0];
            Unit housekeeper = Free(sim, Unit.Type.housekeeper, 1)[0];
            Scene.WaitForStep();
            recruit.Hurt(30);
            for (int i = 0; i < 9; i++) recruit.GainXP();
            Assert.Equal(Unit.Type.recruit, recruit.type);
            Assert.Equal(9, recruit.GetXP());
            recruit.GainXP();
            Assert.Equal(Unit.Type.veteran, recruit.type);
            Assert.Equal(0, recruit.GetXP());
            Assert.Equal(UnitManager.instance.blueprints[(int)Unit.Type.veteran].hitpoints, recruit.Health());

            // A type with no experience tech gains nothing; nor does a recruit while veterans are locked.
            housekeeper.GainXP();
            Assert.Equal(0, housekeeper.GetXP());
            Unit other = Free(sim, Unit.Type.recruit, 1)[0];
            sim.simData.tech[(int)Tech.TechType.vetrans] = false;
            other.GainXP();
            Assert.Equal(0, other.GetXP());
        }

        [Fact]
        public void SpawnedBugsMakeForABugAttackAndTheCheatsSpawnAndAttackWhereTheCameraLooks()
        {
            Sim sim = Game.Landed();
            // The ground view over the city, its zoom ended.
            Game.ToGround(MapMaker.City);
            for (int i = 0; i < 60; i++) Scene.Frame();
            Scene.WaitForStep();
            // East of the city, out of its units' reach.
            Ground.instance.JumpCamera(MapMaker.City + new Point(25, 0));
            Scene.Frame();
            Scene.WaitForStep();
            Point centre = Ground.instance.groundCam.ScreenCenter();
            Point target = Grid.Vec3ToPoint(Ground.instance.groundCam.camTarget.position);
            Cheats cheats = GameManager.instance.cheats;
            // Each click adds twenty crawlers, five spitters and two bugmines at the screen centre.
            cheats.SpawnBugs();
            cheats.SpawnBugs();
            int attacks = sim.simData.bugAttacks.Count;
            cheats.BugAttackStationary();
            Assert.Equal(attacks + 1, sim.simData.bugAttacks.Count);
            Assert.Equal(target, sim.simData.bugAttacks.Last().point);
            Scene.RunHours(0.005);
            float around = sim.simData.enemies.Where(e => Point.Distance(e.Key, centre) <= 3).Sum(e => e.Value.Sum());
            output.WriteLine("centre " + centre + " target " + target + " bugs around " + around);
            Assert.InRange(around, 53.9f, 54.1f);

            // Beside a nest (a hive keeps an attack going): a swarm makes for the attack point.
            Point nest = sim.hiveNestPoints[0];
            Point goal = nest + new Point(0, -12);
            Scene.WaitForStep();
            sim.horde.AttackStationary(goal);
            for (int x = 8; x < 11; x++) for (int y = -1; y < 2; y++) sim.horde.AddEnemy(goal + new Point(x, y), Horde.EnemyType.crawler, 30);
            Scene.RunHours(0.01);
            float start = Swarm(sim, goal);
            Scene.RunHours(0.05);
            float end = Swarm(sim, goal);
            output.WriteLine("goal " + goal + " swarm distance " + start + " -> " + end + " attacks " + string.Join(",", sim.simData.bugAttacks.Select(x => x.point)));
            Assert.Contains(sim.simData.bugAttacks, x => x.point == goal);
            Assert.True(end < start - 2);
        }

        [Fact]
        public void SpittersWearDownAWallInRangeByTheTimeEachStepRan()
        {
            Sim sim = Game.Landed();
            // Ten spitters three tiles from a lone palisade, on a machine slow enough for half steps.
            Point at = MapMaker.City + new Point(-30, 20);
            Building wall = Game.Instant(Building.Type.palisade, at);
            Scene.WaitForStep();
            sim.horde.AddEnemy(at + new Point(3, 0), Horde.EnemyType.spitter, 10);
            for (int i = 0; i < 3; i++)
            {
                Scene.WaitForStep();
                SimManager.instance.simStep = 0.5f;
                float before = wall.Health();
                Game.Step();
                float damage = Scene.enemyManager.blueprints[(int)Horde.EnemyType.spitter].DamageRanged();
                Assert.Equal(10 * damage * 0.5f, before - wall.Health(), 3);
            }
        }

        /// <summary>The bugs' mean distance from a point, hive tiles left out.</summary>
        static float Swarm(Sim sim, Point goal)
        {
            var tiles = sim.simData.enemies.Where(e => Point.Distance(e.Key, goal) < 20 && !sim.simData.hive.ContainsKey(e.Key));
            return tiles.Sum(e => e.Value.Sum() * Point.Distance(e.Key, goal)) / tiles.Sum(e => e.Value.Sum());
        }

        [Fact]
        public void AfterEveryUnitIsKilledTheHordeStepsOnWithTheNextActiveArea()
        {
            Sim sim = Game.Landed();
            // Recruits keep many areas active while bugs spawn around them; then every unit is
            // killed (the cheat on all selected) and no area stays active.
            for (int x = 44; x < 220; x += 16)
            {
                Spawn(Unit.Type.recruit, new Point(x, 44));
                Spawn(Unit.Type.recruit, new Point(x, 60));
            }
            Scene.RunHours(0.01);
            Select.instance.selectedUnits.AddRange(sim.simData.units.Values);
            GameManager.instance.cheats.Kill();
            Select.instance.selectedUnits.Clear();
            Assert.True(Game.RunUntil(() => sim.areas.activeAreas.Count == 0, 0.1));

            // A new unit's area is the only active one; the sim steps on.
            Spawn(Unit.Type.recruit, MapMaker.City);
            System.DateTime date = sim.simData.dateTime;
            Scene.RunHours(0.05);
            Assert.Single(sim.areas.activeAreas);
            Assert.True(sim.simData.dateTime > date);
        }

        [Fact]
        public void HivesGrowFromTheNestsLeftAfterTheNearestIsDroppedAndSpawnBugs()
        {
            Sim sim = Game.Landed();
            // Of the three nests of the map the one nearest the landing is dropped.
            Assert.Equal(2, sim.hiveNestPoints.Count);
            Assert.DoesNotContain(MapMaker.Nests.OrderBy(n => Point.Distance(n, sim.simData.startPoint)).First(), sim.hiveNestPoints);
            int tiles = sim.simData.hive.Count;
            Scene.RunHours(0.5);
            output.WriteLine(Scene.Report() + " hive " + tiles + " -> " + sim.simData.hive.Count + " mother " + sim.simData.motherPoint + " alive " + sim.hive.AliveHives());
            Assert.True(sim.simData.hive.Count > tiles);
            Assert.Contains(sim.simData.hive.Keys, p => sim.horde.NumOfEnemies(p) > 0);
            // Two nests alive: no mother yet.
            Assert.Equal(2, sim.hive.AliveHives());
            Assert.Null(sim.simData.motherPoint);
        }

        [Fact]
        public void ANukeClearsItsRadiusAndWithOneNestLeftTheMotherHiveRises()
        {
            Sim sim = Game.Landed();
            Point nest = sim.hiveNestPoints[0];
            Point other = sim.hiveNestPoints[1];
            Scene.RunHours(0.2);
            Assert.Contains(sim.simData.hive.Keys, p => Point.Distance(p, nest) < 10);
            Assert.Contains(sim.simData.enemies.Keys, p => Point.Distance(p, nest) < 10);

            // A nuke set down on the nest, selected, detonated from the unit panel.
            Unit nuke = Spawn(Unit.Type.nuke, nest);
            Scene.RunHours(0.005);
            SelectUnits(nuke);
            GameManager.instance.selectedUnitMenu.DetonateNuke();
            Assert.Equal(nuke.point, NukeExplosion.nukePoint);
            Scene.RunHours(0.005);
            Assert.DoesNotContain(sim.simData.hive.Keys, p => Point.Distance(p, nest) < 10);
            // Less than a bug left (the last hive spawns before the blast, still coming in).
            Assert.True(sim.simData.enemies.Where(e => Point.Distance(e.Key, nest) < 10).Sum(e => e.Value.Sum()) < 1);
            Assert.False(sim.simData.units.ContainsKey(nuke.ID));

            // One nest alive: the mother hive rises on it, with a giant to guard her.
            Scene.RunHours(0.1);
            output.WriteLine(Scene.Report() + " mother " + sim.simData.motherPoint + " alive " + sim.hive.AliveHives());
            Assert.Equal(1, sim.hive.AliveHives());
            Assert.NotNull(sim.simData.motherPoint);
            Assert.True(Point.Distance(sim.simData.motherPoint, other) < Area.areaSize * 2);
            Assert.Contains(sim.simData.giants, g => Point.Distance(g.point, sim.simData.motherPoint) < Hive.giantGuardMotherDist);
            // The sat view keeps refreshing after the nuke's marker is gone.
        }

        [Fact]
        public void AGiantSpawnsWhereBugsSwarmWalksOnAndDies()
        {
            Sim sim = Game.Landed();
            Scene.WaitForStep();
            // A swarm of over a thousand bugs two areas east of the landed units.
            Point swarm = MapMaker.City + new Point(2 * Area.areaSize, 0);
            for (int x = 0; x < 4; x++) for (int y = 0; y < 4; y++) sim.horde.AddEnemy(swarm + new Point(x, y), Horde.EnemyType.crawler, 100);
            Scene.RunHours(0.01);
            Scene.WaitForStep();
            for (int i = 0; i < 50 && sim.simData.giants.Count == 0; i++)
            {
                GameManager.instance.cheats.AddGiant();
            }
            output.WriteLine(Scene.Report());
            Assert.NotEmpty(sim.simData.giants);
            Giant giant = sim.simData.giants[0];
            Point start = giant.point;
            Scene.RunHours(0.1);
            output.WriteLine("giant " + giant.type + " " + start + " -> " + giant.point + " health " + giant.Health());
            Assert.NotEqual(start, giant.point);

            // Twenty recruits with shock batons take it on, as the order on a clicked giant gives.
            Scene.WaitForStep();
            foreach (Unit u in Free(sim, Unit.Type.recruit, 20))
            {
                u.AddEquipment(Mats.Type.shockBaton);
                u.ClearActions();
                u.actions.Add(new ActionFollow(u, giant.ID));
                u.actions.Add(new ActionFightGiant(u, giant.ID));
            }
            Scene.RunHours(0.3);
            output.WriteLine("giant " + giant.point + " health " + giant.Health() + " killed " + sim.simData.giantsKilled[0]);
            Assert.Equal(0, giant.Health());
            Assert.Equal(1, sim.simData.giantsKilled[(int)Giant.Type.stomper]);
        }

        [Fact]
        public void AtTheHardestDifficultyTheHordeMarchesOnAWallAndSendsAGiantOfItsOwn()
        {
            Game.Boot();
            Scene.NewFreeGame(2);
            Scene.Land();
            Scene.RunHours(0.05);
            Sim sim = SimManager.instance.sim;
            // A tower out west and a swarm twenty tiles north of it (two areas off, so that the
            // attack finds a long path): the horde sends the swarm at the tower by itself.
            Point west = MapMaker.City + new Point(-44, -20);
            Building tower = Game.Instant(Building.Type.palisadeTower, west);
            Scene.WaitForStep();
            for (int y = 20; y < 23; y++) sim.horde.AddEnemy(west + new Point(0, y), Horde.EnemyType.crawler, 30);
            bool marching = false;
            for (int i = 0; i < 200 && !marching; i++)
            {
                Scene.RunHours(0.01);
                marching = sim.simData.bugAttacks.Any(a => a.moveTo == tower.point && a.moveFrom != tower.point);
            }
            Assert.True(marching);
            // A hive's area swarms past a thousand bugs and the horde sends a giant from there (the
            // mother's guards wait for a single nest left).
            Assert.True(Game.RunUntil(() => sim.simData.giants.Count > 0, 3));
            Assert.Equal(2, sim.hive.AliveHives());
            output.WriteLine(Scene.Report());
        }

        [Fact]
        public void PeopleWorkAtABuildingQuitGetEquipmentLiberateAHouseAndHealThemselves()
        {
            Sim sim = Game.Landed();
            List<Unit> r = Free(sim, Unit.Type.recruit, 4);
            Point site = MapMaker.City + new Point(12, 4);

            // Work: one more worker wanted (the building panel's +), then the order on the shop:
            // the workplace, the work, a walk there first (as GroundInteract gives it).
            Building shop = Game.Instant(Building.Type.carpentersShop, site);
            StorageBuilding shopStore = shop as StorageBuilding;
            Scene.WaitForStep();
            Select.instance.selectedBuilding = shop;
            Select.instance.buildingMenu.MoreWorkers();
            Assert.True(shop.HasFreeJob());
            shopStore.storage.AddMats(Mats.Type.wood, 10);
            r[0].ClearActions();
            r[0].SetWorkplace(shop);
            r[0].actions.Add(new ActionWork(r[0], shop));
            r[0].InsertMoveTo(shop.point, ActionMoveTo.MovePriority.high);
            Scene.RunHours(0.1);
            Assert.Equal(shop, r[0].GetWorkplace());
            Assert.Contains(r[0], shop.workers);
            Assert.Equal(shop.point, r[0].point);
            // It makes what the shop makes from wood: bats, backpacks, bows.
            output.WriteLine("wood " + shopStore.storage.NumOfMats(Mats.Type.wood, MatContainer.MatAmountParam.stored) + " bats " + shopStore.storage.NumOfMats(Mats.Type.woodenBat, MatContainer.MatAmountParam.stored) + " packs " + shopStore.storage.NumOfMats(Mats.Type.backpack, MatContainer.MatAmountParam.stored) + " bows " + shopStore.storage.NumOfMats(Mats.Type.bow, MatContainer.MatAmountParam.stored) + " action " + r[0].CurrentActionType());
            Assert.True(shopStore.storage.NumOfMats(Mats.Type.wood, MatContainer.MatAmountParam.stored) < 10);

            // The unit panel's Quit work: no workplace, and the unit steps off the building.
            SelectUnits(r[0]);
            GameManager.instance.selectedUnitMenu.QuitWork();
            Assert.Null(r[0].GetWorkplace());
            Assert.DoesNotContain(r[0], shop.workers);
            Scene.RunHours(0.01);
            Assert.NotEqual(shop.point, r[0].point);

            // Equip: a fitting station with bats in store; the recruit takes one and, with nothing
            // else there for him, stays waiting for the rest of his kit.
            StorageBuilding fitting = Game.Instant(Building.Type.fittingStation, site + new Point(0, 4)) as StorageBuilding;
            Scene.WaitForStep();
            fitting.storage.AddMats(Mats.Type.woodenBat, 2);
            r[1].ClearActions();
            r[1].actions.Add(new ActionEquip(r[1], fitting));
            r[1].InsertMoveTo(fitting.point, ActionMoveTo.MovePriority.high, 0.45f, r[1].actions[0]);
            Scene.RunHours(0.1);
            Assert.True(r[1].HasEquipment(Mats.Type.woodenBat));
            Assert.Equal(1, fitting.storage.NumOfMats(Mats.Type.woodenBat, MatContainer.MatAmountParam.stored));
            Assert.Equal(Action.Type.equip, r[1].CurrentActionType());

            // Liberate a house of the city: its liberation rises.
            Point house = MapMaker.City + new Point(2, 1);
            Scene.WaitForStep();
            r[2].ClearActions();
            r[2].actions.Add(new ActionLiberate(r[2], house));
            Scene.RunHours(0.1);
            Assert.True(BuildingManager.instance.Liberation(house) > 0);

            // Heal: a wounded recruit carrying a bandage uses it once idle.
            Scene.WaitForStep();
            r[3].ClearActions();
            r[3].Hurt(60);
            r[3].mats.AddMats(Mats.Type.bandage, 1);
            Assert.True(r[3].Wounded());
            Scene.RunHours(0.05);
            Assert.False(r[3].Wounded());
            Assert.Equal(0, r[3].mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored));

            // Join construction: a lumber camp placed without the instant build toggle, and the
            // construct order on it.
            Building camp = Scene.Build(Building.Type.lumberCamp, site + new Point(-4, -6));
            Assert.Equal(Building.Status.construction, camp.status);
            Scene.WaitForStep();
            r[3].ClearActions();
            r[3].actions.Add(new ActionConstruct(r[3], camp));
            Scene.RunHours(0.2);
            output.WriteLine("camp " + camp.status + " builder at " + r[3].point + " camp at " + camp.point);
            Assert.Equal(Building.Status.open, camp.status);
            Assert.True(Point.Distance(r[3].point, camp.point) <= 2);
        }

        [Fact]
        public void APortWorkerStaysAshoreWhileNoBuildingStandsAtThePortsRallyPoint()
        {
            Sim sim = Game.Landed();
            // A port on the lake north-west of the city, a raft of its staff docked, a worker sent
            // across with a rally point on open ground.
            StorageBuilding port = (StorageBuilding)Game.Instant(Building.Type.port, new Point(105, 84));
            Scene.WaitForStep();
            Unit raft = UnitManager.instance.AddUnit(Unit.Type.raft, port.point);
            Unit keeper = UnitManager.instance.AddUnit(Unit.Type.housekeeper, port.point);
            Scene.Frame(0.25f);
            Scene.WaitForStep();
            raft.SetWorkplace(port);
            port.rallyPoint = port.point + new Point(0, 3);
            keeper.ClearActions();
            keeper.actions.Add(new ActionTransfer(keeper, port));
            Assert.Equal(raft, port.ShipOnSite());
            for (int i = 0; i < 4; i++) Game.Seconds(0.25f);
            Assert.Null(keeper.inVehicle);
            Assert.Empty(keeper.actions);
        }

        [Fact]
        public void ADriverTakesACartOutResuppliesItUnloadsAndGetsItRepaired()
        {
            Sim sim = Game.Landed();
            Unit driver = Free(sim, Unit.Type.recruit, 1)[0];
            Point site = MapMaker.City + new Point(12, 4);
            StorageBuilding maker = Game.Instant(Building.Type.cartMaker, site) as StorageBuilding;
            Scene.WaitForStep();
            maker.storage.AddMats(Mats.Type.cart, 1);

            // Take the cart out of the cart maker: the driver sits in it, the store has none left.
            driver.ClearActions();
            driver.actions.Add(new ActionPickupVehicle(driver, maker));
            Scene.RunHours(0.1);
            Unit cart = driver.inVehicle;
            Assert.NotNull(cart);
            Assert.Equal(Unit.Type.cart, cart.type);
            Assert.True(driver.IsSeatedDriver());
            Assert.Equal(0, maker.storage.NumOfMats(Mats.Type.cart, MatContainer.MatAmountParam.stored));

            // A camp with bandages and a repair station near by.
            StorageBuilding camp = Game.Instant(Building.Type.smallCamp, site + new Point(4, 0)) as StorageBuilding;
            Building station = Game.Instant(Building.Type.repairStation, site + new Point(0, 4));
            Scene.WaitForStep();
            camp.storage.AddMats(Mats.Type.bandage, 5);
            // A tank with room for more is offered only the three explosives the camp holds.
            Unit tank = Spawn(Unit.Type.tank, site + new Point(4, 2));
            camp.storage.AddMats(Mats.Type.explosives, 3);
            Assert.True(tank.mats.TotalFreeCapacity() > 3);
            Assert.Equal(3, camp.ReadySupplyMats(tank)[(int)Mats.Type.explosives]);

            // The unit panel's Resupply: the cart fetches bandages from the camp.
            SelectUnits(cart);
            Assert.True(GameManager.instance.selectedUnitMenu.buttonResupply.activeSelf);
            GameManager.instance.selectedUnitMenu.Resupply();
            Scene.RunHours(0.05);
            int carried = cart.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored);
            output.WriteLine("cart at " + cart.point + " bandages " + carried + " camp " + camp.storage.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored));
            Assert.True(carried > 0);

            // Six tiles on, in the ground view, a click on the bandages in its hold unloads them back
            // into the camp.
            UnitManager.instance.SendUnits(site + new Point(10, 0), new List<Unit> { cart });
            Scene.RunHours(0.05);
            Assert.Equal(site + new Point(10, 0), cart.point);
            Ground.instance.JumpCamera(cart.point);
            SelectUnits(cart);
            Scene.Frame();
            Scene.WaitForStep();
            MatItemMenu bandages = GameManager.instance.selectedUnitMenu.backpack.mats[(int)Mats.Type.bandage];
            Assert.True(bandages.gameObject.activeSelf);
            bandages.Unload();
            Scene.RunHours(0.05);
            Assert.Equal(0, cart.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored));
            Assert.Equal(5, camp.storage.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored));

            // Repairs: a damaged cart sent to the repair station comes back whole.
            Scene.WaitForStep();
            cart.Hurt(50);
            Assert.True(cart.Health() < cart.GetBlueprint().hitpoints);
            cart.ClearActions();
            cart.actions.Add(new ActionGetRepairs(cart, station));
            cart.actions.Add(new ActionMoveTo(cart, cart.point, ActionMoveTo.MovePriority.low, null));
            Scene.RunHours(0.05);
            Assert.Equal(cart.GetBlueprint().hitpoints, cart.Health());
        }

        [Fact]
        public void ARadarFindsASiloANukeIsInstalledAndLaunchedAndAShuttleFlies()
        {
            Sim sim = Game.Landed();
            Point site = MapMaker.City + new Point(12, 4);

            // The radar, fed food and electronic scrap and given a worker (the panel's +), finds a
            // silo with a nuke in it; Go to silo shows it on the ground.
            RadarBuilding radar = Game.Instant(Building.Type.radar, site) as RadarBuilding;
            Scene.WaitForStep();
            radar.storage.AddMats(Mats.Type.food, RadarBuilding.NukeSearchFoodNeeded());
            radar.storage.AddMats(Mats.Type.electronicScrap, RadarBuilding.NukeSearchEscrapNeeded());
            Select.instance.selectedBuilding = radar;
            Select.instance.buildingMenu.MoreWorkers();
            Scene.RunHours(1.2);
            Point silo = new Point(radar.foundX, radar.foundY);
            output.WriteLine("silo at " + silo);
            Assert.NotEqual(0, radar.foundX);
            // The search goes past the map's edge; the silo stands on the map.
            Assert.InRange(silo.x, 0, Grid.mapWidth - 1);
            Assert.Equal(Building.Type.silo, BuildingManager.instance.GetBuilding(silo).type);
            // The nuke joins the sim at the step after the find.
            Assert.Contains(sim.simData.units.Values.Concat(sim.unitsToAdd), u => u.type == Unit.Type.nuke && u.point == silo);
            Select.instance.selectedBuilding = radar;
            Select.instance.buildingMenu.GotoSilo();
            Assert.Equal(GameManager.GameView.ground, GameManager.instance.gameView);

            // A nuke (set down near by, the silo may lie across the map), picked up by a truck and
            // driven to a launch pad.
            LaunchPadBuilding pad = Game.Instant(Building.Type.launchPad, site + new Point(0, 6)) as LaunchPadBuilding;
            Unit nuke = Spawn(Unit.Type.nuke, site + new Point(6, 6));
            Unit truck = Spawn(Unit.Type.truck, site + new Point(4, 2));
            Unit driver = Free(sim, Unit.Type.recruit, 1)[0];
            driver.MoveTo(truck.point, ActionMoveTo.MovePriority.high, null, true);
            driver.BoardVehicle(truck);
            Scene.RunHours(0.1);
            Assert.True(truck.HasDriver());
            // The pick up order on the nuke, then the install order on the pad.
            truck.MoveTo(nuke.point, ActionMoveTo.MovePriority.high, null, true);
            nuke.ClearActions();
            nuke.actions.Add(new ActionDrive(nuke, truck));
            Scene.RunHours(0.1);
            Assert.Equal(nuke, truck.NukeInCargo());
            Assert.True(truck.HasNuke());
            truck.MoveTo(pad.point, ActionMoveTo.MovePriority.high, null, true);
            pad.nukeOnThaWay = truck.NukeInCargo();
            Assert.Equal(LaunchPadBuilding.NukeInstalation.coming, pad.NukeStatus());
            Scene.RunHours(0.1);
            Assert.Equal(LaunchPadBuilding.NukeInstalation.instaled, pad.NukeStatus());
            Assert.False(sim.simData.units.ContainsKey(nuke.ID));

            // The rally click sets the target; Launch: the rocket flies there and the nuke goes off.
            Point target = sim.hiveNestPoints[0];
            pad.rallyPoint = target;
            Assert.Equal(LaunchPadBuilding.NukeInstalation.targetLocked, pad.NukeStatus());
            Select.instance.selectedBuilding = pad;
            Select.instance.buildingMenu.LaunchRocket();
            Assert.Null(Select.instance.selectedBuilding);
            Scene.RunHours(0.2);
            output.WriteLine("nuke point " + NukeExplosion.nukePoint + " rockets " + sim.simData.units.Values.Count(u => u.type == Unit.Type.rocket) + " pad " + BuildingManager.instance.GetBuilding(pad.point));
            Assert.Equal(target, NukeExplosion.nukePoint);
            Assert.DoesNotContain(sim.simData.units.Values, u => u.type == Unit.Type.rocket);
            Assert.Null(BuildingManager.instance.GetBuilding(pad.point));

            // The shuttle: three recruits board at the ramp, the rally sets where it goes, and they
            // step out there.
            LaunchPadBuilding ramp = Game.Instant(Building.Type.spaceShuttleRamp, site + new Point(6, 0)) as LaunchPadBuilding;
            List<Unit> crew = Free(sim, Unit.Type.recruit, 3);
            Scene.WaitForStep();
            foreach (Unit u in crew)
            {
                u.ClearActions();
                u.SetWorkplace(null);
                u.actions.Add(new ActionBoardSpaceShuttle(u, ramp));
            }
            Scene.RunHours(0.1);
            Assert.Equal(3, ramp.passengers.Count);
            Point away = new Point(80, 64);
            ramp.rallyPoint = away;
            Select.instance.selectedBuilding = ramp;
            Select.instance.buildingMenu.LaunchShuttle();
            Scene.RunHours(0.3);
            output.WriteLine("crew " + string.Join(" ", crew.Select(u => u.point + " " + (u.inVehicle != null))) + " shuttles " + sim.simData.units.Values.Count(u => u.type == Unit.Type.spaceShuttle));
            Assert.DoesNotContain(sim.simData.units.Values, u => u.type == Unit.Type.spaceShuttle);
            Assert.All(crew, u => { Assert.Null(u.inVehicle); Assert.True(Point.Distance(u.point, away) < 3); });
        }

        [Fact]
        public void StancesDecideWhoGoesForBugsAnArcherWithoutAmmoDoesNotShootAndATowerDoes()
        {
            Sim sim = Game.Landed();
            Point swarm = MapMaker.City + new Point(12, -8);
            List<Unit> r = Free(sim, Unit.Type.recruit, 3);
            Unit bold = r[0], calm = r[1], archer = r[2];
            Scene.WaitForStep();
            bold.AddEquipment(Mats.Type.woodenBat);
            calm.AddEquipment(Mats.Type.woodenBat);
            archer.AddEquipment(Mats.Type.bow);
            UnitManager.instance.SendUnits(swarm + new Point(-5, 0), new List<Unit> { bold });
            UnitManager.instance.SendUnits(swarm + new Point(5, 0), new List<Unit> { calm });
            UnitManager.instance.SendUnits(swarm + new Point(0, 4), new List<Unit> { archer });
            Scene.RunHours(0.1);
            // The unit panel's stance buttons.
            SelectUnits(bold);
            GameManager.instance.selectedUnitMenu.ClickOffensive();
            SelectUnits(calm, archer);
            GameManager.instance.selectedUnitMenu.ClickDefensive();
            Assert.Equal(Unit.Stance.offensive, bold.stance);
            Assert.Equal(Unit.Stance.defensive, calm.stance);
            // The archer has a bow and no arrows: out of ammo, as the panel's filter finds.
            SelectUnits(bold, calm, archer);
            GameManager.instance.selectedUnitMenu.SelectOutOfAmmo();
            Assert.Equal(new List<Unit> { archer }, Select.instance.selectedUnits);

            Point calmAt = calm.point, archerAt = archer.point;
            Scene.WaitForStep();
            sim.horde.AddEnemy(swarm, Horde.EnemyType.crawler, 6);
            Scene.RunHours(0.1);
            output.WriteLine("bold " + bold.point + " calm " + calm.point + " archer " + archer.point + " bugs " + sim.horde.NumOfEnemies(swarm) + " killed " + sim.simData.bugsKilled[0]);
            // The offensive one went for them and killed them; the defensive ones stayed put and
            // the archer never shot.
            Assert.Equal(0, sim.horde.NumOfEnemies(swarm));
            Assert.True(Point.Distance(bold.point, swarm) <= 1.5f);
            Assert.Equal(calmAt, calm.point);
            Assert.Equal(archerAt, archer.point);
            Assert.Equal(0, sim.simData.arrowsShot);

            // A tower with a worker: no arrows, no shots; with quivers it shoots the bugs in range.
            Scene.WaitForStep();
            UnitManager.instance.SendUnits(MapMaker.City, r);
            StorageBuilding tower = Game.Instant(Building.Type.palisadeTower, swarm + new Point(0, -6)) as StorageBuilding;
            Scene.WaitForStep();
            Select.instance.selectedBuilding = tower;
            Select.instance.buildingMenu.MoreWorkers();
            Scene.RunHours(0.05);
            Assert.NotEmpty(tower.workers);
            Scene.WaitForStep();
            sim.horde.AddEnemy(swarm, Horde.EnemyType.crawler, 6);
            Scene.RunHours(0.05);
            output.WriteLine("tower workers " + tower.workers.Count + " ammo " + tower.ammo + " bugs " + sim.horde.NumOfEnemies(swarm) + " arrows shot " + sim.simData.arrowsShot);
            Assert.Equal(0, sim.simData.arrowsShot);
            Scene.WaitForStep();
            tower.storage.AddMats(Mats.Type.quiver, 2);
            Scene.RunHours(0.1);
            output.WriteLine("tower workers " + tower.workers.Count + " ammo " + tower.ammo + " bugs " + sim.horde.NumOfEnemies(swarm) + " arrows shot " + sim.simData.arrowsShot);
            Assert.True(sim.simData.arrowsShot > 0);
            Assert.Equal(0, sim.horde.NumOfEnemies(swarm));
        }

        [Fact]
        public void TheOrbitalViewMarksATileByItsMostTellingUnitAndShowsItSelected()
        {
            Sim sim = Game.Landed();
            Point a = MapMaker.City + new Point(10, -3), b = a + new Point(3, 0), c = a + new Point(6, 0), d = a + new Point(9, 0);
            Unit keeper = Free(sim, Unit.Type.housekeeper, 2)[0], keeper2 = Free(sim, Unit.Type.housekeeper, 2)[1];
            Unit recruit = Free(sim, Unit.Type.recruit, 1)[0];
            Unit cart = Spawn(Unit.Type.cart, c);
            Unit nuke = Spawn(Unit.Type.nuke, d);
            Unit driver = Free(sim, Unit.Type.recruit, 2)[1];
            Scene.WaitForStep();
            driver.MoveTo(cart.point, ActionMoveTo.MovePriority.high, null, true);
            driver.BoardVehicle(cart);
            foreach (Unit u in new[] { keeper, keeper2, recruit }) u.ClearActions();
            keeper.MoveTo(a, ActionMoveTo.MovePriority.high, 0.5f, null, true);
            keeper2.MoveTo(b, ActionMoveTo.MovePriority.high, 0.5f, null, true);
            recruit.MoveTo(b, ActionMoveTo.MovePriority.high, 0.5f, null, true);
            Scene.RunHours(0.15);
            SatViewPasses();
            Assert.Equal(a, keeper.point);
            Assert.Equal(b, keeper2.point);
            Assert.Equal(b, recruit.point);
            Assert.Equal(GameManager.GameView.orbital, GameManager.instance.gameView);
            SatView sat = SatView.instance;
            Assert.Equal(sat.housekeeperUnSelectedMat, sat.units[a].meshRenderer.material);
            Assert.Equal(sat.soldierUnSelectedMat, sat.units[b].meshRenderer.material);
            Assert.Equal(sat.vehicleUnSelectedMat, sat.units[c].meshRenderer.material);
            Assert.Equal(sat.nukeMat, sat.units[d].meshRenderer.material);

            // Selected, the housekeeper's and the cart's tiles show it.
            SelectUnits(keeper, cart);
            SatViewPasses();
            Assert.Equal(sat.housekeeperSelectedMat, sat.units[a].meshRenderer.material);
            Assert.Equal(sat.vehicleSelectedMat, sat.units[c].meshRenderer.material);
            Assert.Equal(sat.soldierUnSelectedMat, sat.units[b].meshRenderer.material);
        }

        /// <summary>Holds the sim's step in a unit's action until let go, as a long step would run on.</summary>
        class Hold : Action
        {
            public readonly System.Threading.ManualResetEventSlim entered = new System.Threading.ManualResetEventSlim(), gate = new System.Threading.ManualResetEventSlim();

            public override void Advance(float stepTime)
            {
                entered.Set();
                gate.Wait(10000);
                Complete();
            }
        }

        /// <summary>A step's fault: throws the first time it is advanced, and is done the next.</summary>
        class Fault : Action
        {
            bool thrown;

            public override void Advance(float stepTime)
            {
                if (!thrown)
                {
                    thrown = true;
                    throw new System.InvalidOperationException("a fault in the step");
                }
                Complete();
            }
        }

        [Fact]
        public void AStepThatThrowsIsLoggedAndTheSimStepsOn()
        {
            Sim sim = Game.Landed();
            expectedErrors.Add("a fault in the step");
            Free(sim, Unit.Type.housekeeper, 1)[0].actions.Insert(0, new Fault());
            for (int i = 0; i < 100 && !Debug.errors.Any(e => e.Contains(expectedErrors[0])); i++) Scene.Frame(0.25f);
            Assert.Contains(Debug.errors, e => e.Contains(expectedErrors[0]));
            for (int i = 0; i < 2000 && SimManager.instance.SimIsRunning(); i++) System.Threading.Thread.Sleep(1);
            Assert.False(SimManager.instance.SimIsRunning());
            int steps = sim.stepCount;
            Assert.True(Game.RunUntil(() => sim.stepCount > steps + 2, 0.5));
        }

        [Fact]
        public void TheOrbitalViewGoesOnOverItsBatchesOnlyWhileNoSimStepRuns()
        {
            Sim sim = Game.Landed();
            // Bugs on many tiles: the sat view goes over them in batches, a frame each.
            Scene.WaitForStep();
            for (int x = 40; x < 220; x += 6) for (int y = 30; y < 100; y += 6) sim.horde.AddEnemy(new Point(x, y), Horde.EnemyType.crawler, 30);
            Scene.RunHours(0.01);
            SatViewPasses();
            Hold hold = new Hold();
            Free(sim, Unit.Type.housekeeper, 1)[0].actions.Insert(0, hold);
            for (int i = 0; i < 100 && !hold.entered.IsSet; i++) Scene.Frame(0.25f);
            Assert.True(hold.entered.IsSet);
            // While the step runs, the pass begun stays where it is.
            for (int i = 0; i < 60; i++) Scene.Frame(0.25f);
            Assert.False(SatView.instance.allDone);
            // Let go, it goes on to the pass's end.
            hold.gate.Set();
            for (int i = 0; i < 300 && !SatView.instance.allDone; i++)
            {
                Scene.Frame();
                Scene.WaitForStep();
            }
            Assert.True(SatView.instance.allDone);

            // Over three hundred walls: a pass stops within them, they are demolished meanwhile,
            // and it goes on to its end over the shorter list.
            Scene.WaitForStep();
            GameManager.instance.cheats.instaBuild.isOn = true;
            List<Building> walls = new List<Building>();
            for (int x = 0; x < 20; x++) for (int y = 0; y < 16; y++) walls.Add(Scene.buildingManager.AddBuilding(MapMaker.City + new Point(x - 60, y + 10), Building.Type.palisade));
            Scene.RunHours(0.01);
            GameManager.instance.cheats.instaBuild.isOn = false;
            Assert.True(walls.Count(w => w != null) > 300);
            for (int i = 0; i < 300 && !SatView.instance.allDone; i++) Scene.Frame();
            Assert.True(SatView.instance.allDone);
            Scene.Frame();
            Assert.False(SatView.instance.allDone);
            Scene.WaitForStep();
            foreach (Building wall in walls) if (wall != null) Scene.buildingManager.Demolish(wall.point);
            // A long frame: the sim steps at once, before the pass goes on.
            Scene.Frame(1f);
            for (int i = 0; i < 300 && !SatView.instance.allDone; i++)
            {
                Scene.Frame();
                Scene.WaitForStep();
            }
            Assert.True(SatView.instance.allDone);
        }

        [Fact]
        public void GroupsFiltersAndTheListsPickUnits()
        {
            Sim sim = Game.Landed();
            List<Unit> r = Free(sim, Unit.Type.recruit, 2);
            Unit keeper = Free(sim, Unit.Type.housekeeper, 1)[0];
            Scene.WaitForStep();
            r[0].AddEquipment(Mats.Type.woodenBat);
            r[1].AddEquipment(Mats.Type.bow);
            r[1].arrows = 5;
            // Ctrl+1 stores the selection as group 1, 1 brings it back.
            SelectUnits(r[0], r[1], keeper);
            UnitManager.instance.SetGroupSelection(0);
            Select.instance.ClearUnitSelection();
            UnitManager.instance.SelectGroupSelection(0);
            Assert.Equal(3, Select.instance.selectedUnits.Count);
            // The panel's filters narrow the selection (the housekeeper hits with his hands, so he
            // counts as melee too).
            GameManager.instance.selectedUnitMenu.SelectMelee();
            Assert.Equal(new List<Unit> { r[0], keeper }, Select.instance.selectedUnits);
            UnitManager.instance.SelectGroupSelection(0);
            GameManager.instance.selectedUnitMenu.SelectRanged();
            Assert.Equal(new List<Unit> { r[1] }, Select.instance.selectedUnits);
            UnitManager.instance.SelectGroupSelection(0);
            GameManager.instance.selectedUnitMenu.SelectNonMilitary();
            Assert.Equal(new List<Unit> { keeper }, Select.instance.selectedUnits);

            // A cart nobody has boarded yet, selected with a recruit: the panel offers the carts
            // without passengers, and its filter keeps the cart.
            Unit cart = Spawn(Unit.Type.cart, MapMaker.City + new Point(9, 0));
            SelectUnits(r[0], cart);
            Assert.True(GameManager.instance.selectedUnitMenu.filterNoPassengers.activeSelf);
            GameManager.instance.selectedUnitMenu.SelectNoPassengers();
            Assert.Equal(new List<Unit> { cart }, Select.instance.selectedUnits);

            // The lists' housekeeper line: all of them on screen, then the idle ones, in the ground view.
            Ground.instance.JumpCamera(MapMaker.City);
            Scene.Frame();
            Scene.WaitForStep();
            UnitListItem keepers = ListsMenu.instance.units[(int)Unit.Type.housekeeper];
            keepers.ClickAll();
            int all = Select.instance.selectedUnits.Count;
            output.WriteLine("on screen housekeepers " + all + " of " + sim.simData.units.Values.Count(u => u.type == Unit.Type.housekeeper));
            Assert.True(all > 0);
            Assert.All(Select.instance.selectedUnits, u => Assert.Equal(Unit.Type.housekeeper, u.type));
            keepers.ClickIdle();
            Assert.All(Select.instance.selectedUnits, u => Assert.True(u.GetWorkplace() == null && u.CurrentAction() == null));

            // A drag box over the screen selects the units whose models the ground view shows.
            Input.mousePosition = new Vector3(1, 1, 0);
            Input.mouseButtonsDown.Add(0);
            Input.heldMouseButtons.Add(0);
            Scene.Frame();
            Input.mouseButtonsDown.Clear();
            Input.mousePosition = new Vector3(Screen.width - 1, Screen.height - 1, 0);
            Scene.Frame();
            Input.heldMouseButtons.Clear();
            Input.mouseButtonsUp.Add(0);
            Scene.Frame();
            Input.mouseButtonsUp.Clear();
            Assert.NotEmpty(Select.instance.selectedUnits);
            Assert.All(Select.instance.selectedUnits, u => Assert.True(Ground.instance.unitSpawner.spawned.ContainsKey(u.ID)));
        }
    }
}
