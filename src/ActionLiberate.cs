/*
 * Liberates a city cell with a unit. The unit moves onto the cell, and a House record is created
 * there if none exists. If enemies are present the unit fights first. Otherwise the house's
 * liberation rises by step time until it reaches 100, which births the first inhabitant. The unit
 * may then chain on to another house nearby.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionLiberate : Action
	{
		public Point destination;
		
		public ActionLiberate(Unit unit, Point city)
		{
			type = Action.Type.liberate;

			this.unit           = unit;
			this.destination    = city;
			
			// Completes at once if the target is not a city cell, though the object is still
			// constructed.
			Biome biome = Grid.instance.GetBiome(city);
			if(biome == null || biome.type != Biome.BiomeType.city)
			{
				Complete();
			}
		}
	
		public override void Advance(float stepTime)
		{
			if(unit.point != destination)
			{
				unit.InsertMoveTo(destination, ActionMoveTo.MovePriority.low, this);
				return;
			}
			
			if(SimManager.instance.sim.simData.houses.ContainsKey(destination) == false)
			{
				SimManager.instance.sim.simData.houses.Add(destination, new House(destination));
			}

			
			if(SimManager.instance.sim.horde.NumOfEnemies(destination) > 0)
			{
				// Liberation pauses while a melee fight with argument -1 is inserted ahead of this
				// action.
				unit.actions.Insert(0, new ActionFightMelee(unit, -1));
			}
			else
			{
				House house = SimManager.instance.sim.simData.houses[destination];

				if(house.liberation >= 100)
				{
					Complete();
					LookForAnother();
				}
				else
				{
					// Rises by step time, so reaching 100 takes 100 units of step time; with a
					// stepTime of 0.5 that is 200 steps.
					house.liberation += stepTime;
					
					if(house.liberation >= 100)
					{
						// Birth happens only if slot 0 reads -1; otherwise liberation stays at 100
						// or more, and the next Advance completes through the branch above without
						// a birth.
						if(house.inhabitants[0] == -1)
						{
							house.liberation = 100.0f;
							house.Birth(0);
							Complete();
							LookForAnother();
						}
					}
				}
			}
		}
		
		private void LookForAnother()
		{
			// Units that have a workplace never chain on to another house.
			if(unit.GetWorkplace() != null)
			{
				Complete();
				return;
			}
			
			Point point = BuildingManager.instance.FindHouseToLiberate(destination, 5);
			if(point != null)
			{
				// check validity of way
				Pathfinder pathfinder = new Pathfinder(unit.point, point, UnitBlueprint.MovementType.ground, 32);
				if(pathfinder.path.Count == 0)
				{
					Complete();
					return;
				}

				unit.actions.Insert(0, new ActionLiberate(unit, point));
			}
			else
			{
				Complete();
			}
		}
		
		public override String InfoText()
		{
			return Localize.Translate("repair house");
		}
	}
}
