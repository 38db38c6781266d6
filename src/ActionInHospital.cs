/*
 * Treats a unit at a hospital. The unit walks to the hospital and takes the first free slot in the
 * patients and patientIDs arrays, retrying each step while all slots are full. It stays until its
 * health exactly equals its blueprint hitpoints, then steps out and completes. Complete frees
 * whichever slot holds the unit's ID. Anything other than an open hospital ends the action.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionInHospital : ActionBuilding
	{
		/// <summary>
		/// True until a slot is taken; it also selects which status text InfoText shows.
		/// </summary>
		public bool isWaiting;
		
		public ActionInHospital(Unit unit, Building building)
		{
			type          = Action.Type.inHospital;
			
			this.unit     = unit;
			this.building = building;
			this.buildingPoint = building.point;
			
			isWaiting     = true;
		}
	
		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);
			
			if(building.status != Building.Status.open)
			{
				Complete();
				return;
			}
			
			if(unit.point != building.point)
			{
				unit.InsertMoveTo(building.point, ActionMoveTo.MovePriority.low, 0.5f, this);
				return;
			}
			else
			{
				if(isWaiting)
				{
					HospitalBuilding hospital = building as HospitalBuilding;
					// Takes the first empty slot; if none is free the unit stays waiting and tries
					// again on the next Advance.
					for(int i = 0; i < hospital.patients.Length; i++)
					{
						if(hospital.patients[i] == null)
						{
							hospital.patients[i]   = unit;
							hospital.patientIDs[i] = unit.ID;
							
							isWaiting = false;
							
							unit.InsertMoveTo(building.point, ActionMoveTo.MovePriority.low, this);
							return;
						}
					}
				}
			}

			// Compares for exact equality with the maximum hitpoints, which both here and in
			// IsStillValid marks treatment as done.
			if(unit.Health() == unit.GetBlueprint().hitpoints)
			{
				unit.StepOut(true);
				Complete();
			}
		}
		
		public override String InfoText()
		{
			if(isWaiting)
			{
				return Localize.Translate("waiting for hospital treatment");
			}
			else
			{
				return Localize.Translate("receive hospital treatment");
			}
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

			if(unit.Health() == unit.GetBlueprint().hitpoints)
			{
				return false;
			}	
			
			return base.IsStillValid();
		}
		
		public override void Complete()
		{
			HospitalBuilding hospital = building as HospitalBuilding;
			// Finds the slot by unit ID; a unit that never got a slot leaves every slot untouched.
			for(int i = 0; i < hospital.patients.Length; i++)
			{
				if(hospital.patientIDs[i] == unit.ID)
				{
					hospital.patients[i]   = null;
					hospital.patientIDs[i] = -1;
					break;
				}
			}
			base.Complete();
		}
	}
}
