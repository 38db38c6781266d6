/*
 * Runs the game simulation in steps and keeps its state in a serializable SimData. Each Step hands
 * RunStep to a thread-pool task. That task first applies the unit and building add, kill and
 * destroy queues filled between steps, then refreshes and relinks areas. It then advances time,
 * units, buildings, horde and hive, runs staggered cleanup passes, and times itself so SimManager
 * can lengthen or shorten the step interval. Safe lists mirror the unit and building dictionaries.
 * PrepareSave and AfterLoad move view, camera and per-object state between SimData and the live
 * game, and DetonateNuke applies radius-based damage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Brinetor
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    public class Sim
    {
        /// <summary>
        /// Millisecond budget for one step; a longer step reports TooSlow. SimManager overwrites it
        /// before every step.
        /// </summary>
        public static float maxSimTimeMiliSec = 200;
        /// <summary>
        /// Length of the cleanup cycle in counted steps; the cleanup passes fire at fixed offsets
        /// below this value.
        /// </summary>
        public static int ticksToCleanup = 100;
        /// <summary>
        /// Radius in grid units; nuke damage falls linearly from full at the centre to zero at this
        /// distance.
        /// </summary>
        public static int nukeRadius = 25;

        public SimData simData;
        public SimRandom random;
        public Areas areas;
        public Horde horde;
        public Hive hive;
        /// <summary>
        /// In-game seconds per simulated second, so a 0.5 s step moves the clock 5 s.
        /// </summary>
        public float timeMultiplier = 10;
        /// <summary>
        /// Counts executed steps; incremented at the start of each RunStep.
        /// </summary>
        public int stepCount = 0;
        /// <summary>
        /// Wall-clock milliseconds the last step took, compared against maxSimTimeMiliSec.
        /// </summary>
        public float lastStepTime = 0;
        public System.Diagnostics.Stopwatch stopwatch;
       
        /// <summary>
        /// Work queued between steps, drained at the start of the next RunStep and cleared once
        /// applied.
        /// </summary>
        public List<Unit> unitsToAdd;
        public List<Unit> unitsToKill;
        public List<Building> buildingsToAdd;
        public List<Building> buildingsToDemolish;
        public List<Building> buildingsToDestroy;

        /// <summary>
        /// Lists kept in step with simData.units and simData.buildings on every add and remove, and
        /// rebuilt from the dictionaries in AfterLoad.
        /// </summary>
        public List<Unit> safeListUnits;
        public List<Building> safeListBuildings;
        public List<Point> safeListEnemies;
        public List<Point> safeListHive;

        public Mats mats;

        public List<Point> hiveNestPoints;

        /// <summary>
        /// Steps counted toward the next cleanup pass; does not advance while Areas.populatingAreas
        /// is set.
        /// </summary>
        private int cleanupTicks;

        private bool _isRunning = false;

        // The following statics are a simulation transfer 
        // between the simulation and the user interface.
        public static int militaryStrength;
        /// <summary>
        /// Number of loaded launch pads plus nuke units, rewritten by AdvanceUnits each step.
        /// </summary>
        public static int nukes;

        public Sim()
    	{
            // Data
            simData = new SimData();

            // Sim Objects
            random = new SimRandom();
            // Each subsystem gets this Sim as a back reference, so all must exist before the first
            // Step.
            areas = new Areas(this);
            horde = new Horde(this);
            hive = new Hive(this);
            // The hive reaches the horde directly rather than through this Sim.
            hive.horde = horde;

            // Queued actions
            unitsToAdd = new List<Unit>();
            unitsToKill = new List<Unit>();
            buildingsToAdd = new List<Building>();
            buildingsToDemolish = new List<Building>();
            buildingsToDestroy = new List<Building>();

            // Safe lists
            safeListUnits = new List<Unit>();
            safeListBuildings = new List<Building>();
            safeListEnemies = new List<Point>();
            safeListHive = new List<Point>();

            hiveNestPoints = new List<Point>();

            stepCount = 0;
            mats = new Mats();
        }

		/// <summary>
		/// Returns to the caller at RunStep's first await, before the step has run. simData is
		/// replaced with the step's result once the task finishes, so callers must check
		/// SimIsRunning before starting another step, as SimManager.Update does.
		/// </summary>
		public async void Step(float stepTime)
		{
            simData = await RunStep(stepTime, simData);
		}

		private async Task<SimData> RunStep(float stepTime, SimData data)
        {
            // Set on the caller's thread before the task starts, and cleared after the await, so
            // the flag is true from the moment Step returns until the result has been awaited.
            _isRunning = true;
            SimData result;
            try
            {
            // The whole step runs on a thread-pool thread, so the queues, the Ground and
            // BuildingManager singletons and the safe lists are touched off the main thread.
            result = await Task.Run(() =>
            {
                stopwatch = new System.Diagnostics.Stopwatch();
                stopwatch.Start();

                stepCount++;

                // Add units.
                if (unitsToAdd.Count > 0)
                {
                    foreach (Unit unit in unitsToAdd)
                    {
                        // Dictionary.Add throws if a unit with the same ID is already registered.
                        simData.units.Add(unit.ID, unit);
                        areas.RegisterUnit(unit);
                        // The spawner's newBorns list lets the visual side create objects for
                        // units added this step.
                        Ground.instance.unitSpawner.newBorns.Add(unit);
                        safeListUnits.Add(unit);
                    }
                    unitsToAdd.Clear();
                }

                // Kill units.
                if (unitsToKill.Count > 0)
                {
                    foreach (Unit unit in unitsToKill)
                    {
                        // Units no longer in the dictionary are skipped, so a unit queued twice or
                        // already gone is ignored. BeforeDie runs on the registered instance
                        // before it is removed.
                        if (simData.units.TryGetValue(unit.ID, out Unit sim_unit))
                        {
                            simData.units[unit.ID].BeforeDie();
                            simData.units.Remove(unit.ID);
                            areas.UnRegisterUnit(unit);
                            safeListUnits.Remove(unit);
                        }
                    }   
                    unitsToKill.Clear();
                }

                // Add buildings.
                if (buildingsToAdd.Count > 0 && buildingsToDestroy.Count == 0)
                {
                    foreach (Building building in buildingsToAdd)
                    {
                        // A building whose point is already occupied is not added, and since the
                        // queue is cleared afterwards it is dropped.
                        if (!simData.buildings.ContainsKey(building.point))
                        {
                            simData.buildings.Add(building.point, building);
                            if (GameManager.instance.cheats.instaBuild.isOn)
                            {
                                // With the instaBuild cheat on, the building is repaired to its
                                // blueprint hitpoints and finished at once.
                                building.Repair(building.GetBlueprint().hitpoints);
                                building.FinishConstruction();
                            }
                            areas.RegisterBuilding(building);
                            areas.GetAreaFromWorldPoint(building.point);
                            // Queues an area refresh within routeReach of the point. Bridges,
                            // walls and depots also queue a relink. Both queues are processed
                            // later in this step.
                            areas.AddRefreshArea(building.point, BuildingManager.routeReach);
                            if (building.GetBlueprint().functionBridge || building.GetBlueprint().functionWall || building.GetBlueprint().functionDepot)
                            {
                                areas.AddRelinkArea(building.point);
                            }
                            safeListBuildings.Add(building);

                            // Restores storage carried over from a destroyed storage building at
                            // the same point. For example, destroying a storage at a point while
                            // it holds 50 of mat type 2, then building a storage there, adds those
                            // 50 back. The saved arrays are then nulled so they apply only once.
                            if (building.GetBlueprint().functionStorage)
                            {
                                if (BuildingManager.instance.keepInStoragePoint != null)
                                {
                                    if (BuildingManager.instance.keepInStoragePoint == building.point)
                                    {
                                        StorageBuilding stor = building as StorageBuilding;
                                        for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
                                        {
                                            if (BuildingManager.instance.keepInStorageAmounts[i] > 0)
                                            {
                                                stor.storage.AddMats((Mats.Type)i, BuildingManager.instance.keepInStorageAmounts[i]);
                                            }
                                            stor.storage.enabled[i] = BuildingManager.instance.keepInStorageEnabled[i];
                                        }
                                        BuildingManager.instance.keepInStoragePoint = null;
                                        BuildingManager.instance.keepInStorageAmounts = null;
                                        BuildingManager.instance.keepInStorageEnabled = null;
                                    }
                                }
                            }
                        }
                    }   
                    buildingsToAdd.Clear();
                }

                // Destroy buildings.
                if (buildingsToDestroy.Count > 0)
                {
                    // Walks the queue backwards and skips null entries.
                    for (int i = buildingsToDestroy.Count- 1; i >= 0; i--)
                    {
                        Building building = buildingsToDestroy[i];
                        if (building == null)
                        {
                            continue;
                        }
                        if (simData.buildings.ContainsKey(building.point))
                        {
                            // Snapshots the storage's amounts and enabled flags into
                            // BuildingManager so a storage built on this point can restore them.
                            if (building.GetBlueprint().functionStorage)
                            {
                                BuildingManager.instance.keepInStoragePoint = building.point;
                                BuildingManager.instance.keepInStorageAmounts = new int[MatManager.NumOfMatTypes()];
                                BuildingManager.instance.keepInStorageEnabled = new bool[MatManager.NumOfMatTypes()];
                                StorageBuilding stor = building as StorageBuilding;
                                for (int j = 0; j < MatManager.NumOfMatTypes(); j++)
                                {
                                    BuildingManager.instance.keepInStorageAmounts[j] = stor.storage.NumOfMats(j);
                                    BuildingManager.instance.keepInStorageEnabled[j] = stor.storage.enabled[j];
                                }
                            }
                            simData.buildings[building.point].BeforeDestroy();
                            // The building's visual object is queued for demolition unless a
                            // building is queued to be added at the same point, so an instant
                            // rebuild does not demolish it.
                            if (!Ground.instance.patch.OutOfBounds(building.point))
                            {
                                BuildingObject go = Ground.instance.buildingSpawner.GetBuildingObject(building);
                                if (go != null)
                                {
                                    // Find out if the building is instantly re-built.
                                    bool addToDemolitions = true;
                                    foreach (Building newBuilding in buildingsToAdd)
                                    {
                                        if (newBuilding.point == building.point)
                                        {
                                            addToDemolitions = false;
                                            break;
                                        }
                                    }
                                    if (addToDemolitions)
                                    {
                                        Ground.instance.buildingSpawner.demolitions.Add(go);
                                    }
                                }
                            }
                            // Removal mirrors addition: safe list, dictionary, area registration,
                            // then the same refresh and relink queueing.
                            safeListBuildings.Remove(building);
                            simData.buildings.Remove(building.point);
                            areas.UnRegisterBuilding(building);
                            areas.GetAreaFromWorldPoint(building.point);

                            areas.AddRefreshArea(building.point, BuildingManager.routeReach);
                            if (building.GetBlueprint().functionBridge || building.GetBlueprint().functionWall || building.GetBlueprint().functionDepot)
                            {
                                areas.AddRelinkArea(building.point);
                            }
                        }
                    }
                    buildingsToDestroy.Clear();
                }

                // Refresh and relink areas
                areas.RefreshAreas();
                areas.RelinkAreas();

                // Data
                AdvanceTime(stepTime, data);
                AdvanceUnits(stepTime, data);
                AdvanceBuildings(stepTime, data);
                horde.Advance(stepTime, data);
                hive.Advance(stepTime);

                foreach (Area area in areas.activeAreas.Values)
                {
                    // Blood is reset on every active area once all advances are done.
                    area.ResetBlood();
                }

                // Each cleanup pass fires once per cycle at its own offset. With ticksToCleanup at
                // 100, the offsets are horde 99, houses 95, units 90, constructions 85, fields 80
                // and refugees 75, so no two share a step. The counter resets to 0 once it exceeds
                // 100.
                if (!Areas.populatingAreas)
                {
                    cleanupTicks++;
                }
                if (cleanupTicks == ticksToCleanup - 1)
                {
                    horde.Cleanup();
                }
                if (cleanupTicks == ticksToCleanup - 5)
                {
                    CleanupHouses();
                }
                if (cleanupTicks == ticksToCleanup - 10)
                {
                    CleanupUnits();
                }
                if (cleanupTicks == ticksToCleanup - 15)
                {
                    CleanupConstructions();
                }
                if (cleanupTicks == ticksToCleanup - 20)
                {
                    CleanupFields();
                }
                if (cleanupTicks == ticksToCleanup - 25)
                {
                    CleanupRefugees();
                }
                if (cleanupTicks > ticksToCleanup)
                {
                    cleanupTicks = 0;
                }

                stopwatch.Stop();
                lastStepTime = stopwatch.ElapsedMilliseconds;

                // Each step reports exactly one of TooSlow or TooFast. A pending pathfinding
                // catch-up counts as too slow even when the step finished within budget.
                if (lastStepTime > maxSimTimeMiliSec || ActionMoveTo.skippedPF_IDcatchUp > -1)
                {
                    SimManager.instance.TooSlow();
                }
                else
                {
                    SimManager.instance.TooFast();
                }

                // Returns the SimData passed in, which Step then stores back into simData.
                return data;
            });
            }
            finally
            {
                // Cleared even when the step throws, so the sim can step again.
                _isRunning = false;
            }
            return result;
        }

        /// <summary>
        /// For every house, each empty inhabitant slot (-1) gets a Birth. A house with
        /// ragProduction above zero but no unit holding a collectRag action for its point has
        /// production reset to 0. The search scans every action of every unit for each such house.
        /// </summary>
        private void CleanupHouses()
		{
			foreach (KeyValuePair<Point, House> keyVal in simData.houses)
			{
				for (int i = 0; i < keyVal.Value.inhabitants.Length; i++)
				{
					if (keyVal.Value.inhabitants[i] == -1)
					{
						keyVal.Value.Birth(i);
					}
				}

				if (keyVal.Value.ragProduction > 0)
                {
					bool found = false;
					foreach (Unit unit in SimManager.instance.sim.safeListUnits)
                    {
						foreach (Action act in unit.actions)
                        {
							if (act.type == Action.Type.collectRag)
                            {
								if ((act as ActionCollectRag).housePoint == keyVal.Value.point)
                                {
									found = true;
									break;
								}
                            }
                        }
						if (found)
                        {
							break;
						}
                    }
					if (!found)
                    {
						keyVal.Value.ragProduction = 0;
					}
                }
			}
		}

		/// <summary>
		/// A unit standing where its movement type cannot go is moved to a random neighbour from
		/// Grid.Around8Points for that movement type. If there is none, it stays.
		/// </summary>
		private void CleanupUnits()
        {
            foreach (Unit unit in simData.units.Values)
            {
                if (!UnitManager.instance.CanMoveOver(unit.GetBlueprint().movementType, unit.point))
                {
                    Point[] freePoints = Grid.Around8Points(unit.point, unit.GetBlueprint().movementType);
                    if (freePoints.Length > 0)
                    {
                        unit.point = freePoints[SimRandom.Range(0, freePoints.Length)];
                    }
                }
            }
        }

		/// <summary>
		/// Prunes stale constructors from buildings under construction, then completes construct
		/// actions whose building is gone or no longer under construction.
		/// </summary>
		private void CleanupConstructions()
        {
			foreach (Building building in simData.buildings.Values)
			{
				if (building.status == Building.Status.construction)
				{
					if (building.constructors != null)
                    {
						if (building.constructors.Count > 0)
                        {
							// Walks backwards so RemoveAt does not shift entries that have not
							// been visited yet.
							for (int i = building.constructors.Count - 1; i >= 0; i --)
                            {
								// Constructors that are no longer registered are removed; the ones still
								// registered are kept while alive and scheduled to construct.
								if (!simData.units.ContainsKey(building.constructors[i].ID))
                                {
									building.constructors.RemoveAt(i);
                                }
                                else
                                {
									if (building.constructors[i].Health() == 0)
                                    {
										building.constructors.RemoveAt(i);
                                    }
                                    else
                                    {
										if (!building.constructors[i].ActionTypeScheduled(Action.Type.construct))
                                        {
											building.constructors.RemoveAt(i);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
			}
			// Second pass over units: a construct action is completed when no building exists at
			// its point or that building's status is no longer construction.
			foreach(Unit unit in simData.units.Values)
            {
				for(int i = 0; i < unit.actions.Count; i ++)
                {
					if (unit.actions[i].type == Action.Type.construct)
                    {
						ActionConstruct ac = unit.actions[i] as ActionConstruct;
						if (!simData.buildings.ContainsKey(ac.buildingPoint))
                        {
							ac.Complete();
                        }
						else
						{
							if (ac.building.status != Building.Status.construction)
							{
								ac.Complete();
							}
						}
                    }
                }
            }
        }

		private void CleanupFields()
        {
			// If field workplace is not set correctly, recalibrate.
			Building[] fields = BuildingManager.instance.AllBuildingsOfType(Building.Type.field);
			foreach (Building b in fields)
            {
				FieldBuilding field = b as FieldBuilding;
				// A farmerID of -1 means no farmer. The link is cleared when the farmer is not
				// found, has zero health, or has no workplace of type farm.
				if (field.farmerID > -1)
                {
					Unit farmer = UnitManager.instance.GetUnit(field.farmerID);
					if (farmer == null || farmer.Health() == 0)
                    {
						field.farmerID = -1;
					}
                    else
                    {
						if (farmer.GetWorkplace() == null || farmer.GetWorkplace().type != Building.Type.farm)
                        {
							field.farmerID = -1;
						}
                    }
                }
            }
        }

		/// <summary>
		/// Runs three passes. First, tents with no refugee camp within the camp blueprint's
		/// serviceReach (strictly closer) are demolished. Second, finished tents that no refugee
		/// unit calls home are demolished. Third, refugees whose house point holds neither a House
		/// nor a refugee tent die. The tent and camp arrays are fetched once, before any
		/// demolition.
		/// </summary>
		private void CleanupRefugees()
        {
			Building[] tents = BuildingManager.instance.AllBuildingsOfType(Building.Type.refugeeTent);
			Building[] camps = BuildingManager.instance.AllBuildingsOfType(Building.Type.refugeeCamp);
			int reach = BuildingManager.instance.blueprints[(int)Building.Type.refugeeCamp].serviceReach;
			for (int i = tents.Length - 1; i >= 0; i--)
			{
				bool found = false;
				foreach (Building bc in camps)
				{
					if (Point.Distance(tents[i].point, bc.point) < reach)
					{
						found = true;
						break;
					}
				}
				if (!found)
				{
					BuildingManager.instance.Demolish(tents[i].point);
				}
			}
			for (int i = tents.Length - 1; i >= 0; i--)
			{
				if (tents[i].status != Building.Status.construction)
				{
					bool found = false;
					foreach (Unit unit in SimManager.instance.sim.safeListUnits)
					{
						if (unit.isRefugee)
						{
							if (unit.house == tents[i].point)
							{
								found = true;
								break;
							}
						}
					}
					if (!found)
					{
						BuildingManager.instance.Demolish(tents[i].point);
					}
				}
			}
			// A refugee whose house point is a registered House is kept; only those without one
			// are checked for a tent there.
			for (int i = SimManager.instance.sim.safeListUnits.Count - 1; i >= 0; i--)
			{
				Unit unit = SimManager.instance.sim.safeListUnits[i];
				if (unit.isRefugee)
				{
					if (BuildingManager.instance.GetHouse(unit.house) == null)
					{
						Building tent = BuildingManager.instance.GetBuilding(unit.house, false);
						if (tent == null || tent.type != Building.Type.refugeeTent)
						{
							unit.Die();
						}
					}
				}
			}
		}

		/// <summary>
		/// True from the moment Step is called until its result has been awaited; SimManager uses
		/// it to avoid overlapping steps.
		/// </summary>
		public bool SimIsRunning()
        {
            return _isRunning;
        }

        private void AdvanceTime(float stepTime, SimData data)
        {
            // Example: stepTime 1.5 with timeMultiplier 10 advances the in-game clock by 15
            // seconds.
            data.dateTime = data.dateTime.AddSeconds(stepTime * timeMultiplier);

            // Time played increases regardless of timeMultiplier.
            simData.timePlayed += stepTime;
        }

        /// <summary>
        /// First pass over buildings resets each construction site's passed flag and counts loaded
        /// launch pads. The unit pass then advances every unit, sums military strength and counts
        /// nuke units. It also publishes the UI statics and the pathfinding catch-up ID.
        /// </summary>
        private void AdvanceUnits(float stepTime, SimData data)
        {
			int numOfNukes = 0;
			foreach (Building b in data.buildings.Values)
			{
				if (b.constructionSite != null)
				{
					b.constructionSite.passed = false;
				}
				if (b.type == Building.Type.launchPad)
                {
					if ((b as LaunchPadBuilding).nukeLoaded)
                    {
						numOfNukes ++;
                    }
                }
			}

			int strength = 0;
			// Cleared before units advance; any unit whose pathfinding is skipped this step sets
			// it. A value above -1 afterwards becomes skippedPF_IDcatchUp, otherwise catch-up is
			// reset to -1.
			ActionMoveTo.firstSkippedPF_ID = -1;
			foreach (Unit unit in data.units.Values)
            {
                unit.Advance(stepTime);
                strength += unit.GetMilitaryStrength();

				if (unit.type == Unit.Type.nuke)
                {
					numOfNukes++;
                }
            }
			if (ActionMoveTo.firstSkippedPF_ID > -1)
            {
				ActionMoveTo.skippedPF_IDcatchUp = ActionMoveTo.firstSkippedPF_ID;
            }
            else
            {
				ActionMoveTo.skippedPF_IDcatchUp = -1;
			}

			// Set statics that can be read by UI.
			militaryStrength = strength;
			nukes = numOfNukes;
		}

        /// <summary>
        /// Gives every building one Advance with the same stepTime.
        /// </summary>
        private void AdvanceBuildings(float stepTime, SimData data)
        {
            foreach (Building building in data.buildings.Values)
            {
                building.Advance(stepTime);
            }
        }

        /// <summary>
        /// Copies the game view, the intro timer and the active camera's target position and zoom
        /// into simData. It then calls BeforeSave on every building and unit and records whether
        /// the start menu is showing. Views other than orbital and ground leave the camera fields
        /// unchanged.
        /// </summary>
        public void PrepareSave()
        {
            simData.gameView = GameManager.instance.gameView;
            simData.introTimer = (Tech.instance.GetTech(Tech.TechType.introWaitForSecondAttack).objective as ObjectiveWait).timer;
            switch (GameManager.instance.gameView)
            {
                case GameManager.GameView.orbital:
                    simData.camPosX = GameManager.instance.orbitalCamera.camTarget.position.x;
                    simData.camPosY = GameManager.instance.orbitalCamera.camTarget.position.y;
                    simData.camPosZ = GameManager.instance.orbitalCamera.camTarget.position.z;
                    simData.zoomLevel = GameManager.instance.orbitalCamera.zoomLevel;
                    break;
                case GameManager.GameView.ground:
                    simData.camPosX = GameManager.instance.groundCamera.camTarget.position.x;
                    simData.camPosY = GameManager.instance.groundCamera.camTarget.position.y;
                    simData.camPosZ = GameManager.instance.groundCamera.camTarget.position.z;
                    simData.zoomLevel = GameManager.instance.groundCamera.zoomLevel;
                    break;
            }

            foreach (Building building in simData.buildings.Values)
            {
                building.BeforeSave();
            }
            foreach (Unit unit in simData.units.Values)
            {
                unit.BeforeSave();
            }

			simData.startSelection = UI.instance.startGameMenu.gameObject.activeSelf;
        }

        /// <summary>
        /// Reverses PrepareSave and rebuilds the safe lists from the loaded dictionaries. It calls
        /// AfterLoad on each building and unit before the horde and hive, restores the camera for
        /// the saved view, and finally resets game speed to normal.
        /// </summary>
        public void AfterLoad()
        {
            GameManager.instance.gameView = simData.gameView;
            (Tech.instance.GetTech(Tech.TechType.introWaitForSecondAttack).objective as ObjectiveWait).timer = simData.introTimer;
            foreach (Building building in simData.buildings.Values)
            {
                building.AfterLoad();
                safeListBuildings.Add(building);
            }
            foreach (Unit unit in simData.units.Values)
            {
                unit.AfterLoad();
                safeListUnits.Add(unit);
            }

            // A loaded SimData with null selectGroups gets fresh empty groups.
            if (simData.selectGroups == null)
            {
				simData.InitSelectGroups();
			}

            horde.AfterLoad();
            hive.AfterLoad();

            switch (simData.gameView)
            {
                case GameManager.GameView.orbital:
                    GameManager.instance.orbitalCamera.camTarget.position = new Vector3(simData.camPosX, simData.camPosY, simData.camPosZ);
                    GameManager.instance.orbitalCamera.zoomLevel = simData.zoomLevel;
                    break;
                case GameManager.GameView.ground:
                    Vector3 vec = new Vector3(simData.camPosX, simData.camPosY, simData.camPosZ);
                    // In ground view, the ground is prepared around the saved camera point before
                    // the camera is placed there.
                    Ground.instance.Prepare(Grid.Vec3ToPoint(vec));
                    GameManager.instance.groundCamera.camTarget.position = vec;
                    GameManager.instance.groundCamera.zoomLevel = simData.zoomLevel;
                    break;
            }

			// If giantsKilled is null or shorter than the Giant.Type enum, it is replaced by a
			// zeroed array of the enum's length, discarding any loaded counts.
			if (simData.giantsKilled == null || simData.giantsKilled.Length < Enum.GetValues(typeof(Giant.Type)).Length)
            {
				simData.giantsKilled = new int [Enum.GetValues(typeof(Giant.Type)).Length];
			}

			UI.instance.startGameMenu.gameObject.SetActive(simData.startSelection);

            Construction.instance.FillConstructionMenu();
            SimManager.instance.gameSpeed = SimManager.GameSpeed.normal;
  		}

        /// <summary>
        /// Damage at distance d is (1 - d / nukeRadius) times the nuke blueprint's basicDamage;
        /// only targets strictly inside the radius are hit. For example, basicDamage 1000 at
        /// distance 5 with radius 25 gives 0.8 * 1000 = 800.
        /// </summary>
        public void DetonateNuke(Point nukePoint)
        {
			float hurt = UnitManager.instance.blueprints[(int)Unit.Type.nuke].basicDamage;
			float radFull = nukeRadius;
			NukeExplosion.nukePoint = nukePoint;
			// Samples points one area apart over a square widened by one area on each side of the
			// radius, so the areas overlapping the blast are looked up.
			for (int x = nukePoint.x - nukeRadius - Area.areaSize; x <= nukePoint.x + nukeRadius + Area.areaSize; x += Area.areaSize)
            {
				for (int y = nukePoint.y - nukeRadius - Area.areaSize; y <= nukePoint.y + nukeRadius + Area.areaSize; y += Area.areaSize)
				{
					Point p = new Point(x, y);
					Area area = areas.GetAreaFromWorldPoint(p);
					if (area != null)
					{
						if (area.buildings != null)
						{
							foreach (Building building in area.buildings)
							{
								float dist = Point.Distance(nukePoint, building.point);
								if (dist < nukeRadius)
								{
									building.Damage((1f - (dist / radFull)) * hurt);
								}
							}
						}
						if (area.units != null)
						{
							foreach (Unit unit in area.units)
							{
								float dist = Point.Distance(nukePoint, unit.point);
								if (dist < nukeRadius)
								{
									unit.Hurt((1f - (dist / radFull)) * hurt);
								}
							}
						}

						// Enemy and hive points within range are gathered per area, with a hive
						// point skipped if it is already listed as an enemy. Their damage is added
						// to horde.killNuke, summing with any amount already stored for that
						// point.
						List<Point> nukePoints = new List<Point>();
						List<float> nukeDists = new List<float>();
						if (area.enemies != null)
						{
							foreach (Point enemyPoint in area.enemies)
							{
								float dist = Point.Distance(nukePoint, enemyPoint);
								if (dist < nukeRadius)
								{
									nukePoints.Add(enemyPoint);
									nukeDists.Add(dist);
								}
							}
						}
						if (area.hives != null)
						{
							foreach (Point hivePoint in area.hives)
							{
								float dist = Point.Distance(nukePoint, hivePoint);
								if (dist < nukeRadius && !nukePoints.Contains(hivePoint))
								{
									nukePoints.Add(hivePoint);
									nukeDists.Add(dist);
								}
							}
						}

						for (int i = 0; i < nukePoints.Count; i ++)
						{
							if (horde.killNuke.ContainsKey(nukePoints[i]))
							{
								horde.killNuke[nukePoints[i]] += (1f - (nukeDists[i] / radFull)) * hurt;
							}
							else
							{
								horde.killNuke.Add(nukePoints[i], (1f - (nukeDists[i] / radFull)) * hurt);
							}
						}
					}
				}
			}

			// Giants are not held in areas, so each one is checked directly by distance.
			for (int i = simData.giants.Count - 1; i >= 0; i--)
			{
				float dist = Point.Distance(nukePoint, simData.giants[i].point);
				if (dist < nukeRadius)
				{
					simData.giants[i].Hurt((1f - (dist / radFull)) * hurt);
				}
			}

			// Marks the hive and the save data as having seen a nuke fired.
			SimManager.instance.sim.hive.nukeOff = true;
			SimManager.instance.sim.simData.nukeFired = true;
		}
    }

    [Serializable]
    public class SimData
    {
		/// <summary>
		/// Size of the tech and techProgress arrays created for each SimData.
		/// </summary>
		public static int numOfTechLimit = 300;

        public DateTime dateTime;
        public GameManager.GameView gameView;
        public float camPosX, camPosY, camPosZ;
        public int zoomLevel;
        public Point startPoint;

        public Dictionary<Point, Building> buildings;
        public Dictionary<int, Unit> units;
        public Dictionary<Point, House> houses;
        public Dictionary<Point, Diff> diffs;

        public Dictionary<Point, float[]> enemies;
        public List<BugAttack> bugAttacks;
        public List<Giant> giants;

        public int lastUnitID;

        public bool[] tech;
        public float[] techProgress;
        public bool allTechUnlocked;

        public float[] bugsKilled;

        public bool isIntro;
        public float introTimer;
        public int currentObjective;

        public List<int>[] selectGroups;
        public List<AreaPoint> spawnedAreas;

        public bool startSelection;

        public Dictionary<Point, Tentacle> hive;

        public Point motherPoint;
        public bool nukeFired;

        public int[] giantsKilled;
        public int buildingsBuilt;
        public int buildingsDestroyed;
        public int hivesKilled;
        public int unitsBorn;
        public int unitsDestroyed;
        public int vehiclesBorn;
        public int vehiclesDestroyed;
		public float timePlayed;
		public float timeSinceAutoSaved;
		public int lastAutosaveIndex;

		// Logging.
		public int arrowsShot;
		public int bulletsShot;
		public int granadesShot;
		public bool workerHired = false;

		public SimData()
        {
            buildings = new Dictionary<Point, Building>();
            units = new Dictionary<int, Unit>();
            houses = new Dictionary<Point, House>();
            diffs = new Dictionary<Point, Diff>();
            enemies = new Dictionary<Point, float[]>();
            bugAttacks = new List<BugAttack>();
			giants = new List<Giant>();
			tech = new bool[numOfTechLimit];
            techProgress = new float[numOfTechLimit];
			// The first two tech entries start unlocked with full progress.
			for (int i = 0; i < 2; i++)
			{
				tech[i] = true;
				techProgress[i] = 1;
			}
			bugsKilled = new float[EnemyManager.numOfEnemyTypes];
			giantsKilled = new int[Enum.GetValues(typeof(Giant.Type)).Length];
			spawnedAreas = new List<AreaPoint>();
            hive = new Dictionary<Point, Tentacle>();
            motherPoint = null;
            nukeFired = false;
			timeSinceAutoSaved = 0;
			lastAutosaveIndex = 0;
			workerHired = false;
            InitSelectGroups();
        }

		/// <summary>
		/// Creates four empty int lists; also used by AfterLoad when a loaded SimData has none.
		/// </summary>
		public void InitSelectGroups()
        {
			selectGroups = new List<int>[4];
			for (int i = 0; i < 4; i ++)
            {
				selectGroups[i] = new List<int>();
            }
		}
	}
}
