/*
 * Drives one unit to build or repair one building. Each Advance checks whether every blueprint
 * material has been delivered; repairs skip that check and end once health reaches the blueprint
 * hitpoints. When nothing is missing, the unit stands at an approach tile and repairs with a rate
 * scaled from the blueprint. Otherwise LookForMats picks a source, the unit fetches from a store
 * or queues free gathering, then carries to the approach tile and drops. The building's
 * constructors list tracks the units working on it, and finishing completes each of their
 * construct actions for this point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Brinetor
{
	[Serializable]
	public class ActionConstruct : ActionBuilding
	{
		/// <summary>
		/// Search radius that LookForMaterial uses, first around the unit and then around the site.
		/// </summary>
		[NonSerialized]
		public static int lookForMatRange = 30;
		/// <summary>
		/// One entry per unit of material to collect from matSource, so repeated entries are
		/// counts.
		/// </summary>
		public List<Mats.Type> pickupList;
		[NonSerialized]
		public float grabTime;
		[NonSerialized]
		public Areas.MatFound matSource;
		/// <summary>
		/// Tile the unit works or drops from: the site itself, or for wall blueprints a neighbour
		/// chosen by Around8PointPreferNoBugs. Null means choose again.
		/// </summary>
		public Point approach;
		[NonSerialized]
		int timesDisposed;
		//first phase gather needed items, prefer the closest building for it.
		//second phase = pick up mats now that all are there, move to the construction site and put it in
		public ActionConstruct (Unit unit, Building building)
		{
			type = Type.construct;
			this.unit = unit;
			this.building = building;
			pickupList = new List<Mats.Type> ();
			buildingPoint = building.point;
			// Registers the unit on the site so that finishing the building can complete this
			// action.
			if (building.constructors == null) {
				building.constructors = new List<Unit> ();
			}
			if (!building.constructors.Contains (unit)) {
				building.constructors.Add (unit);
			}
			approach = null;
			matSource.findResult = Areas.FindResult.notFound;
			matSource.building = null;
			matSource.gather = null;
			if (building.constructionSite != null) {
				building.constructionSite.passed = true;
			}
		}
		public override void Advance (float stepTime)
		{
			base.Advance(stepTime);
			// The base completes the action when the site is gone, and then nothing is left to build.
			if (!IsStillValid ()) return;
			// Cleared every step, so the flag is true only on steps that repair or drop mats.
			playingSound = false;
			BuildingBlueprint blueprint = BuildingManager.instance.blueprints [(int) building.type];
			bool blankSite = true;			
			// blankSite stays true when every delivered count meets the blueprint need, or in the
			// repair branch while health is still short. Needing 4 of a material with 3 delivered
			// makes it false.
			if (building.status == Building.Status.construction) {
				for (int i = 0; i < MatManager.NumOfMatTypes (); i++) {
					if (building.constructionSite.delivered [i] < blueprint.ConstructionMaterials(building.point) [i]) {
						blankSite = false;
						break;
					}
				}
			} else { //repairing
				if (building.Health() >= blueprint.hitpoints) {
					Complete ();
					return;
				}
			}
			if (blankSite) {
				// The approach tile is chosen once and kept until a drop clears it.
				if (approach == null) {
					Point ap = null;
					if (building.GetBlueprint ().functionWall) {
						ap = Grid.Around8PointPreferNoBugs (building.point, unit.point, unit.GetBlueprint ().movementType);
					} else {
						ap = building.point;
					}
				if (ap == null) {
						approach = building.point;
				} else {
					approach = ap;
				}}
				if (unit.point != approach) {
					unit.InsertMoveTo (approach, ActionMoveTo.MovePriority.low, 0.4f, this);
					return;
				}
				float time;

				// Each step repairs hitpointConstructMultipler × stepTime, unless at that rate the
				// build would take longer than maxConstructTime. In that case the rate becomes
				// hitpoints / maxConstructTime. With 1000 hitpoints, a multiplier of 10 and a
				// maximum of 50, 1000/10 = 100 exceeds 50, so the rate is 1000/50 = 20 per second.
				if (blueprint.dontLimitConstructTime) {
					time = stepTime;
				} else {
					time = BuildingManager.hitpointConstructMultipler * stepTime;
					if (blueprint.hitpoints / BuildingManager.hitpointConstructMultipler > BuildingManager.maxConstructTime) {
						time = blueprint.hitpoints / BuildingManager.maxConstructTime * stepTime;
					}
				}
				building.Repair (time);
				playingSound = true;

				// At full health the site is finished, then every registered constructor's
				// construct action for this same point is completed and the list is cleared. Both
				// loops run backwards, which keeps indices valid if Complete shrinks these lists.
				if (building.Health () >= blueprint.hitpoints) {
					if (building.status == Building.Status.construction) {
						building.FinishConstruction ();
					}
					if (building.constructors != null && building.constructors.Count > 0) {
						for (int y = building.constructors.Count - 1; y >= 0; y--) {
							if (building.constructors [y].actions.Count > 0) {
								for (int z = building.constructors [y].actions.Count - 1; z >= 0; z--) {
									if (building.constructors [y].actions [z].type == Action.Type.construct && ((ActionConstruct)building.constructors [y].actions [z]).buildingPoint == buildingPoint) {
										building.constructors [y].actions [z].Complete ();
											break;
									}
								}
							}
						}
						building.constructors.Clear ();
						}
					Complete ();
				}
			} else {
				// The unit carries nothing usable for this site: it first gets rid of any load,
				// otherwise it finds a source and fetches from it.
				if (!unit.mats.ContainsMatForConstruction (building)) {
					if (unit.mats.TotalNumOfMats () > 0) {
						unit.DisposeOfMats ();
						timesDisposed++;
						if (timesDisposed > 4) {
							unit.mats.DestroyAllMats ();

							timesDisposed = 0;
						}
						return;
					} else {
						if (matSource.findResult == Areas.FindResult.notFound) {
							LookForMats ();
						}
						// With no source or nothing to pick up, the unit walks to the site if its
						// needs are already delivered or on the way, and otherwise gives up.
						if ((matSource.findResult == Areas.FindResult.notFound || pickupList.Count == 0)) {
							if (building.constructionSite.AllMatsDeliveredOrComing ()) {
								unit.InsertMoveTo (building.point, ActionMoveTo.MovePriority.low, this); 
							} else {
								//Not found in any area
								Complete ();
							}
							return;
						}
						if (matSource.findResult == Areas.FindResult.foundInBuilding) {
							if (unit.point != matSource.building.point) {
								unit.InsertMoveTo (matSource.building.point, ActionMoveTo.MovePriority.low, 0.4f, this);
								return;
							} else {
								// Takes one unit per list entry, so repeated entries transfer
								// repeated units.
								for (int i = 0; i < pickupList.Count; i++) {
									MatContainer.TransferMats (matSource.building.storage, unit.mats, pickupList [i], 1);
								}
								pickupList.Clear ();
								matSource.findResult = Areas.FindResult.notFound;
								return;
							}
						}
						if (matSource.findResult == Areas.FindResult.foundGather) {
							// The gather amount counts only entries that match the biome's
							// resource and are gather resources. The gathering action goes to the
							// front of the unit's list.
							Mats.Type type = Grid.instance.GetBiome (matSource.gather).resource;
							int amount = 0;
							for (int i = 0; i < pickupList.Count; i++) {
								if (type == pickupList [i] && MatManager.instance.blueprints [(int)pickupList [i]].isGatherResource) {
									amount++;
								}
							}
							unit.actions.Insert (0, new ActionGatherResourceFree (unit, type, matSource.gather, amount));
							matSource.findResult = Areas.FindResult.notFound;
							pickupList.Clear ();
							return;
						}
				}}
				
				// Once grabTime reaches dropTime, each material still short is taken from the unit
				// up to the shortfall, and the count RemoveMats returns is added to delivered.
				// With a need of 5, 2 delivered and 4 carried, it asks for 3.
				if ((approach != null && unit.point == approach)) {
					if (grabTime >= ActionDeliverMats.dropTime) {
						for (int i = 0; i < MatManager.NumOfMatTypes (); i++) {
							if (blueprint.ConstructionMaterials(building.point) [i] != 0) {
								int mats = blueprint.ConstructionMaterials(building.point) [i] - building.constructionSite.delivered [i];
								if (mats >= 1) {
									int used = unit.mats.RemoveMats ((Mats.Type)i, mats);

									building.constructionSite.delivered [i] += used;
									playingSound = true;
								}
							}
						}
						pickupList.Clear ();
						matSource.findResult = Areas.FindResult.notFound;
						approach = null;
					} else {
						grabTime += stepTime;
					}
				} else {
					// The unit is not at the approach tile yet. It picks one, falls back to the
					// site tile when no neighbour is found, and moves there.
					if (approach == null || unit.point != approach) {
						Point ap = null;
						if (building.GetBlueprint().functionWall) {
							ap = Grid.Around8PointPreferNoBugs (building.point, unit.point, unit.GetBlueprint ().movementType);
						} else {
							ap = building.point;
						}
					if (ap == null) {
							approach = building.point;
							unit.InsertMoveTo (building.point, ActionMoveTo.MovePriority.low, 0.4f, this);
						return;
						}
						approach = ap;
						unit.InsertMoveTo (ap, ActionMoveTo.MovePriority.low, 0.4f, this);}
				}
			}
		}
		public override bool IsStillValid ()
		{
			// Only exactly full health counts as nothing left to build or repair.
			if (building.Health () == building.GetBlueprint().hitpoints) {
				return false;
				}
			return base.IsStillValid (); //for removed units
		}
		/// <summary>
		/// Rebuilds pickupList from scratch. For each material still short, it searches near the
		/// unit and then near the site, and keeps the first source found for later materials. Finds
		/// in a store are capped by what the store has available and by the unit's free capacity;
		/// gather finds are capped only by free capacity.
		/// </summary>
		void LookForMats ()
		{
			pickupList.Clear ();
			matSource.findResult = Areas.FindResult.notFound;
			BuildingBlueprint blueprint = BuildingManager.instance.blueprints [(int)building.type];
			int constructs = 0;
			if (blueprint.constructInLine) {
				// For line-built blueprints, counts construction sites of this type, passing the
				// unit's capacity plus 5.
				constructs = SimManager.instance.sim.areas.ConstructionSites (building.point, unit.mats.capacity + 5, building.type);
			}
			for (int i = 0; i < MatManager.NumOfMatTypes (); i++) {
				int needed = 0;
				if (blueprint.ConstructionMaterials (building.point) [i] > 0) { //also for repair, where the site does not require mats
					if (blueprint.constructInLine) {
						// When no line sites are counted, or this site already has enough of the
						// material, the need is just the shortfall.
						if (constructs == 0 || building.constructionSite.DeliveredOrComingMat (i) >= blueprint.ConstructionMaterials (building.point) [i]) {
							needed = blueprint.ConstructionMaterials (building.point) [i] - building.constructionSite.DeliveredOrComingMat (i);
						} else {
							// Needs for line sites scale with the number of sites, for a material
							// this site still lacks.
							needed = constructs * blueprint.ConstructionMaterials (building.point) [i];
						}
					} else {
						needed = blueprint.ConstructionMaterials (building.point) [i] - building.constructionSite.DeliveredOrComingMat (i);
					}
				}
				if (needed >= 1) {
					if (matSource.findResult == Areas.FindResult.notFound) {
						// Searches only while no source is held, so a source found for an earlier
						// material is reused.
						matSource = SimManager.instance.sim.areas.LookForMaterial (unit.point, lookForMatRange, (Mats.Type)i, unit);
					}
					if (matSource.findResult == Areas.FindResult.notFound) {
						matSource = SimManager.instance.sim.areas.LookForMaterial (building.point, lookForMatRange, (Mats.Type)i, unit);
					}
					if (matSource.findResult != Areas.FindResult.notFound) {
						if (matSource.findResult == Areas.FindResult.foundInBuilding) {
							int amountAvailable = matSource.building.storage.NumOfMats (i, MatContainer.MatAmountParam.available);
							if (needed > amountAvailable) {
								needed = amountAvailable;
							}
							if (needed > unit.mats.TotalFreeCapacity ()) {
								needed = unit.mats.TotalFreeCapacity ();
							}
							if (needed > 0) {
								if (building.constructors == null) {
									building.constructors = new List<Unit> ();
								}
								if (!building.constructors.Contains (unit)) {
									building.constructors.Add (unit);
								}
								for (int a = 0; a < needed; a++) {
									pickupList.Add ((Mats.Type)i);
								}
							}
						} 
						if (matSource.findResult == Areas.FindResult.foundGather) {
							if (needed > unit.mats.TotalFreeCapacity ()) {
								needed = unit.mats.TotalFreeCapacity ();
							}
							if (needed > 0) {
								if (building.constructors == null) {
									building.constructors = new List<Unit> ();
								}
								if (!building.constructors.Contains (unit)) {
									building.constructors.Add (unit);
								}
								for (int a = 0; a <= needed; a++) { //one extra to prevent it from dropping all materials to tiny degree all the time
									pickupList.Add ((Mats.Type)i);
								}
								break; //One type of gather resource a time
							}
						}
					}
					
				}
			}
		}
		/// <summary>
		/// Unregisters from the site before handing the action back. For line-built blueprints and
		/// a living unit with no other construct action scheduled, it then queues a different site
		/// found by FindConstructionSite from the unit's point.
		/// </summary>
		public override void Complete ()
		{
			if (building.constructors != null) {
				building.constructors.Remove (unit);
			}
			pickupList.Clear ();
			base.Complete ();
			if (building.GetBlueprint().constructInLine && unit.Health () > 0) {
				if (!unit.ActionTypeScheduled (Action.Type.construct)) {
					Building newSite = (Building)SimManager.instance.sim.areas.FindConstructionSite (unit.point, 5, unit, building.GetBlueprint().continueConstruction);
					if (newSite != null && newSite.point != building.point) {
						unit.actions.Add (new ActionConstruct (unit, newSite));
					}
				}
			}
		}
		public override string InfoText () {
			if (building.status == Building.Status.construction) {
				return Localize.Translate ("construct") + " " + Localize.Translate (BuildingManager.instance.blueprints [(int)building.type].nameSingular);
			} else {
				return Localize.Translate ("repair") + " " + Localize.Translate (BuildingManager.instance.blueprints [(int)building.type].nameSingular);
			}
		}
		public override void AfterLoad () {
			base.AfterLoad ();
			if (building.constructors == null) { //Hack for old saves
				building.constructors = new List<Unit> ();
			}
		}
		public override void BeforeSave () {
			base.BeforeSave ();
		}
	}
}
