using System;
using UnityEngine;

namespace Brinetor
{
	[Serializable]
	public class House
	{
		public Point point;
		public float liberation;
		public int[] inhabitants; // three sets of occupants, based on commonality
		public int water, food;
		public float ragProduction;
		public static float ragProductionTime = 1f; // amount of days for the house to produce one rag

		/// <summary>
		/// The need grows with the square of the unit count in thousands. For example, 3000 units
		/// give 5 + floor(3 × 3) = 14.
		/// </summary>
		public static int ResourceNeed() // probably some function of time elapsed or alankolooshian machine
		{
			if (!SimManager.instance.SimIsLoaded())
				return 0;

			// the bigger the city, the more resources they want!
			float numOfPopulation = SimManager.instance.sim.simData.units.Count * 0.001f; // convert to thousands

			return 5 + (Mathf.FloorToInt(numOfPopulation * numOfPopulation)); // convert back to thousands
		}

		public House(Point point)
		{
			this.point = point;
			inhabitants = new int[3];
			for (int i = 0; i < inhabitants.Length; i++)
				inhabitants[i] = -1;
		}

		/// <summary>
		/// Damage is scaled by the difficulty modifier and clamped so that liberation never drops
		/// below zero.
		/// </summary>
		public void Damage(float damage)
		{
			damage *= EnemyManager.instance.houseDamageModifiers[Settings.instance.gameSettings.difficulty];

			if (liberation > 0)
			{
				float newLib = liberation - damage;
				if (newLib > 0)
				{
					liberation = newLib;
				}
				else
				{
					liberation = 0;
				}
			}
		}

		// liberation is now a step change

		/// <summary>
		/// Inhabitant will remove supplies from the house, if possble.
		/// Sort now produces regardless of player's presence, so produce should be limited as part of the game simulation...
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public bool Birth(int index)
		{
			// Only a house at 100 liberation or above can produce inhabitants.
			if (liberation < 100)
				return false;
			// Each slot holds a unit ID, or -1 when it is empty, and a slot can be refilled only
			// while it is -1.
			if (inhabitants[index] == -1)
			{
				// trying to make a unit
				Unit born = null;
				// housekeepers don't need resources!
				if (index == 0)
				{
					born = UnitManager.instance.AddUnit(Unit.Type.housekeeper, point, point);
				}
				// A request for slot 2 falls back to slot 1 whenever slot 1 is empty, so the
				// water-paid recruit is filled first.
				if (index == 2)
				{
					if (inhabitants[1] == -1)
					{
						index = 1; // if we have no water souls, create a food soul (we will have to manage water ourselves!)
					}
				}
				if (index == 1)
				{
					// ResourceNeed is evaluated again for the deduction; both calls read the same
					// unit count here.
					if (water >= House.ResourceNeed())
					{
						born = UnitManager.instance.AddUnit(Unit.Type.recruit, point, point);
						water -= House.ResourceNeed();
					}
				}
				if (index == 2)
				{
					if (food >= House.ResourceNeed())
					{
						born = UnitManager.instance.AddUnit(Unit.Type.recruit, point, point);
						food -= House.ResourceNeed();
					}
				}

				if (born != null)
				{
					// the position doesn't actually matter for the unit to be created
					// the unit knows what house that was spawned from
					// so when every he does anything - go back to the house

					SimManager.instance.sim.simData.unitsBorn++;
					// index may have moved from 2 to 1 above, so the ID is recorded in the slot
					// that was actually filled.
					inhabitants[index] = born.ID;
					if(index == 0)
					{
						// send him out to do his job
						Building ownWorkplace = SimManager.instance.sim.areas.FindVacantJob(point, Construction.searchForWorkersDistance, born);
						// assigns workplace if it exists
						if (ownWorkplace != null)
							born.SetWorkplace(ownWorkplace);
						// else - go to market, or already assigned to market
						
						Building market = SimManager.instance.sim.areas.FindClosestBuilding(point, Building.Type.marketplace, Building.Status.open, BuildingManager.instance.blueprints[(int)Building.Type.marketplace].serviceReach);
						if (market == null)
						{
							born.StepOut(true); // if there is no market, housekeepers will pile up on each other at the same place!
						} else
						{
							// give the new housekeeper an item.
							Building rallyBuilding = BuildingManager.instance.GetBuilding(market.rallyPoint);
							if (rallyBuilding != null)
							{
								if (rallyBuilding.type == Building.Type.firingRange || 
									rallyBuilding.type == Building.Type.fittingStation)
								{
									// The cast assumes that firing ranges and fitting stations are
									// always StorageBuilding instances.
									StorageBuilding sb = rallyBuilding as StorageBuilding;
									if (sb.storage.NumOfMats(Mats.Type.backpack, MatContainer.MatAmountParam.available) > 0) 
									{
										born.actions.Add(new ActionEquip(born, sb));
										if (born.GetWorkplace() == null)
										{
											// they need to move, but only if they don't have a workplace
											// otherwise they'll stay outside the market
											born.actions.Add(new ActionMoveTo(born, born.point, ActionMoveTo.MovePriority.low));
										}
									}
								}
							}
						}
					}
					else
					{
						// send him to market to queue
						Building market = SimManager.instance.sim.areas.FindClosestBuilding(point, Building.Type.marketplace, Building.Status.open, BuildingManager.instance.blueprints[(int)Building.Type.marketplace].serviceReach);
						if (market == null)
						{
							born.StepOut(true);
						}
						else
						{
							// Recruits queue at the nearest open market within its serviceReach,
							// and otherwise step out of the house.
							born.RallyTo(market.point, true);
						}
					}
					return true;
				}
			}
			return false;
		}
	}
	
}
