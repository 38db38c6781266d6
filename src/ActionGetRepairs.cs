/*
 * Restores a damaged unit next to an open building. While adjacent, the unit heals at repairRate
 * per unit of step time. A driver in crew slot 0 heals alongside it. The action completes only
 * once the unit and any driver are both at full hitpoints, and it is dropped if the building stops
 * being open.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionGetRepairs : ActionBuilding
	{
		/// <summary>
		/// Health per unit of step time; a step of 0.2 restores 5.
		/// </summary>
		public static float repairRate = 25f;
	
		public ActionGetRepairs(Unit unit, Building building)
		{
			type          = Action.Type.getRepairs;
			
			this.unit     = unit;
			this.building = building;
			this.buildingPoint = building.point;
		}
	
		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);
			
			if(building.status != Building.Status.open)
			{
				Complete();
				return;
			}
			
			if(Point.NextTo(unit.point, building.point) == false)
			{
				// Queues a move to a cell next to the building, starting from the unit's position,
				// and retries the adjacency check on later steps.
				unit.InsertMoveNextTo(unit.point, building.point, ActionMoveTo.MovePriority.low, 0.5f, this);
			}
			else
			{
				unit.Heal(stepTime * repairRate);
				if(unit.HasDriver() && unit.crew[0].Health() < unit.crew[0].GetBlueprint().hitpoints)
				{
					unit.crew[0].Heal(stepTime * repairRate);
				}
				// With a driver aboard, completion also waits for the driver's health, so the unit
				// can keep receiving repairs at full health.
				if(unit.Health() >= unit.GetBlueprint().hitpoints)
				{
					if(unit.HasDriver())
					{
						if(unit.crew[0].Health() >= unit.crew[0].GetBlueprint().hitpoints)
						{
							Complete();
							return;
						}
					}
					else
					{
						Complete();
						return;
					}
				}
			}
		}
		
		public override String InfoText()
		{
			return Localize.Translate("getting repairs");
		}
		
		public override void AfterLoad()
		{
			base.AfterLoad();
		}

		public override void BeforeSave()
		{
			base.BeforeSave();
		}
		
		public override bool IsStillValid()
		{
			if(building == null)
			{
				return false;
			}
			
			if(building.status != Building.Status.open)
			{
				return false;
			}
			
			return base.IsStillValid();
		}
	}
}
