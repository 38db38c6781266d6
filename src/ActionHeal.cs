/*
 * Runs the medic's side of healing. Healing draws on the medic's bandageHeal pool. When the pool
 * is empty, the medic opens a bandage it carries; failing that, it fetches bandages from its
 * workplace or from a building within lookForMatRange. Once supplied, it moves next to the patient
 * and transfers health at healingRate, draining the pool. The constructor marks the patient's
 * medic and Complete clears it.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionHeal : ActionUnit
	{
		/// <summary>
		/// These tuning values are static and also used by ActionGetHealing.
		/// </summary>
		[NonSerialized]
		public static int   lookForMatRange = 20;
		[NonSerialized]
		public static float healingRate = 100;
		[NonSerialized]
		public static float bandageHealPoints = 1000;
		[NonSerialized]
		public static int   vehicleSearchWoundedRadius = 8;
		
		public ActionHeal(Unit unit, Unit patient)
		{
			type          = Action.Type.heal;
			
			this.unit      = unit;
			actionUnit     = patient;
			actionUnitID   = patient.ID;
			
			// Marks the patient as attended by this medic until Complete clears it.
			actionUnit.medic = unit;
		}
	
		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);
			
			if(unit.bandageHeal <= 0) // medic has no bandage
			{
				if(unit.mats.NumOfMats(Mats.Type.bandage) == 0) // medic looking for bandage
				{
					// A full inventory could not take bandages, so the unit first gets rid of what
					// it carries.
					if(unit.mats.TotalFreeCapacity() == 0)
					{
						unit.DisposeOfMats();
						return;
					}
					
					StorageBuilding building = null;
					if(unit.GetWorkplace() != null && unit.GetWorkplace() as StorageBuilding != null)
					{
						// The workplace is preferred when it is a storage building with bandages
						// available; otherwise nearby buildings are searched.
						if((unit.GetWorkplace() as StorageBuilding).storage.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.available) > 0)
						{
							building = unit.GetWorkplace() as StorageBuilding;
						}
					}
					if(building == null)
					{
						SimManager.instance.sim.areas.LookForResourceInBuildings(unit.point, lookForMatRange, Mats.Type.bandage, out building);
					}
					
					if(building == null)
					{
						Complete();
						return;
					}
					// Fetches as many bandages as the medic has room for, inserted at the front;
					// this action resumes once they arrive.
					unit.actions.Insert(0, new ActionDeliverMats(unit, building, ActionDeliverMats.DeliverDirection.fromBuilding, Mats.Type.bandage, unit.mats.TotalFreeCapacity()));
					return;
				}
				else // open bandage
				{
					unit.mats.RemoveMats(Mats.Type.bandage, 1);
					unit.bandageHeal = bandageHealPoints;
				}
			}
			
			if(Point.NextTo(unit.point, actionUnit.point) == false)
			{
				unit.InsertMoveTo(actionUnit.point, ActionMoveTo.MovePriority.low, 0.5f, this);
			}
			else
			{
				float healing = stepTime * healingRate;
				actionUnit.Heal(healing);
				unit.bandageHeal -= healing;
				// Clamped so a deficit does not carry over; a pool of 5 hit by 10 healing goes to
				// 0, and the next Advance opens a fresh bandage.
				if(unit.bandageHeal < 0)
				{
					unit.bandageHeal = 0;
				}
				
				if(actionUnit.Health() >= actionUnit.GetBlueprint().hitpoints)
				{
					Complete();
					return;
				}
			}
		}
		
		public override bool IsStillValid()
		{
			if(actionUnit.Health() >= actionUnit.GetBlueprint().hitpoints)
			{
				return false;
			}
			if(actionUnit.Health() <= 0)
			{
				return false;
			}
			return base.IsStillValid();
		}
			
		public override String InfoText()
		{
			return Localize.Translate("heal {0} (bandage left {1})", actionUnit.GetBlueprint().TranslatedNameSingular(), Mathf.FloorToInt(unit.bandageHeal).ToString());
		}
		
		public override void Complete()
		{
			actionUnit.medic = null;
			
			base.Complete();
		}
	}
}
