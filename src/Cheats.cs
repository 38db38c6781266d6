/*
 * Debug cheat panel driven by UI toggles, a dropdown and a slider. While the left mouse button is
 * held over the ground and no sim step runs, Update sprays either the dropdown's chosen unit
 * through AddUnit or the toggled bug types through the horde. The other public methods are button
 * handlers that act directly on the running sim's shared data: they spawn units, bugs and giants,
 * fill storage, rewrite tech flags, damage the selection and advance the clock. Intro and
 * UnlockAllTech rebuild the construction menu after changing tech.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Brinetor
{
    public class Cheats : MonoBehaviour
    {
        /// <summary>
        /// Set in Start, so it stays null for anything that reads it before this component's first
        /// frame.
        /// </summary>
        public static Cheats instance;

        /// <summary>
        /// Minimum world distance the cursor must move between two sprayed units. With 0.3, holding
        /// the mouse still yields one unit, and a sweep of 3 units yields about ten.
        /// </summary>
        public float spread = 0.3f;
        /// <summary>
        /// Multiplier on the per-second bug spray rates in spawnAmounts.
        /// </summary>
        public float bugSpawnRate = 1.0f;

        public Toggle instaBuild;
        public Toggle intro;
        public TMP_Dropdown addUnitDropdown;
        public Toggle sprayUnits;
        public Toggle sprayBugs;
        /// <summary>
        /// Indexed alongside spawnAmounts and Horde.EnemyType, so it needs at least as many entries
        /// as spawnAmounts.
        /// </summary>
        public Toggle[] sprayBugsTogles;
        /// <summary>
        /// Target tech for AdvanceTo; its zero value makes CheatObjectives skip advancing.
        /// </summary>
        [EnumGrid(3)]
        public Tech.TechType advanceTo;
        public GameObject testBug;

        public UnityEngine.UI.Slider slider;
        public TextMeshProUGUI sliderText;
        /// <summary>
        /// Last unit count read from the slider by AddUnits.
        /// </summary>
        public int numOfUnits;

        //equipment
        public Toggle toggleBackpack;
        public Toggle toggleBat;
        public Toggle toggleWarhammer;
        public Toggle toggleShockBaton;
        public Toggle toggleBow;
        public Toggle toggleRifle;
        public Toggle toggleGranadeLauncher;
        public Toggle toggleVetarmor;
        public Toggle toggleElitearmor;

        /// <summary>
        /// World position of the last sprayed unit, compared with the cursor to space out spraying.
        /// </summary>
        Vector3 lastSpray = Vector3.zero;

        /// <summary>
        /// Amount per enemy type, indexed by the enum value. SpawnBugs adds each amount as is,
        /// while spraying treats it as a per-second rate scaled by frame time.
        /// </summary>
        public float[] spawnAmounts;

        void Start()
        {
            instance = this;
        }

        // Update is called once per frame
        void Update()
        {
            // Cheats never change the sim while a step is in progress.
            if (SimManager.instance.SimIsRunning()) return;

            // Clicks on the panel itself must not spray onto the ground behind it.
            if (MouseOverUI.IsMouseOverUI()) return;

            if (Input.GetMouseButton(0))
            {
                // point is the grid cell used for spawning; mousePoint is the exact world position
                // used for spacing and as the move target.
                Point point = Ground.instance.groundCam.GetMousePoint();
                Vector3 mousePoint = Ground.instance.groundCam.GetMouseVector();

                if (sprayUnits.isOn)
                {
                    if (Vector3.Distance(mousePoint, lastSpray) > spread)
                    {
                        lastSpray = mousePoint;

                        // The sprayed unit walks to the exact cursor position at low priority.
                        // Giants come back as null and get no order.
                        Unit unit = AddUnit(point);
                        if (unit != null)
                            unit.MoveTo(mousePoint.x, mousePoint.z,
                                ActionMoveTo.MovePriority.low, null, true);
                    }
                }

                if (sprayBugs.isOn)
                {
                    // Each toggled type adds spawnAmounts[i] * deltaTime * bugSpawnRate per frame.
                    // An amount of 10 at rate 1 and 60 frames a second adds about 0.17 per frame,
                    // or 10 per second of holding.
                    for (int i = 0; i < spawnAmounts.Length; i++)
                    {
                        if (sprayBugsTogles[i].isOn)
                            SimManager.instance.sim.horde.AddEnemy(point,
                                (Horde.EnemyType)i, spawnAmounts[i] * Time.deltaTime * bugSpawnRate);
                    }
                }
            }
        }

        public void SliderChanged()
        {
            // The label shows the slider value floored, matching the count AddUnits uses.
            sliderText.text = Mathf.FloorToInt(slider.value).ToString();
        }

        public void AddUnits()
        {
            Point point = Ground.instance.groundCam.ScreenCenter();

            numOfUnits = Mathf.FloorToInt(slider.value);
            for (int i = 0; i < numOfUnits; i++)
            {
                // Integer division sets the argument to RandomPoint: 25 units give 2, and fewer
                // than 10 give 0.
                Point position = point + SimRandom.RandomPoint(numOfUnits / 10);
                AddUnit(position);
            }
            // Logs the sim's total unit count, not only the units just added.
            print(string.Format("Units: {0}", SimManager.instance.sim.simData.units.Count));
        }

        /// <summary>
        /// Maps the dropdown index to a spawn. 0 is a housekeeper, 1 to 3 are equipped soldiers, 4,
        /// 6, 8, 9 and 10 are a vehicle with one crew member boarded, 5, 7 and 11 are a vehicle
        /// alone, and 12 to 14 are a giant. Returns the unit or vehicle made. Returns null for
        /// giants, unknown indexes or a failed spawn, because no later check matches the same
        /// index.
        /// </summary>
        Unit AddUnit(Point point)
        {
            if (addUnitDropdown.value == 0)
            {
                // Only the housekeeper gets the spawn point as its third argument; every other
                // type passes null.
                Unit unit = UnitManager.instance.AddUnit(Unit.Type.housekeeper, point, point);
                if (unit != null)
                {
                    Equip(unit);
                    return unit;
                }
            }

            if (addUnitDropdown.value == 1)
            {
                Unit unit = UnitManager.instance.AddUnit(Unit.Type.recruit, point, null);
                if (unit != null)
                {
                    Equip(unit);
                    return unit;
                }
            }

            if (addUnitDropdown.value == 2)
            {
                Unit unit = UnitManager.instance.AddUnit(Unit.Type.veteran, point, null);
                if (unit != null)
                {
                    Equip(unit);
                    return unit;
                }
            }

            if (addUnitDropdown.value == 3)
            {
                Unit unit = UnitManager.instance.AddUnit(Unit.Type.elite, point, null);
                if (unit != null)
                {
                    Equip(unit);
                    return unit;
                }
            }

            if (addUnitDropdown.value == 4)
            {
                Unit cart = UnitManager.instance.AddUnit(Unit.Type.cart, point, null);
                if (cart != null)
                {
                    // The crew member is not equipped, and the cart is returned even if no crew
                    // could be added.
                    Unit unit = UnitManager.instance.AddUnit(Unit.Type.recruit, point, null);
                    if (unit != null)
                        unit.BoardVehicle(cart);
                    return cart;
                }
            }

            if (addUnitDropdown.value == 5)
            {
                Unit raft = UnitManager.instance.AddUnit(Unit.Type.raft, point, null);
                if (raft != null)
                    return raft;
            }

            if (addUnitDropdown.value == 6)
            {
                Unit truck = UnitManager.instance.AddUnit(Unit.Type.truck, point, null);
                if (truck != null)
                {
                    Unit unit = UnitManager.instance.AddUnit(Unit.Type.recruit, point, null);
                    if (unit != null)
                        unit.BoardVehicle(truck);
                    return truck;
                }
            }

            if (addUnitDropdown.value == 7)
            {
                Unit barge = UnitManager.instance.AddUnit(Unit.Type.barge, point, null);
                if (barge != null)
                    return barge;
            }
            if (addUnitDropdown.value == 8)
            {
                Unit baloon = UnitManager.instance.AddUnit(Unit.Type.baloon, point, null);
                if (baloon != null)
                {
                    Unit unit = UnitManager.instance.AddUnit(Unit.Type.recruit, point, null);
                    if (unit != null)
                        unit.BoardVehicle(baloon);
                    return baloon;
                }
            }
            if (addUnitDropdown.value == 9)
            {
                Unit zeppelin = UnitManager.instance.AddUnit(Unit.Type.zeppelin, point, null);
                if (zeppelin != null)
                {
                    // The zeppelin carries an elite and the tank a veteran; the other crewed
                    // vehicles get a recruit.
                    Unit unit = UnitManager.instance.AddUnit(Unit.Type.elite, point, null);
                    if (unit != null)
                        unit.BoardVehicle(zeppelin);
                    return zeppelin;
                }
            }
            if (addUnitDropdown.value == 10)
            {
                Unit tank = UnitManager.instance.AddUnit(Unit.Type.tank, point, null);
                if (tank != null)
                {
                    Unit unit = UnitManager.instance.AddUnit(Unit.Type.veteran, point, null);
                    if (unit != null)
                        unit.BoardVehicle(tank);
                    return tank;
                }
            }
            if (addUnitDropdown.value == 11)
            {
                Unit nuke = UnitManager.instance.AddUnit(Unit.Type.nuke, point, null);
                if (nuke != null)
                    return nuke;
            }

            // Giants go through the horde rather than UnitManager, so nothing is returned for
            // them.
            if (addUnitDropdown.value == 12)
                SimManager.instance.sim.horde.giants.AddGiant(Giant.Type.stomper, point);
            if (addUnitDropdown.value == 13)
                SimManager.instance.sim.horde.giants.AddGiant(Giant.Type.floater, point);
            if (addUnitDropdown.value == 14)
                SimManager.instance.sim.horde.giants.AddGiant(Giant.Type.spider, point);

            return null;
        }

        /// <summary>
        /// Adds every toggled item to the unit. Bow, rifle and grenade launcher each also add one
        /// unit of their ammunition mats.
        /// </summary>
        void Equip(Unit unit)
        {
            if (toggleBackpack.isOn)
                unit.AddEquipment(Mats.Type.backpack);
            if (toggleBat.isOn)
                unit.AddEquipment(Mats.Type.woodenBat);
            if (toggleWarhammer.isOn)
                unit.AddEquipment(Mats.Type.warhammer);
            if (toggleShockBaton.isOn)
                unit.AddEquipment(Mats.Type.shockBaton);
            if (toggleBow.isOn)
            {
                unit.AddEquipment(Mats.Type.bow);
                unit.mats.AddMats(Mats.Type.quiver, 1);
            }
            if (toggleRifle.isOn)
            {
                unit.AddEquipment(Mats.Type.rifle);
                unit.mats.AddMats(Mats.Type.ammoBox, 1);
            }
            if (toggleGranadeLauncher.isOn)
            {
                unit.AddEquipment(Mats.Type.granadeLauncher);
                unit.mats.AddMats(Mats.Type.explosives, 1);
            }
            if (toggleVetarmor.isOn)
                unit.AddEquipment(Mats.Type.veteranArmor);
            if (toggleElitearmor.isOn)
                unit.AddEquipment(Mats.Type.eliteArmor);
        }

        /// <summary>
        /// Adds the full amount of every enemy type at the screen centre, ignoring the spray
        /// toggles and bugSpawnRate.
        /// </summary>
        public void SpawnBugs()
        {
            Point point = Ground.instance.groundCam.ScreenCenter();

            for (int i = 0; i < spawnAmounts.Length; i++)
            {
                SimManager.instance.sim.horde.AddEnemy(point, (Horde.EnemyType)i, spawnAmounts[i]);
            }
        }

        /// <summary>
        /// The attack targets the cell under the camera target and is skipped if ground units
        /// cannot move over that cell.
        /// </summary>
        public void BugAttackStationary()
        {
            Point point = Grid.Vec3ToPoint(Ground.instance.groundCam.camTarget.position);
            if (!UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, point))
                return;

            SimManager.instance.sim.horde.AttackStationary(point);
        }

        public void BugAttackMoving()
        {
            Point point = Grid.Vec3ToPoint(Ground.instance.groundCam.camTarget.position);
            // Asks the horde for a start point for the moving attack, passing 100 along with the
            // target.
            Point fromPoint = SimManager.instance.sim.horde.FindAttackMovePointFrom(point, 100);
            // With no bugs near any house there is nowhere to start from.
            if (fromPoint == null)
                return;

            SimManager.instance.sim.horde.AttackMoving(fromPoint, point);
        }

        public void FillStorage()
        {
            if (Select.instance.selectedBuilding == null)
                return;

            if (!(Select.instance.selectedBuilding is StorageBuilding))
                return;

            StorageBuilding building = Select.instance.selectedBuilding as StorageBuilding;

            // Starts at 1, so mat type 0 is never filled; each enabled type is topped up by its
            // free storage amount.
            for (int i = 1; i < MatManager.NumOfMatTypes(); i++)
            {
                if (building.storage.enabled[i])
                    building.storage.AddMats((Mats.Type)i, building.storage.NumOfMats(
                        i, MatContainer.MatAmountParam.freeStorage));
            }
        }

        /// <summary>
        /// Rewrites every tech flag from the intro toggle. In both branches, techs marked isIntro
        /// are cleared and all others are marked complete, while types with no TechItem stay
        /// cleared. The intro branch then also unlocks radar and mediumStorage and clears
        /// allTechUnlocked; the other branch sets allTechUnlocked.
        /// </summary>
        public void Intro()
        {
            if (intro.isOn)
            {
                SimManager.instance.sim.simData.isIntro = true;
                for (int i = 0; i < SimManager.instance.sim.simData.tech.Length; i++)
                {
                    SimManager.instance.sim.simData.tech[i] = false;
                    SimManager.instance.sim.simData.techProgress[i] = 0f;
                    TechItem item = Tech.instance.GetTech((Tech.TechType)i);
                    if (item != null)
                    {
                        if (item.isIntro)
                        {
                            SimManager.instance.sim.simData.tech[i] = false;
                            SimManager.instance.sim.simData.techProgress[i] = 0f;
                        }
                        else
                        {
                            SimManager.instance.sim.simData.tech[i] = true;
                            SimManager.instance.sim.simData.techProgress[i] = 1f;
                        }
                    }
                }
                SimManager.instance.sim.simData.tech[(int)Tech.TechType.radar] = true;
                SimManager.instance.sim.simData.tech[(int)Tech.TechType.mediumStorage] = true;
                SimManager.instance.sim.simData.allTechUnlocked = false;
            }
            else
            {
                SimManager.instance.sim.simData.isIntro = false;
                for (int i = 0; i < SimManager.instance.sim.simData.tech.Length; i++)
                {
                    SimManager.instance.sim.simData.tech[i] = false;
                    SimManager.instance.sim.simData.techProgress[i] = 0f;
                    TechItem item = Tech.instance.GetTech((Tech.TechType)i);
                    if (item != null)
                    {
                        if (item.isIntro)
                        {
                            SimManager.instance.sim.simData.tech[i] = false;
                            SimManager.instance.sim.simData.techProgress[i] = 0f;
                        }
                        else
                        {
                            SimManager.instance.sim.simData.tech[i] = true;
                            SimManager.instance.sim.simData.techProgress[i] = 1f;
                        }
                    }
                }
                SimManager.instance.sim.simData.allTechUnlocked = true;
            }

            // The construction menu is rebuilt so buildable items follow the new flags, and then
            // every flag is logged.
            Construction.instance.FillConstructionMenu();
            for (int i = 0; i < SimManager.instance.sim.simData.tech.Length; i++)
            {
                print(((Tech.TechType)i).ToString() + " " + SimManager.instance.sim.simData.tech[i]);
            }
        }

        public void AddGiant()
        {
            // Relies on the horde's own placement rather than a cursor point.
            SimManager.instance.sim.horde.giants.SpawnGiant(Giant.Type.stomper);
        }

        public void CheatObjectives()
        {
            // Marks every objective returned for true as complete, then runs AdvanceTo if a target
            // is chosen.
            List<TechItem> objectives = Tech.instance.ActiveObjectives(true);
            foreach (TechItem item in objectives)
            {
                SimManager.instance.sim.simData.tech[(int)item.type] = true;
                SimManager.instance.sim.simData.techProgress[(int)item.type] = 1f;
            }

            // Zero is the enum's default value and means no target.
            if (advanceTo != 0)
                AdvanceTo();
        }

        public void UnlockAllTech()
        {
            // Marks every tech complete, regardless of any TechItem data, before rebuilding the
            // construction menu.
            for (int i = 0; i < SimManager.instance.sim.simData.tech.Length; i++)
            {
                SimManager.instance.sim.simData.tech[i] = true;
                SimManager.instance.sim.simData.techProgress[i] = 1f;
            }
            SimManager.instance.sim.simData.allTechUnlocked = true;
            Construction.instance.FillConstructionMenu();
        }

        /// <summary>
        /// Applies fixed large damage to every selected unit and to the selected building.
        /// </summary>
        public void Kill()
        {
            foreach (Unit unit in Select.instance.selectedUnits)
                unit.Hurt(1000000f);

            if (Select.instance.selectedBuilding != null)
                Select.instance.selectedBuilding.Damage(10000f);
        }

        public void Plus1Hour()
        {
            // DateTime is immutable, so the value with the added hour must be stored back.
            SimManager.instance.sim.simData.dateTime =
                SimManager.instance.sim.simData.dateTime.AddHours(1.0);
        }

        /// <summary>
        /// Unlocks advanceTo, then marks it and all its prerequisites complete. A tech joins the
        /// set when any of its nextTechs is already in it, so repeated passes walk the chain
        /// backward. If A leads to B and B leads to the target, B joins first and A joins in the
        /// same pass or the next. The loop has no early exit and always runs 1000 passes before the
        /// set is written into the tech and progress arrays.
        /// </summary>
        public void AdvanceTo()
        {
            int check = 0;
            List<Tech.TechType> set = new List<Tech.TechType>();
            set.Add(advanceTo);
            Tech.instance.UnlockTech(advanceTo);

            while (true)
            {
                check++;
                // This is the only way out of the loop; check reaches 1001 after 1000 full passes.
                if (check > 1000)
                {
                    break;
                }
                for (int i = 0; i < Tech.instance.techItems.Length; i++)
                {
                    // Empty slots in techItems are skipped.
                    if (Tech.instance.techItems[i] == null)
                        continue;

                    if (Tech.instance.techItems[i].nextTechs != null)
                        for (int j = 0; j < Tech.instance.techItems[i].nextTechs.Length; j++)
                        {
                            if (set.Contains(Tech.instance.techItems[i].nextTechs[j]) &&
                                !set.Contains(Tech.instance.techItems[i].type))
                            {
                                set.Add(Tech.instance.techItems[i].type);
                            }
                        }
                }
            }

            for (int i = 0; i < set.Count; i++)
            {
                SimManager.instance.sim.simData.tech[(int)set[i]] = true;
                SimManager.instance.sim.simData.techProgress[(int)set[i]] = 1f;
            }
        }
    }
}
