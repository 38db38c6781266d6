/*
 * Harvests a ripe field for a farmer unit. The constructor claims the field by writing the unit's
 * ID into farmerID, and Complete releases it with -1. Advance walks the unit onto the field, takes
 * one food, and resets the field's growth. It then queues a delivery of that food to the unit's
 * workplace and completes in the same step.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionHarvestField : ActionBuilding
	{
		public ActionHarvestField(Unit unit, Building building)
		{
			type          = Action.Type.harvestField;
			
			this.unit     = unit;
			this.building = building;
			this.buildingPoint = building.point;
			
			FieldBuilding field = building as FieldBuilding;
			
			// Claims the field; IsStillValid drops the action if the claim later names another
			// unit.
			field.farmerID = unit.ID;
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
				unit.InsertMoveTo(building.point, ActionMoveTo.MovePriority.low, 0.4f, this);
				return;
			}
			
			unit.mats.AddMats(Mats.Type.food, 1);

			FieldBuilding field = building as FieldBuilding;
			// Growth restarts below zero, so the field must grow through the whole watering time
			// and then up to growTime before it can be harvested again.
			field.growth = -ActionWaterField.wateringTime;
			
			// Appended at the end of the queue rather than inserted at the front, so any actions
			// already queued run before this delivery.
			unit.actions.Add(new ActionDeliverMats(unit, unit.GetWorkplace(), ActionDeliverMats.DeliverDirection.toBuilding, Mats.Type.food, 1));
			
			Complete();
		}
		
		public override String InfoText()
		{
			return Localize.Translate("harvest field");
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
			FieldBuilding field = building as FieldBuilding;
			// Only a fully grown field can be harvested.
			if(field.growth < FieldBuilding.growTime)
			{
				return false;
			}

			if(unit.ID != field.farmerID)
			{
				return false;
			}
			
			return base.IsStillValid();
		}
		
		public override void Complete()
		{
			FieldBuilding field = building as FieldBuilding;
			field.farmerID = -1;
			
			base.Complete();
		}
	}
}
