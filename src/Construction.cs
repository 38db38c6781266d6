/*
 * Turns mouse input into building placement and demolition. Init builds a hidden ghost for each
 * building type plus the menu icons and material filter, and must run before Update reads them.
 * Each frame Update does one of three things: it suspends construction while something is
 * selected, runs Demolish when no type is chosen, or checks the cursor tile against the
 * blueprint's rules, tints the ghost and, on left-button release, adds and spawns the building.
 * The constructType setter swaps ghosts and clears previews. Line-built types store the press tile
 * in mpDown and preview a pathfinder route with pooled objects under line until release.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Brinetor
{
	public class Construction : MonoBehaviour
	{
		/// <summary>
		/// Compared by int value against the category index in ConstructionCategories, so the order
		/// must match the categories and newStars arrays there.
		/// </summary>
		public enum ConstructionCategory
		{
			storage,
			road,
			wall,
			production,
			civic			
		}

		// Used to determine which worker is closest to the construct action
		public static int searchForWorkersDistance = 60;

		public static Construction instance;

		public BuildingManager buildingManager;
		public Select select;

		public GameObject[] subCategories; // 0 is storage, 1 is road, 2 is walls, 3 is production, 4 is civic
		public GameObject productionFilter;
		public GameObject productionFilterItemPrefab;
		public GameObject categories;
		public GameObject cancelButton;
		public GameObject constructItemPrefab;
		public GameObject startGame;
		public GroundMarks groundMarks;
		public Transform ghostMaster;
		public Transform line;
		public GroundCamera groundCamera;

		public BuildingObject[] allGhosts;
		public BuildingObject ghost;

		public Material greenMat;
		public Material redMat;

		/// <summary>
		/// Tile where the left button went down for line construction. An x of -1 means no drag is
		/// in progress; it is reset on every left-button release.
		/// </summary>
		private Point mpDown = new Point(-1, -1);
		/// <summary>
		/// Tile the ground marks were last drawn for, so ShowConstructionMarks runs only when the
		/// cursor moves to a new tile.
		/// </summary>
		private Point lastMarksShownAt = new Point(-1, -1);
		private bool _demolishing;
		private Building.Type _constructType;
		/// <summary>
		/// Cached active state of the categories panel, seeded in OnEnable, so SetActive is only
		/// called when the state changes.
		/// </summary>
		private bool activeCategories;
		/// <summary>
		/// Seconds since the last worker and material hint search; searches are throttled to one
		/// per half second.
		/// </summary>
		private float searchTime;
		private float unlockWorkerSearch;

		/// <summary>
		/// Tiles placed on release for line-built types: the single cursor tile, or the dragged
		/// path when it has more than two points.
		/// </summary>
		public List<Point> starObjects = new List<Point>();

		/// <summary>
		/// Tile of the last hint search; a new search runs only after the cursor leaves it.
		/// </summary>
		private Point lastSearch = new Point(-1, -1);
		/// <summary>
		/// Hint text from the last search, pushed to CursorInfo every frame while it is not empty.
		/// </summary>
		private string infoString = "";

		public GameObject[] hideOnDemolishMode;

		/// <summary>
		/// Slot 0 of allGhosts is never filled because the loop starts at 1, and HideAllGhosts
		/// skips null slots. Each ghost comes from the first prefab in its blueprint's pool, with
		/// its colliders disabled and greenMat applied.
		/// </summary>
		public void Init()
		{
			instance = this;
			allGhosts = new BuildingObject[Utils.NumOfBuildingTypes()];

			for (int t = 1; t < Utils.NumOfBuildingTypes(); t++)
			{
				GameObject go = Instantiate(buildingManager.blueprints[t].objectPool.prefabs[0], ghostMaster);
				foreach(Collider collider in go.GetComponentsInChildren<Collider>())
				{
					collider.enabled = false;
				}
				allGhosts[t] = go.GetComponent<BuildingObject>();
				allGhosts[t].meshRenderer.material = greenMat;
				allGhosts[t].isGhost = true;
			}

			for (int i = 0; i < buildingManager.orderOfStorages.Count; i++)
			{
				InitConstrIcon(buildingManager.orderOfStorages[i], subCategories[0].transform);
			}

			for (int i = 0; i < buildingManager.orderOfRoad.Count; i++)
			{
				InitConstrIcon(buildingManager.orderOfRoad[i], subCategories[1].transform);
			}

			for (int i = 0; i < buildingManager.orderOfWalls.Count; i++)
			{
				InitConstrIcon(buildingManager.orderOfWalls[i], subCategories[2].transform);
			}

			// Production icons are also handed to ConstructionMenu so its material filter can show
			// or hide them. Entries stay null for types skipped in a demo, and UpdateFilters skips
			// those.
			ConstructionMenu.instance.productionBuildings = new ConstructItem[buildingManager.orderOfProduction.Count];
			for (int i = 0; i < buildingManager.orderOfProduction.Count; i++)
			{
				ConstructionMenu.instance.productionBuildings[i] = InitConstrIcon(buildingManager.orderOfProduction[i], subCategories[3].transform);
			}

			for (int i = 0; i < buildingManager.orderOfCivic.Count; i++)
			{
				InitConstrIcon(buildingManager.orderOfCivic[i], subCategories[4].transform);
			}

			// Sized to every material type, but slot 0 is never filled and stays null; slot i
			// holds the material at matOrder[i].
			ConstructionMenu.instance.productionFilter = new ConstrFilterMatItem[MatManager.NumOfMatTypes()];
			for(int i = 1; i < MatManager.NumOfMatTypes(); i++)
			{
				ConstrFilterMatItem filterItem = Instantiate(productionFilterItemPrefab, productionFilter.transform).GetComponent<ConstrFilterMatItem>();
				Mats.Type matType = MatManager.instance.matOrder[i];
				filterItem.type = matType;
				filterItem.image.sprite = MatManager.instance.blueprints[(int)matType].icon;
				filterItem.popup.originalText = MatManager.instance.blueprints[(int)matType].nameSingular;
				filterItem.popup.SetPopupTextDontTranslate(MatManager.instance.blueprints[(int)matType].TranslatedNameSingular());
				ConstructionMenu.instance.productionFilter[i] = filterItem;
			}

			HideAllGhosts();
		}

		/// <summary>
		/// In demo builds, returns null without creating anything for blueprints not flagged
		/// isInDemo.
		/// </summary>
		private ConstructItem InitConstrIcon(Building.Type type, Transform parent)
		{
			if (GameManager.instance.isDemo && !BuildingManager.instance.blueprints[(int)type].isInDemo)
			{
				return null;
			}

			ConstructItem constItem = Instantiate(constructItemPrefab, parent).GetComponent<ConstructItem>();
			constItem.Fill(buildingManager.blueprints[(int)type]);
			return constItem;
		}

		/// <summary>
		/// Runs Fill again on every existing icon to refresh tech visibility and star state. Every
		/// child of each sub-category is expected to carry a ConstructItem.
		/// </summary>
		public void FillConstructionMenu()
		{
			for (int j = 0; j < subCategories.Length; j++)
			{
				for(int i = 0; i < subCategories[j].transform.childCount; i++)
				{
					ConstructItem build = subCategories[j].transform.GetChild(i).GetComponent<ConstructItem>();
					build.Fill(buildingManager.blueprints[(int)build.buildingType]);
				}
			}
		}

		/// <summary>
		/// Turning demolish on also sets constructType to none, which hides ghosts and line
		/// previews. Turning it off changes nothing else.
		/// </summary>
		public bool demolishing 
		{ 
			get
			{
				return _demolishing;
			}
			set
			{
				if (value)
				{
					constructType = Building.Type.none;
				}
				_demolishing = value;
			}
		}

		/// <summary>
		/// Assigning the current value does nothing. Assigning none hides ghosts, clears marks,
		/// hides hideOnDemolishMode and returns every line preview to its pool. Any other value
		/// shows that type's ghost.
		/// </summary>
		public Building.Type constructType
		{
			get
			{
				return _constructType;
			}
			set
			{
				if (_constructType == value)
				{
					return;
				}

				_constructType = value;

				if (_constructType == Building.Type.none)
				{
					HideAllGhosts();
					groundMarks.Clear();
					for (int j = 0; j < hideOnDemolishMode.Length; j++)
					{
						hideOnDemolishMode[j].SetActive(false);
					}
					for (int j = line.childCount - 1; j >= 0; j--)
					{
						line.GetChild(j).GetComponent<BuildingObject>().objectPool.Return(line.GetChild(j).gameObject);
					}
				}
				else
				{
					HideAllGhosts();
					ghost = allGhosts[(int)_constructType];
					ghost.gameObject.SetActive(true);
					// Written to the backing field directly, because the demolishing setter would
					// not clear the type but also has no reason to run here.
					_demolishing = false;
				}
			}
		}

		public void HideAllGhosts()
		{
			for (int t = 0; t < allGhosts.Length; t++)
			{
				if (allGhosts[t] != null)
				{
					allGhosts[t].gameObject.SetActive(false);
				}
			}
		}

		public void CancelConstruction()
		{
			constructType = Building.Type.none;
			demolishing = false;
		}

		/// <summary>
		/// Syncs the cached flag with the panel's real state, so the first Update only toggles it
		/// on a real change.
		/// </summary>
		private void OnEnable()
		{
			activeCategories = categories.activeSelf;
		}

		private void Update()
		{
			// Construction is suspended while a building, resource, enemy or unit is selected,
			// while the start screen is shown, or during the intro until the tech flag at index 51
			// is set. While suspended, each frame cancels any construction and hides the
			// categories and demolish-hidden objects.
			if (select.selectedBuilding != null || select.selectedResource != null || select.selectedEnemy != null || select.selectedUnits.Count > 0 || startGame.activeSelf || (SimManager.instance.sim.simData.isIntro && !SimManager.instance.sim.simData.tech[51]))
			{
				CancelConstruction();				

				if (activeCategories)
				{
					categories.SetActive(false);
				}

				activeCategories = false;

				for (int j = 0; j < hideOnDemolishMode.Length; j++)
				{
					hideOnDemolishMode[j].SetActive(false);
				}

				return;
			}
			
			if (!activeCategories)
			{
				categories.SetActive(true);
			}

			activeCategories = true;
			cancelButton.SetActive(constructType != Building.Type.none || demolishing);

			// With no type chosen, only demolish mode is handled. starObjects is cleared so a
			// stale line cannot be placed.
			if (constructType == Building.Type.none)
			{
				starObjects.Clear();
				if (demolishing) { Demolish(); }
				return;
			}

			Point mp = groundCamera.GetMousePoint();
			ghost.transform.position = Grid.PointToVec3(mp) + Utils.halfVec;

			Biome biome = Grid.instance.GetBiome(mp);
			BuildingBlueprint blueprint = buildingManager.blueprints[(int)_constructType];
			bool isLinear = blueprint.functionRoad || blueprint.functionWall;
			bool canBuild = true;
			Building existingBuilding = buildingManager.GetBuilding(mp);

			// Edge and river checks pass mp plus Grid.instance.offSet, while GetBiome and
			// GetBuilding take mp directly.
			if (blueprint.buildOnEdge != Biome.BiomeType.none && !Grid.instance.Surrounded4ByAny(mp + Grid.instance.offSet, (byte)blueprint.buildOnEdge))
			{
				canBuild = false;
			}

			if (blueprint.buildInRiver && !Grid.instance.IsNarrowRiver(mp + Grid.instance.offSet))
			{
				canBuild = false;
			}

			// Check if the building needs to be built in the radius of another building
			if (blueprint.buildOnlyInRangeOf != Building.Type.none)
			{
				int range = buildingManager.blueprints[(int)blueprint.buildOnlyInRangeOf].serviceReach;
				if (blueprint.buildOnlyInRangeOfMustBeOpen)
				{
					// Results are filtered again by exact Point.Distance within the required
					// type's serviceReach, and in this branch also by Status.open.
					Building[] buildings = buildingManager.FindBuildingsInRange(mp, range, blueprint.buildOnlyInRangeOf);
					if (!buildings.Any(x => x.status == Building.Status.open && Point.Distance(mp, x.point) <= range))
					{
						CursorInfo.forceString = Localize.Translate("Must be built near constructed {0}", buildingManager.blueprints[(int)blueprint.buildOnlyInRangeOf].TranslatedNameSingular());
						canBuild = false;
					}
				}
				else
				{
					Building[] buildings = buildingManager.FindBuildingsInRange(mp, range, blueprint.buildOnlyInRangeOf);
					if (!buildings.Any(x => Point.Distance(mp, x.point) <= range))
					{
						CursorInfo.forceString = Localize.Translate("Must be built near {0}", buildingManager.blueprints[(int)blueprint.buildOnlyInRangeOf].TranslatedNameSingular());
						canBuild = false;
					}
				}
			}

			// Some buildings can be built over others. Most notably roads.
			if (existingBuilding != null && !blueprint.canReplace.Contains(existingBuilding.type) && !blueprint.functionRoad)
			{
				// Roads are exempt from the occupied-tile rule. Any other type fails on a tile
				// whose building is not in its canReplace list.
				canBuild = false;
			}

			// Buildings can be built with restriction to some biomes (e.g. docks, watchtowers)
			if (biome != null && !blueprint.BiomeIsAllowed(biome.type))
			{
				//Allow linear objects to be built over an existing building (this is a bridge)
				if (!(isLinear && existingBuilding != null))
				{
					canBuild = false;
				}
			}

			// One city hall per 2 service radius.
			if (blueprint.functionCityHall && canBuild)
			{
				// Candidates are gathered within five areas, then a hall is rejected if any of
				// them is closer than twice serviceReach. For example, with serviceReach 10 a hall
				// 19 tiles away blocks placement and one 20 tiles away does not.
				Building[] otherHalls = BuildingManager.instance.FindBuildingsInRange(mp, Area.areaSize * 5, Building.Type.cityHall);
				foreach (Building b in otherHalls)
				{
					if (Point.Distance(b.point, mp) < (blueprint.serviceReach * 2))
					{
						CursorInfo.forceString = Localize.Translate("Too close to another city hall!");
						canBuild = false;
						break;
					}
				}

				// Each failed check overwrites CursorInfo.forceString, so the message from the
				// last failing check (houses, then water, then trees) is the one shown.
				int num = SimManager.instance.sim.areas.NumOfHouses(mp, blueprint.serviceReach);
				if (num == 0)
				{
					CursorInfo.forceString = Localize.Translate("No houses!");
					canBuild = false;
				}

				// Only the first two AvailableResources flags, reported as water and trees, block
				// placement; all four are listed in the hints further down.
				bool[] available = CityHallBuilding.AvailableResources(mp);
				if (!available[0])
				{
					CursorInfo.forceString = Localize.Translate("No water!");
					canBuild = false;
				}
				if (!available[1])
				{
					CursorInfo.forceString = Localize.Translate("No trees!");
					canBuild = false;
				}
			}

			if (blueprint.functionRefugeeCamp && canBuild)
			{
				Building[] otherCamps = BuildingManager.instance.FindBuildingsInRange(mp, Area.areaSize * 15, Building.Type.refugeeCamp);
				foreach (Building b in otherCamps)
				{
					// Camps need more than twice serviceReach between them. With reach 10, a camp
					// 20 tiles away is too close and one 21 tiles away is allowed.
					if (Point.Distance(b.point, mp) < (blueprint.serviceReach * 2 + 1))
					{
						CursorInfo.forceString = Localize.Translate("Too close to another refugee camp!");
						canBuild = false;
						break;
					}
				}
			}

			if (mp != lastMarksShownAt)
			{
				groundMarks.ShowConstructionMarks(mp, blueprint.type);
				lastMarksShownAt = mp;
			}

			if (canBuild)
			{
				GameCursor.instance.cursorType = GameCursor.CursorType.construct;

				// Linear types (roads and walls) refresh the ghost's star objects and default
				// starObjects to the single cursor tile.
				if (isLinear)
				{
					ghost.UpdateStarObjects(mp, blueprint);
					starObjects.Clear();
					starObjects.Add(mp);
				}
				// Road ghosts keep their own material; every other ghost is tinted green or red.
				if (!blueprint.functionRoad && ghost.meshRenderer != null)
				{
					ghost.meshRenderer.material = greenMat;
				}

				if (blueprint.functionBridge)
				{
					ghost.OrientBridge(mp);
				}

				if (blueprint.buildOnEdge != Biome.BiomeType.none)
				{
					ghost.OrientOnEdge(mp, blueprint.buildOnEdge);
				}
			}

			else
			{
				GameCursor.instance.cursorType = GameCursor.CursorType.noPassage;

				if (isLinear)
				{
					ghost.HideAllStarObjects();
				}
				
				if (!blueprint.functionRoad && ghost.meshRenderer != null)
				{
					ghost.meshRenderer.material = redMat;
				}
			}

			// The press tile is only recorded over a buildable tile and outside UI; from then on
			// mpDown.x > -1 marks an active drag.
			if (Input.GetMouseButtonDown(0) && canBuild && !MouseOverUI.IsMouseOverUI())
			{
				mpDown = groundCamera.GetMousePoint();
			}

			ConstructPathfinder pf = null;
			if (blueprint.constructInLine && mpDown.x > -1)
			{
				// Routes from the press tile to the cursor, with the press tile prepended. Paths
				// of two points or fewer keep the single-tile starObjects set above.
				pf = new ConstructPathfinder(mpDown, mp, UnitBlueprint.MovementType.ground, 2048);
				pf.path.Insert(0, mpDown);
				if (pf.path.Count > 2)
				{
                    starObjects.Clear();
					starObjects.AddRange(pf.path);
					for (int i = 0; i < pf.path.Count; i++)
					{
						// Preview objects are requested from the blueprint's pool only when line
						// has too few children, so they are reused across frames of one drag.
						if (line.childCount <= i)
						{
							blueprint.objectPool.Request(line).GetComponent<BuildingObject>().isGhost = true;
						}
						Transform go = line.GetChild(i);
						go.gameObject.SetActive(true);
						go.transform.position = Grid.PointToVec3(pf.path[i]) + Utils.halfVec;
						go.GetComponent<BuildingObject>().UpdateStarObjects(pf.path[i], blueprint);
					}
				
					for (int i = pf.path.Count - 1; i < line.childCount; i++)
					{
						line.GetChild(i).gameObject.SetActive(false);
					}

				}
			}

			// For line types, a non-empty starObjects overrides the earlier validity checks. Each
			// point is checked against its own biome at placement instead.
			if (blueprint.constructInLine && starObjects.Count > 0)
			{
				canBuild = true;
			}

			//Place building
			if (Input.GetMouseButtonUp(0) && canBuild && !MouseOverUI.IsMouseOverUI())
			{
				RectTransformRearranger.redraw = true;
				if (blueprint.constructInLine && starObjects.Count > 0)
				{
					// A point is built only if its biome exists and is allowed for the blueprint,
					// or is tree. The local constructType hides the property, so a gate
					// substitution applies to that point alone.
					foreach (Point point in starObjects)
					{
						Biome pointBiome = Grid.instance.GetBiome(point);
						if (pointBiome != null)
						{
							Building.Type constructType = _constructType;
							if (blueprint.BiomeIsAllowed(pointBiome.type) || pointBiome.type == Biome.BiomeType.tree)
							{
								// A wall drawn over a replaceable road becomes the matching gate
								// type.
								if (_constructType == Building.Type.palisade || _constructType == Building.Type.concreteWall)
								{
									Building temp = buildingManager.GetBuilding(point);
									if (temp != null && temp.type != _constructType && blueprint.canReplace.Contains(temp.type))
									{
										Ground.instance.buildingSpawner.Remove(point);
										SimManager.instance.sim.buildingsToDestroy.Add(temp);
										if (temp.GetBlueprint().functionRoad)
										{
											if (_constructType == Building.Type.palisade) { constructType = Building.Type.palisadeGate; }
											if (_constructType == Building.Type.concreteWall) { constructType = Building.Type.concreteGate; }
										}
									}
								}

								// A road drawn over a palisade or concrete wall becomes the
								// matching gate. Replaced buildings are removed from the spawner
								// and queued in buildingsToDestroy rather than destroyed here.
								if (_constructType == Building.Type.road || _constructType == Building.Type.gravelRoad)
								{
									Building temp = buildingManager.GetBuilding(point);
									if (temp != null && temp.type != _constructType && blueprint.canReplace.Contains(temp.type))
									{
										Ground.instance.buildingSpawner.Remove(point);
										SimManager.instance.sim.buildingsToDestroy.Add(temp);
										if (temp.type == Building.Type.palisade)
										{
											constructType = Building.Type.palisadeGate;
										}
										if (temp.type == Building.Type.concreteWall)
										{
											constructType = Building.Type.concreteGate;
										}
									}
								}

								// Clear trees if constructing linear buildings
								if (pointBiome.type == Biome.BiomeType.tree)
								{
									Diffs.Diff(point, Biome.BiomeType.arid, 0);
									Ground.instance.environs.DiffChanged(point);
								}

								Building building = buildingManager.AddBuilding(point, constructType);
								Ground.instance.buildingSpawner.SpawnBuilding(building);
								SimManager.instance.sim.simData.buildingsBuilt++;
							}
						}
					}
				}
				else
				{
					// A replaceable building under the cursor is removed first. Placing a palisade
					// or concrete wall over one yields the matching gate.
					Building temp = buildingManager.GetBuilding(mp);
					Building.Type placed = _constructType;

					// Clear trees unless the building leaves them standing
					if (biome != null && biome.type == Biome.BiomeType.tree && !blueprint.leaveTreeStanding)
					{
						Diffs.Diff(mp, Biome.BiomeType.arid, 0);
						Ground.instance.environs.DiffChanged(mp);
					}

					if (temp != null && blueprint.canReplace.Contains(temp.type))
					{
						Ground.instance.buildingSpawner.Remove(mp);
						SimManager.instance.sim.buildingsToDestroy.Add(temp);
						if (_constructType == Building.Type.palisade) { placed = Building.Type.palisadeGate; }
						if (_constructType == Building.Type.concreteWall) { placed = Building.Type.concreteGate; }
					}

					Building building = buildingManager.AddBuilding(mp, placed);
					// When AddBuilding returns null, nothing is spawned or counted.
					if (building != null)
					{
						SimManager.instance.sim.simData.buildingsBuilt++;
						Ground.instance.buildingSpawner.SpawnBuilding(building);
						// New workplaces other than walls at once take every worker FindWorkers
						// returns within searchForWorkersDistance.
						if (building.GetBlueprint().workerCapacity > 0 && !building.GetBlueprint().functionWall)
						{
							Unit[] nearbyWorkers = SimManager.instance.sim.areas.FindWorkers(mp, Construction.searchForWorkersDistance, building);
							if (nearbyWorkers != null)
							{
								foreach (Unit worker in nearbyWorkers)
								{
									worker.SetWorkplace(building);
								}
							}
						}
					}
				}

				Sound.instance.PlayInterface(6);
			}

			// Any left release ends the drag, whether or not something was placed, and returns all
			// line previews to their pools.
			if (Input.GetMouseButtonUp(0))
			{
				mpDown = new Point(-1, -1);
				for (int i = line.childCount - 1; i >= 0; i--)
				{
					line.GetChild(i).GetComponent<BuildingObject>().objectPool.Return(line.GetChild(i).gameObject);
				}
			}

			if (Input.GetMouseButtonUp(1))
			{
				CancelConstruction();
			}

			// Escape while dragging cancels outright. Otherwise it clears the type and re-enables
			// selection only if no other handler has already claimed the key through
			// EscResponse.alreadyCalled.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (Input.GetMouseButton(0))
				{
					CancelConstruction();
				}
				if (!EscResponse.alreadyCalled)
				{
					constructType = Building.Type.none;
					EscResponse.alreadyCalled = true;
                    select.enabled = true;
                }		
			}

			searchTime += Time.deltaTime;
			unlockWorkerSearch += Time.deltaTime;

			// Hints are recomputed at most every half second, and only when the cursor tile
			// changed and ground units can move onto it. While the cursor rests, the last
			// infoString keeps being shown.
			if (canBuild && constructType != Building.Type.none && UnitManager.instance.CanMoveOver(UnitBlueprint.MovementType.ground, mp))
			{
				if (searchTime > 0.5f && lastSearch != mp)
				{
					searchTime = 0.0f;

					List<string> strings = new List<string>();

					infoString = "";
					// The housekeeper count is skipped for walls, depots and city halls.
					if (blueprint.defaultDesiredworkers > 0 && !blueprint.functionWall && !blueprint.functionDepot &! blueprint.functionCityHall)
					{
						int workers = SimManager.instance.sim.areas.NumOfWorkersInRange(mp, Construction.searchForWorkersDistance, blueprint);

						if (workers == 0)
						{
							strings.Add(Localize.Translate("Warning! No available housekeepers!"));
						}
						else if (workers == 1)
						{
							strings.Add(Localize.Translate("1 housekeeper available."));
						}
						else
						{
							strings.Add(string.Format(Localize.Translate("{0} housekeepers available."), workers));
						}
					}

					List<int> needMat = new List<int>();
					// A material is listed as missing when the blueprint needs some of it and
					// LookForMaterial finds none within lookForMatRange.
					for (int m = 0; m < MatManager.NumOfMatTypes(); m++)
					{
						if (blueprint.ConstructionMaterials(null)[m] > 0 && SimManager.instance.sim.areas.LookForMaterial(mp, ActionConstruct.lookForMatRange, (Mats.Type)m).findResult == Areas.FindResult.notFound)
						{
							needMat.Add(m);
						}
					}
					if (needMat.Count > 0)
					{
						strings.Add(Localize.Translate("Missing materials:"));
						foreach (int i in needMat)
						{
							strings.Add("  " + MatManager.instance.blueprints[i].TranslatedNamePlural());
						}
					}

					//City Hall extra hints
					if (blueprint.functionCityHall)
					{
						bool[] available = CityHallBuilding.AvailableResources(mp);
						string availableString = Localize.Translate("Available resources:");
						if (available[0])
						{
							availableString += "  " + MatManager.instance.blueprints[(int)Mats.Type.water].TranslatedNamePlural();
						}
						if (available[1])
						{
							availableString += "  " + MatManager.instance.blueprints[(int)Mats.Type.wood].TranslatedNamePlural();
						}
						if (available[2])
						{
							availableString += "  " + MatManager.instance.blueprints[(int)Mats.Type.food].TranslatedNamePlural();
						}
						if (available[3])
						{
							availableString += "  " + MatManager.instance.blueprints[(int)Mats.Type.food].TranslatedNamePlural();
						}
						strings.Add(availableString);

						string missingString = Localize.Translate("Missing resources:");
						if (!available[0])
						{
							missingString += "  " + MatManager.instance.blueprints[(int)Mats.Type.water].TranslatedNamePlural();
						}
						if (!available[1])
						{
							missingString += "  " + MatManager.instance.blueprints[(int)Mats.Type.wood].TranslatedNamePlural();
						}
						if (!available[2])
						{
							missingString += "  " + MatManager.instance.blueprints[(int)Mats.Type.food].TranslatedNamePlural();
						}
						if (!available[3])
						{
							missingString += "  " + MatManager.instance.blueprints[(int)Mats.Type.food].TranslatedNamePlural();
						}
						strings.Add(missingString);

						int num = SimManager.instance.sim.areas.NumOfHouses(mp, blueprint.serviceReach);

						strings.Add(Localize.Translate("Number of houses:{0}", num));
					}

					lastSearch = mp;

					// Lines are joined with a newline after each one. With no lines, infoString
					// stays empty and CursorInfo is left untouched.
					if (strings.Count > 0)
					{
						string newSearch = "";
						for (int i = 0; i < strings.Count; i++)
						{
							newSearch += strings[i] + "\n";
						}
						infoString = newSearch;
					}
				}
			}
			else
			{
				infoString = "";
			}

			if (infoString != "")
			{
				CursorInfo.forceString = infoString;
			}
		}

		/// <summary>
		/// Also hides the demolish-hidden objects right away, since Update only hides them while
		/// construction is suspended.
		/// </summary>
		public void StartDemolishing()
		{
			demolishing = true;
			for (int j = 0; j < hideOnDemolishMode.Length; j++)
			{
				hideOnDemolishMode[j].gameObject.SetActive(false);
			}
		}

		public void StopDemolishing()
		{
			demolishing = false;
		}

		/// <summary>
		/// Runs from Update every frame in demolish mode. Holding the left button keeps clearing
		/// trees to arid and demolishing buildings as the cursor drags. The cursor shows demolish
		/// only over a tree or a building.
		/// </summary>
		private void Demolish()
		{
			GameCursor.CursorType cType = GameCursor.CursorType.noPassage;
			Point mp = groundCamera.GetMousePoint();
			Biome biome = Grid.instance.GetBiome(mp);
			if (biome != null && biome.type == Biome.BiomeType.tree)
			{
				cType = GameCursor.CursorType.demolish;
				if (Input.GetMouseButton(0))
				{
					Diffs.Diff(mp, Biome.BiomeType.arid, 0);
					Ground.instance.environs.DiffChanged(mp);
				}
			}

			Building building = buildingManager.GetBuilding(mp);
			if (building != null)
			{
				cType = GameCursor.CursorType.demolish;
				if (Input.GetMouseButton(0))
				{
					buildingManager.Demolish(mp);
				}
			}

			GameCursor.instance.cursorType = cType;

			// Escape or a right-button release leaves demolish mode, unless another handler
			// already claimed the Escape this frame.
			if (Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonUp(1))
			{
				if (!EscResponse.alreadyCalled)
				{
					demolishing = false;
					EscResponse.alreadyCalled = true;
					select.enabled = true;
				}
			}
		}
	}
}
