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
    public class UnitJobsTests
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
            Assert.Empty(Debug.errors);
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
            Assert.Empty(Debug.errors);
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
            Assert.Empty(Debug.errors);
        }
    }
}
