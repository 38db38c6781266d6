/*
 * Runs whole game sessions through the Scene harness to check the tech tree and its objectives,
 * the intro and ending cutscenes, the cheat panel, the Steam fallback, the feedback form, the demo
 * limits, the map data rebuild and some ground-view panels. Each fact boots a fresh scene through
 * Game, or through Scenario for a game with locked techs. It moves time on with Game.Seconds,
 * Scene.RunHours or single frames, and reads the sim's tech arrays through Progress and Unlocked.
 * Most edits to sim state follow Scene.WaitForStep, which waits out the sim's current step. After
 * each fact, JobTests.Dispose fails it on any logged error that no entry in expectedErrors
 * matches, so each fact that takes an error path first adds the message it expects.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Brinetor;
using Example;
using UnityEngine;
using Xunit;

namespace Brinetor.Tests
{
    /// <summary>Tech and objectives, scripted events, cheats, Steam, feedback, demo gates, map rebuild.</summary>
    public class TechJobsTests : JobTests
    {
        /// <summary>New game, scenario (techs locked), normal difficulty, landed on the city.</summary>
        static Sim Scenario()
        {
            Game.Boot();
            // The scenario button starts the game with its techs locked; the summary above reads
            // the 1 passed with it as normal difficulty.
            Scene.NewGame(Scene.scenarioButton, 1);
            Scene.Land();
            // This is the same twentieth of an hour that Game.Landed runs after landing.
            Scene.RunHours(0.05);
            return SimManager.instance.sim;
        }

        /// <summary>
        /// The raw objective fraction, indexed by the enum value: 1 means done, and some objectives
        /// go past 1, as navalRoutes reaches 2 further down.
        /// </summary>
        static float Progress(Tech.TechType t) { return SimManager.instance.sim.simData.techProgress[(int)t]; }
        /// <summary>
        /// The unlocked flag for the tech. Tech sets it when an item is picked or unlocks itself,
        /// and some facts set it directly.
        /// </summary>
        static bool Unlocked(Tech.TechType t) { return SimManager.instance.sim.simData.tech[(int)t]; }

        [Fact]
        public void UnlockingAnObjectiveFromTheTreeOpensItAndClosesThePanel()
        {
            Scenario();
            // Two seconds are eight quarter-second frames in Game.Seconds, each taken after the
            // sim's step.
            Game.Seconds(2);
            // The landed people already make the population objective: it unlocked itself when peeked.
            Assert.True(Unlocked(Tech.TechType.population20));
            // The check also accepts a score above 1.
            Assert.True(Progress(Tech.TechType.population20) >= 1f);
            Tech tech = Tech.instance;
            // The lumber camp's item in the tree: its unlock button shows only while it can still
            // be picked, as the checks before and after Unlock show.
            TechItem camps = tech.GetTech(Tech.TechType.lumberCamp);
            tech.techPanel.SetActive(true);
            // Show refreshes which items are visible, so it is called again after each change
            // before visibility is read.
            tech.Show();
            Assert.True(camps.gameObject.activeSelf);
            Assert.True(camps.unlockButton.activeSelf);
            // hireWorker stays hidden: it only becomes pickable once the lumber camp objective is
            // done, as the next fact shows.
            Assert.False(tech.GetTech(Tech.TechType.hireWorker).gameObject.activeSelf);
            // The construction menu hides the lumber camp until its tech is unlocked.
            ConstructItem campItem = Scene.construction.subCategories[3].GetComponentsInChildren<ConstructItem>(true).Single(i => i.buildingType == Building.Type.lumberCamp);
            Assert.False(campItem.gameObject.activeSelf);

            // Unlock acts at once, with no frame in between: the build item appears, progress
            // starts at 0, the panel closes and the item becomes the only open objective.
            camps.Unlock();
            Assert.True(campItem.gameObject.activeSelf);
            Assert.True(Unlocked(Tech.TechType.lumberCamp));
            Assert.Equal(0f, Progress(Tech.TechType.lumberCamp));
            Assert.False(tech.techPanel.activeSelf);
            Assert.Equal(new[] { camps }, tech.ActiveObjectives());
            tech.Show();
            Assert.False(camps.unlockButton.activeSelf);
            // The line holds the short objective key as it stands, then the percentage.
            Assert.Equal("tech_lumberCamp_ObjectiveShort - 0%", camps.objText1.text);

            // FocusTech reopens the panel and centres the item, which the zero local position
            // shows.
            tech.FocusTech(Tech.TechType.lumberCamp);
            Assert.True(tech.techPanel.activeSelf);
            Assert.Equal(Vector3.zero, camps.transform.localPosition);
        }

        [Fact]
        public void ObjectiveProgressRunsToCompletionAndOpensTheNextItems()
        {
            Sim sim = Scenario();
            Tech tech = Tech.instance;
            tech.GetTech(Tech.TechType.lumberCamp).Unlock();
            // Camps are counted here: after one camp the score is 0.5, so two are needed.
            Assert.NotNull(Scene.Build(Building.Type.lumberCamp, new Point(122, 52)));
            Game.Seconds(2);
            Assert.Equal(0.5f, Progress(Tech.TechType.lumberCamp));
            // The objective list on the main screen shows it with its progress.
            ObjectivesList list = UI.instance.gameUI.GetComponentsInChildren<ObjectivesList>(true)[0];
            Scene.Frame(0.25f);
            Assert.True(list.header.activeSelf);
            Assert.Equal("tech_lumberCamp_ObjectiveShort - 50%", list.lines[0].line.text);
            Assert.Equal(Tech.TechType.lumberCamp, list.lines[0].techType);
            // The second line is hidden because only one objective is open.
            Assert.False(list.lines[1].gameObject.activeSelf);
            // The follow-up cannot be picked while the lumber camp objective is short of 1.
            Assert.False(tech.GetTech(Tech.TechType.hireWorker).CanUnlock());

            Assert.NotNull(Scene.Build(Building.Type.lumberCamp, new Point(122, 58)));
            Game.Seconds(2);
            // With two camps the score is 2 of 2, that is 1.
            Assert.Equal(1f, Progress(Tech.TechType.lumberCamp));
            // The hidden follow-up unlocked itself and spawned its giant; the visible one waits to be picked.
            Assert.True(Unlocked(Tech.TechType.spawnStomper));
            Assert.Equal(1f, Progress(Tech.TechType.spawnStomper));
            // Assert.Single also proves that the spawn fired only once.
            Assert.Single(sim.simData.giants);
            Assert.True(Unlocked(Tech.TechType.defeatStomper));
            Assert.Equal(0f, Progress(Tech.TechType.defeatStomper));
            Assert.False(Unlocked(Tech.TechType.hireWorker));
            Assert.True(tech.GetTech(Tech.TechType.hireWorker).CanUnlock());
            // Nothing is open now: hireWorker can be picked but has not been.
            Assert.Empty(tech.ActiveObjectives());
            // The finished line fades out, then the list offers to pick the next objective.
            Game.Seconds(3);
            Assert.Equal("Select new objective from technology tree", list.lines[0].line.text);
            // The prompt line is tied to no item, so it carries TechType.none.
            Assert.Equal(Tech.TechType.none, list.lines[0].techType);
        }

        [Fact]
        public void AScenarioTreeLeadsThroughItsParentsToTheMothersObjective()
        {
            Scenario();
            Tech tech = Tech.instance;
            TechItem mother = tech.GetTech(Tech.TechType.killMother);
            // The list starts with the mother's item and collects every ancestor of it.
            List<TechItem> before = new List<TechItem> { mother };
            for (int i = 0; i < before.Count; i++)
            {
                // Each pass adds the items whose nextTechs name the current entry. The loop reads
                // Count anew on each pass, so added entries are walked too. Null slots in
                // techItems are skipped, and the Contains check keeps an item that is reached by
                // two paths from going in twice.
                before.AddRange(tech.techItems.Where(t => t != null && t.nextTechs.Contains(before[i].type) && !before.Contains(t)));
            }
            // The walk reaches techTree, so the mother's chain leads back to the tree's start.
            Assert.Contains(tech.GetTech(Tech.TechType.techTree), before);
            // The player picks each, shown in the tree, once the ones before it are done; the cheat
            // panel finishes it.
            TechItem next;
            // Each pass takes the first ancestor that is still locked and can be picked, and the
            // loop ends when that ancestor is the mother. If nothing can be picked, Find gives
            // null and the NotNull check fails instead of looping on.
            while ((next = before.Find(t => !Unlocked(t.type) && t.CanUnlock())) != mother)
            {
                Assert.NotNull(next);
                tech.Show();
                Assert.True(next.gameObject.activeSelf, next.type.ToString());
                next.Unlock();
                // CheatObjectives finishes the open objective, which lets its children be picked
                // on the next pass.
                GameManager.instance.cheats.CheatObjectives();
            }
            Assert.Contains(tech.GetTech(Tech.TechType.destroyHive), before);
            Assert.Contains(tech.GetTech(Tech.TechType.spaceAge), before);
            mother.Unlock();
            Game.Seconds(2);
            // The mother's objective is the open one; no mother has risen yet.
            Assert.Equal(new[] { mother }, tech.ActiveObjectives());
            // Unlocking starts the objective at 0, and nothing has scored it in the two seconds
            // since.
            Assert.Equal(0f, Progress(Tech.TechType.killMother));
            Assert.False(Unlocked(Tech.TechType.cutsceneMotherDefeat));
        }

        /// <summary>Tech.Update scores the techs again, with the sim paused so that what it holds stays put.</summary>
        static void Score(params Tech.TechType[] techs)
        {
            // Waiting for the step first means the pause and the zeroing come between sim steps.
            Scene.WaitForStep();
            // Speed 0 is the pause. Frames still run, so Tech.Update can score while the sim's
            // contents stay where they are. Score leaves the speed paused.
            Scene.timeMenu.ClickTimeSpeed(0);
            // Zeroing first means that the value read afterwards is a fresh score, not one left
            // over from earlier.
            foreach (Tech.TechType t in techs) SimManager.instance.sim.simData.techProgress[(int)t] = 0;
            // 1.5 seconds make six quarter-second frames, followed by a final wait for the step.
            Game.Seconds(1.5f);
        }

        /// <summary>A vehicle with its crew aboard, each to take a seat.</summary>
        static Unit Crewed(Unit.Type type, Point at, params Unit.Type[] crew)
        {
            Unit vehicle = UnitManager.instance.AddUnit(type, at);
            foreach (Unit.Type c in crew)
            {
                Unit u = UnitManager.instance.AddUnit(c, at);
                // After boarding, the unit's actions are cleared so that ActionDrive is its only
                // action.
                u.BoardVehicle(vehicle);
                u.ClearActions();
                u.actions.Add(new ActionDrive(u, vehicle));
            }
            return vehicle;
        }

        [Fact]
        public void ObjectivesScoreWhatTheSimHoldsThroughTechUpdate()
        {
            Sim sim = Game.Landed();
            // The later buildings in this fact are placed at offsets from this point, eight tiles
            // east of the city.
            Point camp = MapMaker.City + new Point(8, 0);
            // People and their gear, a store and kills.
            StorageBuilding store = (StorageBuilding)Game.Instant(Building.Type.smallCamp, camp);
            // RunUntil checks every tenth of an hour, so 0.5 allows five runs before it gives up.
            Assert.True(Game.RunUntil(() => store.workers.Count == 2, 0.5));
            Scene.WaitForStep();
            foreach (Unit w in store.workers) w.AddEquipment(Mats.Type.backpack);
            // Only recruits with no workplace are taken, so the store's two workers are not among
            // them.
            Unit[] recruits = sim.simData.units.Values.Where(u => u.type == Unit.Type.recruit && u.GetWorkplace() == null).Take(3).ToArray();
            recruits[0].AddEquipment(Mats.Type.bow);
            recruits[1].AddEquipment(Mats.Type.bow);
            recruits[2].AddEquipment(Mats.Type.woodenBat);
            UnitManager.instance.AddUnit(Unit.Type.veteran, camp).AddEquipment(Mats.Type.veteranArmor);
            Unit elite = UnitManager.instance.AddUnit(Unit.Type.elite, camp);
            foreach (Mats.Type m in new[] { Mats.Type.eliteArmor, Mats.Type.rifle, Mats.Type.granadeLauncher }) elite.AddEquipment(m);
            store.storage.AddMats(Mats.Type.quiver, 10);
            Point far = MapMaker.City + new Point(0, -30);
            // Twenty crawlers far from the city and then 20 damage at that spot give the kill
            // count something to hold.
            sim.horde.AddEnemy(far, Horde.EnemyType.crawler, 20);
            Scene.RunHours(0.01);
            sim.horde.InflictDamage(far, 20);
            Score(Tech.TechType.archers, Tech.TechType.meleeUnits, Tech.TechType.vetrans, Tech.TechType.veteranArmor, Tech.TechType.elites, Tech.TechType.eliteArmor,
                Tech.TechType.ultimateWarrior, Tech.TechType.backpackUnits, Tech.TechType.arrows, Tech.TechType.offensiveStoneAge);
            // Two bowmen score 0.4, a fifth each. One bat, one armoured veteran and one veteran
            // each score 0.2. The elite with its armour scores a third. The fully equipped elite
            // completes ultimateWarrior.
            Assert.Equal(0.4f, Progress(Tech.TechType.archers), 4);
            Assert.Equal(0.2f, Progress(Tech.TechType.meleeUnits), 4);
            Assert.Equal(0.2f, Progress(Tech.TechType.vetrans), 4);
            Assert.Equal(0.2f, Progress(Tech.TechType.veteranArmor), 4);
            Assert.Equal(1 / 3f, Progress(Tech.TechType.elites), 4);
            Assert.Equal(1 / 3f, Progress(Tech.TechType.eliteArmor), 4);
            Assert.Equal(1f, Progress(Tech.TechType.ultimateWarrior));
            // Two backpacks score 0.5, and ten quivers in the store score 0.5 for arrows.
            Assert.Equal(0.5f, Progress(Tech.TechType.backpackUnits), 4);
            Assert.Equal(0.5f, Progress(Tech.TechType.arrows), 4);
            // The kill objective is checked against the sim's own count over 100, not a fixed
            // value, and that count must reach at least the twenty crawlers.
            Assert.Equal(sim.simData.bugsKilled.Sum() / 100f, Progress(Tech.TechType.offensiveStoneAge), 4);
            Assert.True(sim.simData.bugsKilled.Sum() >= 20);

            // Buildings, workers, routes, rally points, the houses held; the ages count what is done.
            Building market = Game.Instant(Building.Type.marketplace, camp + new Point(0, 4));
            Building fitting = Game.Instant(Building.Type.fittingStation, camp + new Point(4, 4));
            Game.Instant(Building.Type.concreteWall, camp + new Point(0, 8));
            Game.Instant(Building.Type.concreteWall, camp + new Point(1, 8));
            Game.Instant(Building.Type.concreteTower, camp + new Point(3, 8));
            StorageBuilding port = (StorageBuilding)Game.Instant(Building.Type.port, camp + new Point(-6, 0));
            port.AddConnection((StorageBuilding)Game.Instant(Building.Type.port, camp + new Point(-6, 8)), Mats.Type.wood);
            ((StorageBuilding)Game.Instant(Building.Type.lumberCamp, camp + new Point(-10, 0))).AddConnection(port, Mats.Type.wood);
            Building farm = Game.Instant(Building.Type.farm, camp + new Point(6, -6));
            // MoreWorkers acts on the selected building, so the farm is selected for the two
            // clicks and released afterwards.
            Select.instance.selectedBuilding = farm;
            Scene.buildingMenu.MoreWorkers();
            Scene.buildingMenu.MoreWorkers();
            Select.instance.selectedBuilding = null;
            Assert.True(Game.RunUntil(() => farm.workers.Count == 2, 0.5));
            Scene.WaitForStep();
            // The market rallies to the fitting station, which rallies two tiles further on: a
            // chain that fills rallyPoint, fittingStation and chainRallyPoint.
            market.rallyPoint = fitting.point;
            fitting.rallyPoint = fitting.point + new Point(2, 2);
            Scene.buildingManager.FindHouseToLiberate(MapMaker.City, 5);
            Score(Tech.TechType.concreteWalls, Tech.TechType.navalRoutes, Tech.TechType.agriculture, Tech.TechType.employmentOffice, Tech.TechType.rallyPoint,
                Tech.TechType.fittingStation, Tech.TechType.chainRallyPoint, Tech.TechType.expand, Tech.TechType.ironAge);
            // Two walls and a tower count as three, out of twenty.
            Assert.Equal(3 / 20f, Progress(Tech.TechType.concreteWalls), 4);
            // A route between two ports counts at both ends; one from a lumber camp, at neither.
            Assert.Equal(2f, Progress(Tech.TechType.navalRoutes));
            Assert.Equal(0.5f, Progress(Tech.TechType.agriculture), 4);
            // Every worker in every building counts here, over 40.
            Assert.Equal(sim.simData.buildings.Values.Sum(b => b.workers.Count) / 40f, Progress(Tech.TechType.employmentOffice), 4);
            Assert.Equal(1f, Progress(Tech.TechType.rallyPoint));
            Assert.Equal(1f, Progress(Tech.TechType.fittingStation));
            Assert.Equal(1f, Progress(Tech.TechType.chainRallyPoint));
            // The farthest held house from the start point, over 30 tiles.
            Assert.Equal(sim.simData.houses.Values.Max(h => Point.Distance(sim.simData.startPoint, h.point)) / 30f, Progress(Tech.TechType.expand), 4);
            Assert.True(Progress(Tech.TechType.ironAge) >= 1f);

            // Vehicles: a cart at work in a depot, one free with supplies, an armed truck, a tank
            // aboard a zeppelin, a raft with a full crew.
            StorageBuilding depot = (StorageBuilding)Game.Instant(Building.Type.depot, camp + new Point(-4, -6));
            Point lot = depot.point + new Point(0, 2);
            Scene.WaitForStep();
            // This cart and its driver are meant to be taken in by the depot, while the later cart
            // stays free.
            Unit hauler = Crewed(Unit.Type.cart, lot, Unit.Type.housekeeper);
            Select.instance.selectedBuilding = depot;
            Scene.buildingMenu.MoreWorkers();
            Select.instance.selectedBuilding = null;
            // Ten tenth-hour runs are allowed for the depot to take the cart in as a worker.
            Assert.True(Game.RunUntil(() => depot.workers.Contains(hauler), 1));
            Scene.WaitForStep();
            Unit cart = Crewed(Unit.Type.cart, lot + new Point(3, 0), Unit.Type.housekeeper);
            cart.mats.AddMats(Mats.Type.quiver, 1);
            cart.mats.AddMats(Mats.Type.bandage, 1);
            // crew[1] is the second recruit passed in, so the truck carries one armed passenger.
            Crewed(Unit.Type.truck, lot + new Point(6, 0), Unit.Type.recruit, Unit.Type.recruit).crew[1].AddEquipment(Mats.Type.bow);
            Crewed(Unit.Type.zeppelin, lot + new Point(9, 0), Unit.Type.recruit, Unit.Type.tank);
            // (The raft lies on the shallow rim of the lake north-west of the city.)
            Crewed(Unit.Type.raft, MapMaker.City + new Point(-17, 14), Unit.Type.recruit, Unit.Type.recruit, Unit.Type.recruit, Unit.Type.recruit);
            // The vehicles get a fiftieth of an hour to settle before the pause in Score.
            Scene.RunHours(0.02);
            // (An item's progress is kept only while the ones before it are done: a parent is
            // scored after its children, or with them.)
            Score(Tech.TechType.cartUnits, Tech.TechType.cartWithQuiver, Tech.TechType.cartWithBandage, Tech.TechType.cartsInStorage, Tech.TechType.trucks,
                Tech.TechType.armedTruck, Tech.TechType.tanksOnZeppelins, Tech.TechType.passengersOverSea, Tech.TechType.militaryStoneAge);
            Assert.Equal(1f, Progress(Tech.TechType.cartUnits));
            Assert.Equal(1f, Progress(Tech.TechType.cartWithQuiver));
            Assert.Equal(1f, Progress(Tech.TechType.cartWithBandage));
            // Of the two carts, only the one working at the depot counts, which gives half.
            Assert.Equal(0.5f, Progress(Tech.TechType.cartsInStorage), 4);
            Assert.Equal(1f, Progress(Tech.TechType.trucks));
            Assert.Equal(1f, Progress(Tech.TechType.armedTruck));
            Assert.Equal(1f, Progress(Tech.TechType.tanksOnZeppelins));
            Assert.Equal(1f, Progress(Tech.TechType.passengersOverSea));
            // The military objective reads the sim's strength over 200.
            Assert.Equal(Sim.militaryStrength / 200f, Progress(Tech.TechType.militaryStoneAge), 4);

            // The intro's events (the cheat panel's intro): bugs at the base breach the walls, the
            // ambush ground is not clear, the first recruit gets away and the escape plays.
            GameManager.instance.cheats.intro.isOn = true;
            GameManager.instance.cheats.Intro();
            Unit first = sim.simData.units[61];
            Point escape = MapMaker.City + new Point(0, -20);
            Scene.WaitForStep();
            UnitManager.instance.SendUnits(escape, new List<Unit> { first });
            // Arrival counts once the recruit is within three tiles of the escape point.
            Assert.True(Game.RunUntil(() => Point.Distance(first.point, escape) <= 3, 0.5));
            Scene.WaitForStep();
            // These crawlers are seventeen tiles east of the city, beside the base point the intro
            // uses.
            sim.horde.AddEnemy(MapMaker.City + new Point(17, 0), Horde.EnemyType.crawler, 20);
            Scene.RunHours(0.01);
            // The flags are set directly so that these items count as open when they are scored
            // again.
            foreach (Tech.TechType t in new[] { Tech.TechType.introAmbushOnRoadKill, Tech.TechType.introWallsBreached, Tech.TechType.introEscape }) sim.simData.tech[(int)t] = true;
            Score(Tech.TechType.introAmbushOnRoadKill, Tech.TechType.introWallsBreached, Tech.TechType.introEscape);
            Assert.Equal(0f, Progress(Tech.TechType.introAmbushOnRoadKill));
            Assert.Equal(1f, Progress(Tech.TechType.introWallsBreached));
            Assert.Equal(1f, Progress(Tech.TechType.introEscape));
            Assert.True(Scene.cutscenes.enabled);
        }

        [Fact]
        public void TheIntroRunsItsScriptedEventsAndItsWinCutsceneOpensTheStartScreen()
        {
            Game.Boot();
            Scene.PlayIntro();
            Sim sim = SimManager.instance.sim;
            Assert.True(sim.simData.isIntro);
            // The count is kept so that exactly one new attack can be checked later.
            int attacks = sim.simData.bugAttacks.Count;
            // A recruit goes to the base point (a right click on the ground).
            Point basePoint = MapMaker.City + new Point(16, 0);
            Unit recruit = sim.simData.units.Values.First(u => u.type == Unit.Type.recruit);
            Game.Seconds(2);
            recruit.MoveTo(basePoint, ActionMoveTo.MovePriority.high);
            // At most 40 runs of 0.02 hours, 0.8 hours in all, stopping as soon as the objective
            // is done.
            for (int i = 0; i < 40 && Progress(Tech.TechType.introGetToBase) < 1f; i++) Scene.RunHours(0.02);
            Assert.Equal(1f, Progress(Tech.TechType.introGetToBase));
            Game.Seconds(2);
            // In the intro every follow-up unlocks by itself: the attack, then the wait.
            Assert.Equal(1f, Progress(Tech.TechType.introAttackCrawlers1));
            Assert.Equal(attacks + 1, sim.simData.bugAttacks.Count);
            Assert.True(sim.simData.bugAttacks.Last().timeToRelocate > 999000f);
            Assert.True(Unlocked(Tech.TechType.introDefeat));
            Assert.Equal(0f, Progress(Tech.TechType.introDefeat));
            Assert.True(Unlocked(Tech.TechType.introWait0));
            // A value strictly between 0 and 1 shows the wait has started but not ended.
            Assert.InRange(Progress(Tech.TechType.introWait0), 0.001f, 0.99f);
            Assert.Contains(Tech.instance.GetTech(Tech.TechType.introWait0), Tech.instance.ActiveObjectives());

            // The wait runs out (sooner at the fast speed); the giant and the ambush come.
            Scene.timeMenu.ClickTimeSpeed(3);
            // Up to eighty seconds at speed 3, stopping when the ambush objective completes. The
            // speed then goes back to 1.
            for (int i = 0; i < 80 && Progress(Tech.TechType.introAmbushOnRoad) < 1f; i++) Game.Seconds(1);
            Scene.timeMenu.ClickTimeSpeed(1);
            Assert.Equal(1f, Progress(Tech.TechType.introSpawnGiant));
            // Assert.Single returns the one giant, which is kept so that it can be hurt below.
            Giant giant = Assert.Single(sim.simData.giants);
            Assert.Equal(1f, Progress(Tech.TechType.introAmbushOnRoad));
            Assert.True(Unlocked(Tech.TechType.introWin));
            Assert.Equal(0f, Progress(Tech.TechType.introWin));

            // The giant falls: the win cutscene plays and pauses the game, then the start screen.
            Scene.WaitForStep();
            // Damage of its health plus one leaves the giant below zero, whatever its health is.
            giant.Hurt(giant.Health() + 1f);
            Game.Seconds(3);
            Assert.Equal(1f, Progress(Tech.TechType.introWin));
            Assert.True(Scene.cutscenes.enabled);
            Assert.True(Scene.cutscenes.panel.activeSelf);
            Assert.Equal(SimManager.GameSpeed.pause, SimManager.instance.gameSpeed);
            Assert.True(Sound.instance.audioClipSource.isPlaying);
            Assert.False(Music.instance.audioSource.isPlaying);
            // Seven more seconds, 28 frames, carry the cutscene through to the start screen.
            Game.Seconds(7);
            Assert.False(Scene.cutscenes.enabled);
            Assert.False(Sound.instance.audioClipSource.isPlaying);
            Assert.Null(SimManager.instance.sim);
            Assert.Equal(GameManager.GameView.menu, GameManager.instance.gameView);
            Assert.True(UI.instance.startGame.activeSelf);
            // On this path the game leaves the menu at normal speed. The defeat path below leaves
            // it paused.
            Assert.Equal(SimManager.GameSpeed.normal, SimManager.instance.gameSpeed);
        }

        [Fact]
        public void WhenEveryoneIsDeadTheIntroEndsInTheGameOverCutsceneAndTheMenu()
        {
            Game.Boot();
            Scene.PlayIntro();
            Sim sim = SimManager.instance.sim;
            GameManager.instance.enableCheats = true;
            // Cheats are enabled first; without that, P does not open the panel, as the cheat
            // panel fact shows.
            OpenCheats();
            Game.Seconds(2);
            Assert.False(Unlocked(Tech.TechType.introDefeat));

            // Everyone dies (the cheat on all people selected): the defeat, next in line, unlocks
            // itself and its cutscene follows.
            Scene.WaitForStep();
            // Kill acts on the selection, so only units whose blueprint marks them as people are
            // selected.
            Select.instance.selectedUnits.AddRange(sim.simData.units.Values.Where(u => u.GetBlueprint().isPerson));
            Cheats.instance.Kill();
            Select.instance.selectedUnits.Clear();
            UI.instance.cheats.SetActive(false);
            // At most twenty seconds are waited for the defeat cutscene to start.
            for (int i = 0; i < 20 && !Scene.cutscenes.enabled; i++) Game.Seconds(1);
            Assert.Equal(1f, Progress(Tech.TechType.introDefeat));
            Assert.True(Scene.cutscenes.enabled);
            Game.Seconds(7);
            Assert.False(Scene.cutscenes.enabled);
            Assert.Null(SimManager.instance.sim);
            Assert.Equal(GameManager.GameView.menu, GameManager.instance.gameView);
            Assert.True(UI.instance.mainMenu.gameObject.activeSelf);
            // Unlike the win path, the defeat leaves the menu paused.
            Assert.Equal(SimManager.GameSpeed.pause, SimManager.instance.gameSpeed);
        }

        [Fact]
        public void TheMothersEndCutsceneRunsIntoTheGameFinishedScreenWithTheStats()
        {
            Sim sim = Game.Landed();
            // The mother's end, then the game finished one.
            Cutscenes.instance.PlayCutscene("cutscene4");
            Assert.Equal(SimManager.GameSpeed.pause, SimManager.instance.gameSpeed);
            Assert.False(Music.instance.audioSource.isPlaying);
            Game.Seconds(7);
            Assert.True(Scene.cutscenes.enabled);
            // After seven seconds the text shows cutscene3's first line, so cutscene4 has passed
            // on to it.
            Assert.Equal("cutscene3_text0", Scene.cutscenes.text.text);
            Assert.False(Scene.cutscenes.gameFinished.activeSelf);
            Game.Seconds(7);
            // The music comes back a little after the cutscene.
            Assert.True(Music.instance.audioSource.isPlaying);
            Assert.False(Scene.cutscenes.enabled);
            Assert.True(Scene.cutscenes.gameFinished.activeSelf);
            Stats stats = Scene.cutscenes.gameFinished.GetComponentsInChildren<Stats>(true)[0];
            // The kill count is floored the same way the stats panel shows it.
            Assert.StartsWith("Bugs killed: " + Mathf.FloorToInt(sim.simData.bugsKilled.Sum()) + " (crawlers ", stats.text.text);
            Assert.StartsWith("Time played: 00:", stats.text2.text);
            Assert.Equal(SimManager.GameSpeed.normal, SimManager.instance.gameSpeed);

            // Escape held as a cutscene runs out ends it once.
            int errors = Debug.errors.Count;
            Cutscenes.instance.PlayCutscene("cutscene3");
            // A single five-second frame brings the cutscene near its end. Escape is then held
            // across one 1.5-second frame.
            Scene.Frame(5f);
            Input.heldKeys.Add(KeyCode.Escape);
            Scene.Frame(1.5f);
            Input.heldKeys.Remove(KeyCode.Escape);
            Assert.False(Scene.cutscenes.enabled);
            // No new error shows that the end ran only once.
            Assert.Equal(errors, Debug.errors.Count);

            // The message is added before the call, so Dispose will not fail the fact on it.
            expectedErrors.Add("no such cutscene no such one");
            Cutscenes.instance.PlayCutscene("no such one");
            Assert.Contains(Debug.errors, e => e.Contains("no such cutscene no such one"));
            Assert.False(Scene.cutscenes.enabled);
        }

        /// <summary>
        /// P is held for one frame and released in the next: a single press.
        /// </summary>
        static void OpenCheats()
        {
            Input.heldKeys.Add(KeyCode.P);
            Scene.Frame();
            Input.heldKeys.Remove(KeyCode.P);
            Scene.Frame();
        }

        [Fact]
        public void TheCheatsPanelOpensWithPOnlyWhenCheatsAreOnAndEachCheatActs()
        {
            Sim sim = Game.Landed();
            GameManager.instance.enableCheats = false;
            // With cheats off, the press leaves the panel shut.
            OpenCheats();
            Assert.False(UI.instance.cheats.activeSelf);
            GameManager.instance.enableCheats = true;
            OpenCheats();
            Assert.True(UI.instance.cheats.activeSelf);
            Cheats cheats = Cheats.instance;
            Assert.NotNull(cheats);
            // The ground view over the city.
            Ground.instance.JumpCamera(MapMaker.City);
            Scene.Frame();
            Scene.Frame();

            // No bugs near any house yet: a moving attack has nowhere to start from.
            Scene.WaitForStep();
            int attacks = sim.simData.bugAttacks.Count;
            cheats.BugAttackMoving();
            // With no bugs by a house, the count stays the same.
            Assert.Equal(attacks, sim.simData.bugAttacks.Count);

            // Counted in the queue the sim takes new units from: a house may add one of its own.
            int queued = sim.unitsToAdd.Count;
            // 5.7 on the slider adds five units; the fraction is dropped.
            cheats.slider.value = 5.7f;
            cheats.AddUnits();
            // The slice is taken at once, before any frame, so it holds only the cheat's units.
            Unit[] added = sim.unitsToAdd.Skip(queued).ToArray();
            Game.Seconds(2);
            Assert.Equal(5, added.Length);
            // Two seconds later, each queued unit is in the sim's unit table.
            Assert.All(added, u => Assert.True(sim.simData.units.ContainsKey(u.ID)));

            Point center = Ground.instance.groundCam.ScreenCenter();
            float bugs = sim.horde.NumOfEnemies(center, Horde.EnemyType.crawler);
            // SpawnBugs uses the crawler amount from spawnAmounts; the count near the screen
            // centre must rise.
            cheats.spawnAmounts[(int)Horde.EnemyType.crawler] = 30;
            cheats.SpawnBugs();
            // And bugs in the city, for a moving attack to start from one of its houses.
            sim.horde.AddEnemy(MapMaker.City, Horde.EnemyType.crawler, 30);
            Game.Seconds(2);
            Assert.True(sim.horde.NumOfEnemies(center, Horde.EnemyType.crawler) > bugs);

            attacks = sim.simData.bugAttacks.Count;
            cheats.BugAttackStationary();
            cheats.BugAttackMoving();
            // Each cheat adds one attack, and the moving one records where it came from.
            Assert.Equal(attacks + 2, sim.simData.bugAttacks.Count);
            Assert.NotNull(sim.simData.bugAttacks.Last().moveFrom);

            System.DateTime date = sim.simData.dateTime;
            cheats.Plus1Hour();
            Assert.Equal(date.AddHours(1), sim.simData.dateTime);

            // Objectives: the open one is finished, a picked one and the ones before it unlocked.
            Tech.instance.GetTech(Tech.TechType.destroyHive).Unlock();
            // advanceTo names the item to advance to; CheatObjectives finishes the open objective
            // and unlocks the chain up to killMother.
            cheats.advanceTo = Tech.TechType.cutsceneMotherDefeat;
            cheats.CheatObjectives();
            Assert.Equal(1f, Progress(Tech.TechType.destroyHive));
            Assert.True(Unlocked(Tech.TechType.killMother));
            Assert.Equal(1f, Progress(Tech.TechType.killMother));
            // detonateNuke is still locked until UnlockAllTech opens the whole tree.
            Assert.False(Unlocked(Tech.TechType.detonateNuke));
            cheats.UnlockAllTech();
            Assert.True(Unlocked(Tech.TechType.detonateNuke));
            Assert.True(sim.simData.allTechUnlocked);

            cheats.intro.isOn = true;
            cheats.Intro();
            // Turning the intro on marks the game as an intro, clears the all-tech flag and leaves
            // introGetToBase locked while radar stays open.
            Assert.True(sim.simData.isIntro);
            Assert.False(Unlocked(Tech.TechType.introGetToBase));
            Assert.True(Unlocked(Tech.TechType.radar));
            Assert.False(sim.simData.allTechUnlocked);
            cheats.intro.isOn = false;
            cheats.Intro();
            Assert.False(sim.simData.isIntro);
            // Turning it off again restores the all-tech flag.
            Assert.True(sim.simData.allTechUnlocked);
            Assert.DoesNotContain(Debug.errors, e => e.Contains("Cheats"));
        }

        [Fact]
        public void KillHarmsTheSelectedUnitsAndBuildingAndFillStorageFillsTheSelectedStorage()
        {
            Sim sim = Game.Landed();
            Building camp = Scene.Build(Building.Type.smallCamp, MapMaker.City + new Point(8, 0));
            // One hour is enough for the camp to finish building and open.
            Scene.RunHours(1);
            Assert.Equal(Building.Status.open, camp.status);
            GameManager.instance.enableCheats = true;
            OpenCheats();
            Scene.WaitForStep();

            Select.instance.selectedBuilding = camp;
            Cheats.instance.FillStorage();
            StorageBuilding storage = (StorageBuilding)camp;
            // The loop starts at type 1 and checks only the enabled types; each must have no free
            // room left.
            for (int i = 1; i < MatManager.NumOfMatTypes(); i++)
            {
                if (storage.storage.enabled[i])
                {
                    Assert.Equal(0, storage.storage.NumOfMats(i, MatContainer.MatAmountParam.freeStorage));
                }
            }

            Unit unit = sim.simData.units.Values.First(u => u.GetBlueprint().isPerson);
            Select.instance.selectedUnits.Add(unit);
            int destroyed = sim.simData.buildingsDestroyed;
            // Kill acts on both the selected unit and the selected building in one call.
            Cheats.instance.Kill();
            Assert.True(unit.Health() <= 0f);
            Assert.Equal(0f, camp.Health());
            // A killed building drops back to construction at zero health and is counted as
            // destroyed.
            Assert.Equal(Building.Status.construction, camp.status);
            Assert.Equal(destroyed + 1, sim.simData.buildingsDestroyed);
        }

        [Fact]
        public void WithoutSteamTheIntegrationTakesItsFailurePathAndDoesNothing()
        {
            Game.Landed();
            SteamIntegration steam = SteamIntegration.instance;
            Assert.Equal(Localize.Translate("noSteam"), steam.nameText.text);
            // No Steam client runs here, so the calls below take the failure path.
            Assert.False(Steamworks.SteamClient.IsValid);
            steam.AddBugsKilled(2000);
            Scene.RunHours(0.01);
            // The kills are queued in bugskilledAdd, which must reach at least the 2000 given.
            Assert.True(steam.bugskilledAdd >= 2000);
            Assert.False(steam.AchievementUnlocked("ACH_TEST"));
            steam.UnlockAchievement("ACH_TEST");
            steam.ClearAchievement("ACH_TEST");
            steam.testAch = "ACH_TEST";
            steam.Test();
            steam.TestUnlock();
            steam.TestClear();
            // Unlock, clear and the test calls all leave the achievement locked.
            Assert.False(steam.AchievementUnlocked("ACH_TEST"));
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port. It is read and the listener
            // stopped so that HttpListener can take it.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Answers one request with the status; gives back method, content type and body.</summary>
        static Task<string[]> Answer(HttpListener listener, int status)
        {
            // GetContext blocks until a request comes, so it runs on a pool thread while the
            // caller keeps running frames.
            return Task.Run(() =>
            {
                HttpListenerContext ctx = listener.GetContext();
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                string[] got = { ctx.Request.HttpMethod, ctx.Request.ContentType, body };
                ctx.Response.StatusCode = status;
                // Closing the response sends the chosen status back to the game.
                ctx.Response.Close();
                return got;
            });
        }

        [Fact]
        public void FeedbackRefusesAnEmptyMessagePostsOneAndTellsWhenPostingFails()
        {
            Game.Boot();
            UI.instance.gameMenu.SetActive(true);
            Feedback feedback = UI.instance.gameMenu.GetComponentsInChildren<Feedback>(true)[0];
            feedback.inputField.text = "";
            feedback.SendFeedback();
            // An empty message is not sent; the placeholder asks for text instead.
            Assert.Equal("Please write your message here. Thank you...", feedback.placeholder.text);

            string url = "http://127.0.0.1:" + FreePort() + "/hook/";
            // The private webhook field is pointed at the local listener through reflection.
            typeof(Feedback).GetField("webhook_link", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(feedback, url);
            using HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // The listener answers 204, a success with no body.
            Task<string[]> got = Answer(listener, 204);
            // The quote marks and the newline check the JSON escaping: the expected body shows
            // them escaped.
            feedback.inputField.text = "Bugs \"everywhere\"\nsend help";
            feedback.SendFeedback();
            Scene.Frame();
            // At most ten seconds are waited for the request to arrive.
            Assert.True(got.Wait(10000));
            Assert.Equal(new[] { "POST", "application/json", "{\"content\":\"Bugs \\\"everywhere\\\"\\nsend help\"}" }, got.Result);
            Assert.Equal("Feedback sent successfully. Thank you...", feedback.placeholder.text);
            // A successful send clears the input.
            Assert.Equal("", feedback.inputField.text);

            int errors = Debug.errors.Count;
            // A 500 answer must show the failure text and log an error that contains the code.
            got = Answer(listener, 500);
            feedback.inputField.text = "again";
            feedback.SendFeedback();
            Scene.Frame();
            Assert.True(got.Wait(10000));
            Assert.Equal("Failed to send message! Please try again or go to discord page...", feedback.placeholder.text);
            Assert.Contains(Debug.errors, e => e.Contains("500"));
            // With the listener stopped, the third send finds no one at the address and fails.
            listener.Stop();

            feedback.inputField.text = "nobody listens";
            feedback.SendFeedback();
            Scene.Frame();
            Assert.Equal("Failed to send message! Please try again or go to discord page...", feedback.placeholder.text);
            Assert.Equal("", feedback.inputField.text);
            // The two failed sends each logged their error, as the code does.
            Assert.Equal(errors + 2, Debug.errors.Count);
            // Both failures are added to expectedErrors so that Dispose accepts them.
            expectedErrors.AddRange(Debug.errors.Skip(errors));
        }

        [Fact]
        public void TheDemoGatesHoldTheFullGameBackAndDemoCompletedBelongsToTheDemoOnly()
        {
            Sim sim = Game.Landed();
            Tech tech = Tech.instance;
            Assert.False(GameManager.instance.isDemo);
            // A free game has every tech; these two are taken back to try them.
            sim.simData.tech[(int)Tech.TechType.demoCompleted] = false;
            sim.simData.tech[(int)Tech.TechType.ironAge] = false;
            tech.UnlockTech(Tech.TechType.demoCompleted);
            // Outside the demo, demoCompleted refuses to unlock and stays hidden.
            Assert.False(Unlocked(Tech.TechType.demoCompleted));
            tech.Show();
            Assert.False(tech.GetTech(Tech.TechType.demoCompleted).gameObject.activeSelf);
            Assert.True(tech.GetTech(Tech.TechType.wastePlant).gameObject.activeSelf);

            GameManager.instance.isDemo = true;
            tech.UnlockTech(Tech.TechType.ironAge);
            // In the demo, ironAge is refused and demoCompleted is accepted.
            Assert.False(Unlocked(Tech.TechType.ironAge));
            tech.UnlockTech(Tech.TechType.demoCompleted);
            Assert.True(Unlocked(Tech.TechType.demoCompleted));
            tech.Show();
            Assert.True(tech.GetTech(Tech.TechType.demoCompleted).gameObject.activeSelf);
            Assert.True(tech.GetTech(Tech.TechType.lumberCamp).gameObject.activeSelf);
            Assert.False(tech.GetTech(Tech.TechType.ironAge).gameObject.activeSelf);
            Assert.False(tech.GetTech(Tech.TechType.wastePlant).gameObject.activeSelf);

            // Routes from a depot only; Exit shows the demo's exit panel instead of quitting.
            StorageBuilding camp = (StorageBuilding)Scene.Build(Building.Type.smallCamp, MapMaker.City + new Point(8, 0));
            RoutePlanner.instance.StartRoutePlanning(camp, new System.Collections.Generic.List<Mats.Type> { Mats.Type.wood });
            // In the demo a route from a small camp is refused, so the planner stays off.
            Assert.False(RoutePlanner.instance.enabled);
            MainMenu menu = UI.instance.mainMenu;
            // demoExit is hidden first, so that ExitGame is what shows it.
            menu.demoExit.SetActive(false);
            menu.ExitGame();
            Assert.True(menu.demoExit.activeSelf);
            GameManager.instance.isDemo = false;
            RoutePlanner.instance.StartRoutePlanning(camp, new System.Collections.Generic.List<Mats.Type> { Mats.Type.wood });
            Assert.True(RoutePlanner.instance.enabled);
            RoutePlanner.instance.CancelRoutePlanning();

            // The demo build starts as one: its version says so and it offers only the demo's buildings.
            Game.Boot(demo: true);
            Assert.Equal("exampledemo", GameManager.instance.versionText.text);
            // Every subcategory is searched, inactive items included, for the types on offer.
            Building.Type[] offered = Scene.construction.subCategories.SelectMany(c => c.GetComponentsInChildren<ConstructItem>(true)).Select(i => i.buildingType).ToArray();
            Assert.Contains(Building.Type.palisade, offered);
            Assert.DoesNotContain(Building.Type.concreteWall, offered);
        }

        [Fact]
        public void ReloadingTheMapDataWritesEarthBytesAndTheMasksFromTheTexture()
        {
            Game.Boot();
            // A unique temporary folder keeps the written files apart from the repository's own.
            string dir = Path.Combine(Path.GetTempPath(), "tech-map-" + System.Guid.NewGuid().ToString("N"));
            string dataPath = Application.dataPath;
            // dataPath is pointed at Assets inside the folder: the files land in data and
            // TestImages beside it, and the finally block restores the path.
            Application.dataPath = Path.Combine(dir, "Assets");
            try
            {
                Grid grid = Grid.instance;
                byte[] tiles = MapMaker.Tiles();
                // Point filtering keeps each pixel's colour exact, without blending.
                Texture2D map = new Texture2D(MapMaker.Width, MapMaker.Height) { filterMode = FilterMode.Point };
                for (int z = 0; z < MapMaker.Height; z++)
                {
                    for (int x = 0; x < MapMaker.Width; x++)
                    {
                        // The painted map has trees where the data has forest: the reload finds the forests.
                        byte b = tiles[z * MapMaker.Width + x];
                        if (b == (byte)Biome.BiomeType.forest) b = (byte)Biome.BiomeType.tree;
                        // The pixel takes the colour of the biome whose load byte matches. First
                        // throws if no biome has that byte.
                        map.SetPixel(x, z, grid.biomes.First(bi => bi.loadDataByte == b).dataColor);
                    }
                }
                grid.earthMap = map;
                grid.reloadMapData = true;
                grid.Init();
                Game.Seconds(2);
                // Boot made the repository root the current directory, so this compares the
                // rebuilt file with the stored one.
                Assert.Equal(File.ReadAllBytes("data/Earth.bytes"), File.ReadAllBytes(Path.Combine(dir, "data", "Earth.bytes")));
                // The grid reads the rebuilt map with every tile in its place.
                Assert.Equal(tiles, Enumerable.Range(0, tiles.Length).Select(i => grid.GetTileByte(i % MapMaker.Width, i / MapMaker.Width)));
                foreach (string f in new[] { "maskRGB0", "maskRGB1", "maskRGB2", "maskWater" })
                {
                    Assert.True(new FileInfo(Path.Combine(dir, "TestImages", "Earth.bytes" + f + ".png")).Length > 0);
                }

                // A colour no biome has: the masks are written, the data file is not.
                File.Delete(Path.Combine(dir, "data", "Earth.bytes"));
                // This colour belongs to no biome, so the rebuild finds a tile it cannot place.
                map.SetPixel(3, 3, new Color(0.3f, 0.7f, 0.1f));
                grid.Init();
                Game.Seconds(2);
                Assert.False(File.Exists(Path.Combine(dir, "data", "Earth.bytes")));
                Assert.True(File.Exists(Path.Combine(dir, "TestImages", "Earth.bytesmaskWater.png")));
            }
            finally
            {
                Application.dataPath = dataPath;
                // The folder and everything written into it are deleted, whether the checks passed
                // or not.
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// A single press, held for one frame and released in the next.
        /// </summary>
        static void Press(KeyCode key)
        {
            Input.heldKeys.Add(key);
            Scene.Frame();
            Input.heldKeys.Remove(key);
            Scene.Frame();
        }

        [Fact]
        public void TheGroundViewShowsItsHintsSkullsRoutesAndDebugInfo()
        {
            Sim sim = Game.Landed();
            Ground.instance.JumpCamera(MapMaker.City);
            Game.Seconds(3);
            Assert.Equal(GameManager.GameView.ground, GameManager.instance.gameView);

            // Control hints: the ground's, then those for one selected unit.
            ControlsHints hints = UI.instance.gameUI.GetComponentsInChildren<ControlsHints>(true)[0];
            Assert.True(hints.content.activeSelf);
            Assert.Equal(hints.grounds, hints.all.Where(h => h.activeSelf));
            Select.instance.selectedUnits.Add(sim.simData.units.Values.First());
            Game.Seconds(1);
            Assert.Equal(hints.groundsSelected, hints.all.Where(h => h.activeSelf));
            Select.instance.selectedUnits.Clear();

            // A bug attack far off screen, among many bugs, gets a skull at the screen's edge.
            Danger danger = UI.instance.groundMenu.GetComponentsInChildren<Danger>(true)[0];
            Point far = MapMaker.City + new Point(48, 4);
            Scene.WaitForStep();
            // Eight groups of five crawlers, 40 in all, along a diagonal with z alternating by one
            // tile.
            for (int i = 0; i < 8; i++) sim.horde.AddEnemy(far + new Point(i, i % 2), Horde.EnemyType.crawler, 5);
            Game.Seconds(2);
            sim.horde.AttackStationary(far);
            // The new attack is the last entry; its index picks the skull and image to check.
            int index = sim.simData.bugAttacks.Count - 1;
            Game.Seconds(1);
            // The skulls move only in a frame in which the sim is idle.
            for (int i = 0; i < 10 && !danger.skulls[index].gameObject.activeSelf; i++)
            {
                Scene.WaitForStep();
                Scene.Frame();
            }
            Assert.True(danger.skulls[index].gameObject.activeSelf);
            // The alpha is copied from the image itself, so only the orange colour is compared;
            // the alpha is checked in the next line.
            Assert.Equal(new Color(1, 0.44f, 0, danger.imgs[index].color.a), danger.imgs[index].color);
            Assert.InRange(danger.imgs[index].color.a, 0.15f, 0.65f);
            // Its click jumps the camera to the attack: the view moves by the jump and stays there.
            GroundCamera cam = Ground.instance.groundCam;
            // The camera's offset to its target is kept so that the jump can be shown to move both
            // together.
            Vector3 view = cam.camTarget.position - cam.transform.position;
            danger.ClickSkull(index);
            Game.Seconds(1);
            Assert.Equal(Grid.PointToVec3(sim.simData.bugAttacks[index].point), cam.transform.position);
            Assert.True(Vector3.Distance(view, cam.camTarget.position - cam.transform.position) < 0.01f);

            // The routes overlay: a plotted route gets an arrow; a refresh returns the arrows to the pool.
            LongArrows arrows = LongArrows.instance;
            arrows.PlotLongRoute(MapMaker.City, MapMaker.City + new Point(10, 0), new System.Collections.Generic.List<Mats.Type> { Mats.Type.wood }, null);
            Scene.Frame();
            // The plotted route makes one arrow and one child under the master transform.
            Assert.Single(arrows.arrows);
            Assert.Equal(1, arrows.master.childCount);
            Overlays.instance.RefreshRoutesOverlay();
            // The refresh returns the arrows to the pool; the next frame draws the route again.
            Assert.Empty(arrows.arrows);
            Assert.Equal(0, arrows.master.childCount);
            Scene.Frame();
            Assert.Single(arrows.arrows);
            byte routes = RoutesOverlayButton.isOn;
            Press(Settings.instance.gameSettings.keyRoutes);
            // The routes key steps through three states, wrapping to 0 after 2.
            Assert.Equal((routes + 1) % 3, RoutesOverlayButton.isOn);

            // Debug info: O shows it, with the frame rate and the sim's step time.
            Press(KeyCode.O);
            Assert.True(UI.instance.debugInfo.activeSelf);
            // 1.5 seconds give the debug text time to show the frame rate.
            Game.Seconds(1.5f);
            Assert.StartsWith("FPS:", DebugInfo.instance.textFPS.text);
        }

        [Fact]
        public void EscapeGoesToThePanelThatTakesItThenOpensTheGameMenu()
        {
            Sim sim = Game.Landed();
            // The tech panel is shut first, as Game.ToGround does.
            Tech.instance.techPanel.SetActive(false);
            Ground.instance.JumpCamera(MapMaker.City);
            Game.Seconds(1);
            // The unit panel takes Escape: it lets its units go, and the game menu stays shut.
            Select.instance.SelectOneUnit(sim.simData.units.Values.First());
            Press(KeyCode.Escape);
            Assert.Empty(Select.instance.selectedUnits);
            Assert.False(UI.instance.gameMenu.activeSelf);
            // The next Escape, which no panel takes, opens the game menu.
            Press(KeyCode.Escape);
            Assert.True(UI.instance.gameMenu.activeSelf);
        }

        [Fact]
        public void HelpShowsTheChosenEntryWithItsVideo()
        {
            Game.Landed();
            Help help = Help.instance;
            // The construction entry opens with its video and highlights the second item line.
            help.ShowHelp("construction");
            Assert.True(help.gameObject.activeSelf);
            Assert.True(help.videoPlayer.gameObject.activeSelf);
            Assert.True(help.videoPlayer.isPlaying);
            Assert.Equal("help_construction_1", help.contentText1.text);
            Assert.Equal(help.colorOn, help.helpItemLines[1].underBox.color);
            Assert.Equal(help.colorOff, help.helpItemLines[0].underBox.color);
            // Clicking the first line shows the start entry, which has no video.
            help.helpItemLines[0].Click();
            Assert.False(help.videoPlayer.gameObject.activeSelf);
            Assert.Equal("help_start_2", help.contentText2.text);
            // The expected message is added before the call, so Dispose accepts the error it logs.
            expectedErrors.Add("missing help nothing");
            help.ShowHelp("nothing");
            Assert.Contains(Debug.errors, e => e.Contains("missing help nothing"));
        }
    }
}
