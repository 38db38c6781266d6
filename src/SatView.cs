/*
 * Mirrors the simulation onto the orbital view while the simulation is not running. Each
 * FixedUpdate redraws nuke-carrying units and, when no pass is in progress, starts a coroutine
 * that adds, updates and removes pooled markers keyed by tile point for buildings, enemy piles,
 * attack and giant skulls, and units. The coroutine yields after every maxBatch items and waits
 * while the simulation runs, which spreads the work across frames. allDone keeps at most one pass
 * alive. ShowImmediate, Interupt and Clear stop the pass and reset these flags, and Clear also
 * empties every pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Brinetor
{
	// @SatView
	//
	// handles all updates to the sat view on client side.
	// creates and destroys object pools based on sim data.
	//
	// runs on client only.

	public partial class SatView : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Start, so it is null before then.
		/// </summary>
		public static SatView instance;

		// @HELP objects on the sat view
		public Dictionary<Point, SatBuilding> buildings = new Dictionary<Point, SatBuilding>();
		/// <summary>
		/// Parent of the requested building markers; Clear returns all of its children to
		/// buildingPool.
		/// </summary>
		public Transform buildingMaster;
		public ObjectPool buildingPool;
		public Vector3 buildingScale, iconScale, wallScale, roadScale;

		/// <summary>
		/// Checked both when a marker is created and on every later pass, so a pile that drops
		/// below this loses its marker on the next pass.
		/// </summary>
		public float minBugPresence = 10; // below this in sim, won't get a shadow dude

		/// <summary>
		/// One marker per tile: units on the same point share the first marker created there, with
		/// its material chosen by SetMat for that point.
		/// </summary>
		public Dictionary<Point, SatUnit> units = new Dictionary<Point, SatUnit>();
		public Transform unitMaster;
		public ObjectPool unitPool;
		public Vector3 unitScale, nukeScale;

		public Material housekeeperSelectedMat, housekeeperUnSelectedMat, soldierSelectedMat, soldierUnSelectedMat, vehicleSelectedMat, vehicleUnSelectedMat;
		public Material buildingSelectedMat, buildingUnSelectedMat, buildingDepotMat, nukeMat;

		public Dictionary<Point, EnemySatObject> enemies = new Dictionary<Point, EnemySatObject>();
		public Transform enemyMaster;
		public ObjectPool enemyPool;

		/// <summary>
		/// Skull markers are kept by list position, not by point; each pass reassigns them in order
		/// to the current skull points.
		/// </summary>
		public List<SatBugAttack> bugAttacks = new List<SatBugAttack>();
		public Transform bugAttackMaster;
		public ObjectPool bugAttackPool;

		public Transform nukeBoomMaster;

		/// <summary>
		/// True when no ShowSatView pass is in progress. FixedUpdate clears it before starting a
		/// pass, and the pass sets it back at its end.
		/// </summary>
		[HideInInspector]
		public bool allDone = true;

		/// <summary>
		/// Tiles that have held a nuke marker; DrawNukes drops an entry once UnitsOnTile finds
		/// nothing there and the marker is returned.
		/// </summary>
		List<Point> nukeList = new List<Point>();

		/// <summary>
		/// Items handled since the last yield. It is shared by the three counted loops, so the
		/// budget carries over from one section to the next.
		/// </summary>
		int batchCount;
		/// <summary>
		/// When true at the end of a pass, ZoomChange runs once and the flag is cleared.
		/// </summary>
		[HideInInspector]
		public static bool zoomChanged;

		/// <summary>
		/// When set, the counted loops never yield, so the next pass finishes in the frame it
		/// starts; it is cleared at the end of that pass.
		/// </summary>
		bool flushAll;
		/// <summary>
		/// With 256, the 257th increment since a reset triggers the yield, and that happens before
		/// the item is handled.
		/// </summary>
		int maxBatch = 256;

		void Start()
		{
			instance = this;
		}

		/// <summary>
		/// Nothing is drawn while the simulation is absent or running. Nukes are redrawn on every
		/// call, while a full pass starts only after the previous one has finished.
		/// </summary>
		void FixedUpdate()
		{
			if (SimManager.instance.sim == null)
				return;
			if (SimManager.instance.SimIsRunning())
				return;

			// won't aggregate nukes, but that's ok, they'll be few
			DrawNukes();

			// @OPTIMISATION was a problem here where this function would run multiple times
			if (allDone)
			{
				// Cleared before StartCoroutine because the coroutine runs synchronously up to its
				// first yield. With flushAll on, the pass can set the flag back to true within
				// this same call.
				allDone = false;
				StartCoroutine(ShowSatView());
			}
		}

		/// <summary>
		/// Walks units backward, placing or moving a marker for each unit that has a nuke and
		/// nonzero health. It then removes markers for tracked nuke tiles where UnitsOnTile finds
		/// nothing.
		/// </summary>
		void DrawNukes()
		{
			for (int i = SimManager.instance.sim.safeListUnits.Count - 1; i >= 0; i--)
			{
				// Skips any index that is past the end if the list has fewer entries than
				// expected.
				if (i > SimManager.instance.sim.safeListUnits.Count - 1)
					continue;
				Unit unit = SimManager.instance.sim.safeListUnits[i];
				if (unit.HasNuke() && unit.Health() != 0)
				{
					// A new marker is sized with nukeScale. A marker already on the tile is only
					// moved, recoloured and resized for zoom, and keeps its base size.
					if (!units.ContainsKey(unit.point))
					{
						GameObject obj = unitPool.Request(unitMaster);
						SatUnit satUnit = obj.GetComponent<SatUnit>();
						obj.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(unit.point, 2);
						obj.transform.LookAt(Vector3.zero);
						
						units.Add(unit.point, satUnit);
						satUnit.point = unit.point;
						
						SetMat(satUnit, unit.point);
						
						satUnit.orbitResize.baseSize = nukeScale.x;
						satUnit.orbitResize.ResizeUpdate();
						
						if (!nukeList.Contains(unit.point))
							nukeList.Add(unit.point);
					} else
					{
						if (units.TryGetValue(unit.point, out SatUnit val))
						{
							val.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(unit.point, 2);
							val.transform.LookAt(Vector3.zero);
							SetMat(val, unit.point);
							if (!nukeList.Contains(unit.point))
								nukeList.Add(unit.point);
							val.orbitResize.ResizeUpdate();
						}
					}
				}
			}
			// Runs backward so RemoveAt does not shift entries still to be checked. An entry with
			// no marker in units stays in the list.
			for (int i = nukeList.Count - 1; i >= 0; i--)
			{
				if (UnitManager.instance.UnitsOnTile(nukeList[i], true).Length == 0)
				{
					if (units.TryGetValue(nukeList[i], out SatUnit val))
					{
						units.Remove(nukeList[i]);
						unitPool.Return(val.gameObject);
						nukeList.RemoveAt(i);
					}
				}
			}
		}

		/// <summary>
		/// Reused each pass to collect keys, because a dictionary cannot be changed while it is
		/// being enumerated.
		/// </summary>
		List<Point> buildingsToRemove = new List<Point>();
		List<Point> enemiesToRemove = new List<Point>();
		List<Point> unitsToRemove = new List<Point>();

		/// <summary>
		/// Runs in a fixed order: buildings, enemies, skulls, units, then the zoom resize. Each
		/// section adds markers for new sim entries and removes markers whose entries are gone.
		/// </summary>
		IEnumerator ShowSatView()
		{
			batchCount = 0;

			// BUILDINGS
			for (int i = SimManager.instance.sim.safeListBuildings.Count - 1; i >= 0; i--)
			{
				// The building list can shrink during the yields below, so stale indices are skipped.
				if (i >= SimManager.instance.sim.safeListBuildings.Count)
					continue;
				Building building = SimManager.instance.sim.safeListBuildings[i];

				{
					if (!flushAll)
					{
						batchCount++;
						if (batchCount > maxBatch)
						{
							batchCount = 0;
							// The do-while always waits at least one frame, then keeps waiting for
							// as long as the simulation is running.
							do yield return null; while (SimManager.instance.SimIsRunning());
						}
					}
				}

				// The scale is chosen by first match: road, then wall, then a blueprint without
				// satMat, otherwise icon. A blueprint flagged as both road and wall gets
				// roadScale.
				if (!buildings.ContainsKey(building.point))
				{
					// this case is a grey dot for a building that the sensors have found that the player doesn't have
					// or a very small model of the building
					GameObject obj = buildingPool.Request(buildingMaster);
					obj.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(building.point, 1);
					SatBuilding satBuilding = obj.GetComponent<SatBuilding>();
					if (building.GetBlueprint().functionRoad)
					{
						obj.transform.localScale = roadScale;
						satBuilding.orbitResize.baseSize = roadScale.x;
					}
					else if (building.GetBlueprint().functionWall)
					{
						obj.transform.localScale = wallScale;
						satBuilding.orbitResize.baseSize = wallScale.x;
					}
					else if (BuildingManager.instance.blueprints[(int)building.type].satMat == null)
					{
						obj.transform.localScale = buildingScale;
						satBuilding.orbitResize.baseSize = buildingScale.x;
					}
					else
					{
						obj.transform.localScale = iconScale;
						satBuilding.orbitResize.baseSize = iconScale.x;
					}
					obj.transform.LookAt(Vector3.zero);
					satBuilding.point = building.point;
					satBuilding.orbitResize.ResizeUpdate();
					buildings.Add(building.point, satBuilding);
					// Selection state is 1 only for the marker at the selected building's point,
					// and 0 otherwise.
					if (Select.instance.selectedBuilding != null && Select.instance.selectedBuilding.point == building.point)
					{
						satBuilding.SetSelected(1, building.type);
					}
					else
					{
						satBuilding.SetSelected(0, building.type);
					}
				}
				else
				{
					if (buildings.TryGetValue(building.point, out SatBuilding val))
					{
						// The marker takes the current building type, so a different building at
						// the same point is reflected in it.
						val.btype = building.type;
						if (Select.instance.selectedBuilding != null && Select.instance.selectedBuilding.point == val.point)
						{
							val.SetSelected(1, building.type);
						}
						else
						{
							val.SetSelected(0, building.type);
						}
					}
				}
			}

			// delete blocked/destroyed buildings
			buildingsToRemove.Clear();
			// ToList copies the values before markers are returned, and the keys are removed
			// afterwards. Removal is decided by the sim's building dictionary, not by
			// safeListBuildings.
			foreach (SatBuilding satBuilding in buildings.Values.ToList())
			{
				if (!SimManager.instance.sim.simData.buildings.ContainsKey(satBuilding.point))
				{
					buildingsToRemove.Add(satBuilding.point);
					buildingPool.Return(satBuilding.gameObject);
				}
			}
			foreach (Point p in buildingsToRemove)
				buildings.Remove(p);

			// ENEMIES
			for (int i = SimManager.instance.sim.safeListEnemies.Count - 1; i >= 0; i--)
			{
				if (i >= SimManager.instance.sim.safeListEnemies.Count)
					continue;
				Point pnt = SimManager.instance.sim.safeListEnemies[i];

				{
					if (!flushAll)
					{
						batchCount++;
						if (batchCount > maxBatch)
						{
							batchCount = 0;
							do yield return null; while (SimManager.instance.SimIsRunning());
						}
					}
				}

				if (!enemies.ContainsKey(pnt))
				{
					// Piles below minBugPresence get no marker; the continue skips only the
					// creation step.
					if (SimManager.instance.sim.horde.NumOfEnemies(pnt) < minBugPresence)
						continue;
					GameObject obj = enemyPool.Request(enemyMaster);
					obj.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(pnt, 0);
					obj.transform.LookAt(Vector3.zero);
					EnemySatObject satEnemy = obj.GetComponent<EnemySatObject>();
					satEnemy.point = pnt;
					satEnemy.UpdateImage();
					enemies.Add(pnt, satEnemy);
					satEnemy.orbitResize.ResizeUpdate();
				}
			}

			// manage piles of enemies
			enemiesToRemove.Clear();
			// Enumerates the dictionary directly, so removals are deferred to enemiesToRemove.
			// Markers that stay refresh their image on every pass.
			foreach (KeyValuePair<Point, EnemySatObject> satEnemy in enemies)
			{
				if (SimManager.instance.sim.horde.NumOfEnemies(satEnemy.Key) < minBugPresence)
				{
					enemyPool.Return(satEnemy.Value.gameObject);
					enemiesToRemove.Add(satEnemy.Key);
					continue;
				}
				satEnemy.Value.UpdateImage();
			}
			foreach (Point p in enemiesToRemove)
				enemies.Remove(p);

			// giants and attacks get red skulls until there is no more stuff alive!

			List<Point> rolling = new List<Point>();
			// Skull points come from attacks whose ShoWskull is true, with duplicates kept, then
			// from giants with health above zero whose point is not already listed.
			for (int i = 0; i < SimManager.instance.sim.simData.bugAttacks.Count; i++)
			{
				if (SimManager.instance.sim.simData.bugAttacks[i].ShoWskull())
					rolling.Add(SimManager.instance.sim.simData.bugAttacks[i].point);
			}

			for (int i = SimManager.instance.sim.simData.giants.Count - 1; i >= 0; i--)
			{
				if (SimManager.instance.sim.simData.giants[i].Health() > 0 && !rolling.Contains(SimManager.instance.sim.simData.giants[i].point))
				{
					rolling.Add(SimManager.instance.sim.simData.giants[i].point);
				}
			}

			// Existing skull markers are reused by index and moved, and only the shortfall is
			// requested. For example, with 5 markers and 3 points, markers 0 to 2 move and the
			// loop below returns markers 4 and 3.
			for (int i = 0; i < rolling.Count; i++)
			{
				if (bugAttacks.Count > i)
				{
					bugAttacks[i].point = rolling[i];
					bugAttacks[i].transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(rolling[i], 3);
					bugAttacks[i].transform.LookAt(Vector3.zero);
				}
				else
				{
					GameObject obj = bugAttackPool.Request(bugAttackMaster);
					SatBugAttack satBug = obj.GetComponent<SatBugAttack>();
					satBug.point = rolling[i];
					obj.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(rolling[i], 3);
					obj.transform.LookAt(Vector3.zero);
					bugAttacks.Add(satBug);
				}
			}

			// delete any old skulls
			for (int i = bugAttacks.Count - 1; i >= rolling.Count; i--)
			{
				bugAttackPool.Return(bugAttacks[i].gameObject);
				bugAttacks.RemoveAt(i);
			}

			// UNITS

			for (int i = SimManager.instance.sim.safeListUnits.Count - 1; i >= 0; i--)
			{
				if (i > SimManager.instance.sim.safeListUnits.Count - 1)
					continue;
				Unit unit = SimManager.instance.sim.safeListUnits[i];

				{
					if (!flushAll)
					{
						batchCount++;
						if (batchCount > maxBatch)
						{
							batchCount = 0;
							do yield return null; while (SimManager.instance.SimIsRunning());
						}
					}
				}

				// Seated crew get no marker of their own, and units with zero health are skipped.
				if (!unit.IsSeatedCrew())
				{
					if (unit.Health() != 0)
					{
						// Only a new marker gets a size: nuke and rocket units use nukeScale and
						// all others use unitScale. A marker already on the tile is moved and
						// recoloured but keeps its size.
						if (!units.ContainsKey(unit.point))
						{
							GameObject obj = unitPool.Request(unitMaster);
							SatUnit satUnit = obj.GetComponent<SatUnit>();
							obj.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(unit.point, 2);
							obj.transform.LookAt(Vector3.zero);

							units.Add(unit.point, satUnit);
							satUnit.point = unit.point;
							SetMat(satUnit, unit.point);
							if (unit.type == Unit.Type.nuke || unit.type == Unit.Type.rocket)
							{
								satUnit.orbitResize.baseSize = nukeScale.x;
							}
							else
								satUnit.orbitResize.baseSize = unitScale.x;
							satUnit.orbitResize.ResizeUpdate();
						}
						else
						{
							if (units.TryGetValue(unit.point, out SatUnit val))
							{
								val.transform.position = Orbital.instance.orbitalCamera.PointToSurfaceVec(unit.point, 2);
								val.transform.LookAt(Vector3.zero);
								SetMat(val, unit.point);
							}
						}
					}
				}
			}

			unitsToRemove.Clear();
			// A marker stays while any living unit remains on its tile, including a seated one.
			foreach (SatUnit val in units.Values)
			{
				if (UnitManager.instance.UnitsOnTile(val.point, true).Length == 0)
				{
					unitsToRemove.Add(val.point);
					unitPool.Return(val.gameObject);
				}
			}
			foreach (Point p in unitsToRemove)
				units.Remove(p);

			// Zoom changes wait until a pass finishes. ZoomChange then resizes every unit, enemy
			// and building marker.
			if (zoomChanged)
			{
				zoomChanged = false;
				ZoomChange();
			}

			// allow interruption
			flushAll = false;

			// done - used to allow coroutine to restart, not reentrant
			allDone = true;

			yield return null;
		}

		/// <summary>
		/// Stops the pass, returns every marker under the four master transforms to its pool, and
		/// empties the matching collections. It then calls Utils.DeleteChildren on each pool and
		/// lets FixedUpdate start a fresh pass.
		/// </summary>
		public void Clear()
		{
			flushAll = false;
			StopAllCoroutines();

			buildingPool.ReturnAll(buildingMaster);
			buildings.Clear();
			Utils.DeleteChildren(buildingPool.transform);

			unitPool.ReturnAll(unitMaster);
			units.Clear();
			Utils.DeleteChildren(unitPool.transform);

			enemyPool.ReturnAll(enemyMaster);
			enemies.Clear();
			Utils.DeleteChildren(enemyPool.transform);

			bugAttackPool.ReturnAll(bugAttackMaster);
			bugAttacks.Clear();
			Utils.DeleteChildren(bugAttackPool.transform);

			allDone = true;
		}

		/// <summary>
		/// The next FixedUpdate starts a pass that never yields partway through, and Interupt is
		/// ignored until that pass ends.
		/// </summary>
		public void ShowImmediate()
		{
			// cancel the running process
			StopAllCoroutines();
			// allow FixedUpdate to restart the coroutine
			allDone = true;
			// set flag to update everything immediately
			flushAll = true;
		}

		/// <summary>
		/// Does nothing during a flush. Otherwise it abandons the current pass, which the next
		/// FixedUpdate restarts from the beginning with batchCount reset.
		/// </summary>
		public void Interupt()
		{
			if (flushAll)
				return;
			StopAllCoroutines();
			allDone = true;
		}

		public void ZoomChange()
		{
			foreach (SatUnit obj in units.Values)
			{
				obj.orbitResize.ResizeUpdate();
			}
			foreach (EnemySatObject obj in enemies.Values)
			{
				obj.orbitResize.ResizeUpdate();
			}
			foreach (SatBuilding obj in buildings.Values)
			{
				obj.orbitResize.ResizeUpdate();
			}

		}
	}
}
