/*
 * Heals a wounded unit by taking it to a healer, from the patient's side. The patient moves onto
 * the healer's cell. While both share it, the patient heals at ActionHeal.healingRate, drawn from
 * the healer's bandageHeal pool, and the healer opens new bandages from its own materials as
 * needed. The action ends at full health or when the healer has no bandage left. Complete then
 * sends the patient back to its stored origin.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionGetHealing : ActionUnit
	{
		/// <summary>
		/// Position to return to afterwards; an originX of exactly 0 means no return move is
		/// queued.
		/// </summary>
		public float originX;
		public float originZ;
		
		public ActionGetHealing(Unit unit, Unit healer, float originX, float originZ)
		{
			type          = Action.Type.getHealing;
			
			this.unit      = unit;
			actionUnit     = healer;
			actionUnitID   = healer.ID;
			
			this.originX   = originX;
			this.originZ   = originZ;
		}
	
		public override void Advance(float stepTime)
		{
			base.Advance(stepTime);
			
			if(unit.point != actionUnit.point)
			{
				unit.InsertMoveTo(actionUnit.point, ActionMoveTo.MovePriority.low, this);
			}
			else
			{
				if(actionUnit.bandageHeal > 0) // medic has bandage
				{
					// For example, a stepTime of 0.1 heals 10 and drains 10 from the pool, so a
					// 1000-point bandage lasts 100 such steps.
					float healing = stepTime * ActionHeal.healingRate;
					unit.Heal(healing);
					actionUnit.bandageHeal -= healing;
					if(actionUnit.bandageHeal <= 0 && actionUnit.mats.NumOfMats(Mats.Type.bandage) > 0) // open another bandage
					{
						actionUnit.mats.RemoveMats(Mats.Type.bandage, 1);
						actionUnit.bandageHeal = ActionHeal.bandageHealPoints;
					}
				}
				else if(actionUnit.mats.NumOfMats(Mats.Type.bandage) > 0) // open bandage
				{
					actionUnit.mats.RemoveMats(Mats.Type.bandage, 1);
					actionUnit.bandageHeal = ActionHeal.bandageHealPoints;
				}
				else
				{
					Complete();
					return;
				}
				
				if(unit.Health() >= unit.GetBlueprint().hitpoints)
				{
					Complete();
					return;
				}
			}
		}
		
		public override bool IsStillValid()
		{
			if(unit.Health() >= unit.GetBlueprint().hitpoints)
			{
				return false;
			}
			if(actionUnit.bandageHeal <= 0 && actionUnit.mats.NumOfMats(Mats.Type.bandage) == 0)
			{
				return false;
			}
			if(actionUnit.Health() == 0)
			{
				return false;
			}
			// The healer must be idle; once it starts any action this one is dropped.
			if(actionUnit.CurrentActionType() != Action.Type.none)
			{
				return false;
			}
			return base.IsStillValid();
		}
			
		public override String InfoText()
		{
			return Localize.Translate("get healing from") + " " + actionUnit.GetBlueprint().TranslatedNameSingular();
		}
		
		public override void Complete()
		{
			base.Complete();
			
			if(originX != 0)
			{
				// Inserted at the front so the walk back starts right after this action finishes.
				unit.actions.Insert(0, new ActionMoveTo(unit, originX, originZ, ActionMoveTo.MovePriority.low, null));
			}
		}
	}
}
