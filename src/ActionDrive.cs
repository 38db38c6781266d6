/*
 * Boards a unit into a vehicle, gets it seated, and then lets it shoot from the vehicle at
 * whatever target the non-serialized fields hold. Until seated, the unit walks to a ground
 * vehicle, or for a water vehicle waits until it stands on one of the points around the vehicle.
 * Once seated, the unit's position follows the vehicle each step. After seating the action ends
 * only when boarding fails or health reaches zero, and Complete takes a non-null unit out of the
 * vehicle first.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Brinetor
{
	[System.Serializable]
	public class ActionDrive : ActionUnit
	{
		public bool isSeated;
		/// <summary>
		/// Set from outside this class; cleared here when out of range, when no enemy remains
		/// there, or when ammunition runs out.
		/// </summary>
		[System.NonSerialized] public Point rangedTarget;
		/// <summary>
		/// Carries leftover time between shots; being non-serialized, it restarts at zero after a
		/// load.
		/// </summary>
		[System.NonSerialized] float aim;
		[System.NonSerialized] public Giant giantTarget;
		// Constructors:
		public ActionDrive (Unit unit, Unit vehicle) 
		{
			type = Type.drive;
			this.unit = unit;
			this.actionUnit = vehicle;
			actionUnitID = vehicle.ID;
			isSeated = false;
		}
		
		// Methods:
		public override void Advance(float stepTime) {
			base.Advance(stepTime);
 
			// Boards on the first Advance, and again whenever the unit is found outside a vehicle;
			// if boarding does not take, the order ends.
			if (unit.inVehicle == null) unit.BoardVehicle(actionUnit);
			if (unit.inVehicle == null) {
				Complete();
				return;
			}
			if (unit.Health() == 0) {
				unit.ExitVehicle();
				Complete();
				return;
			}
				
			if (isSeated) {
				unit.point = unit.inVehicle.point;
				// Space shuttle passengers only ride along and never shoot.
				if (unit.inVehicle.type == Unit.Type.spaceShuttle) return;
				if (giantTarget != null){
					aim += stepTime;
					// Each equipped weapon with ammunition is tried in turn, so a unit holding
					// several can fire more than one in the same step.
					if (aim >= 1) {
							if (unit.HasEquipment(Mats.Type.granadeLauncher) && unit.granades > 0){
								unit.granades --;
								unit.Relaod();
								// The first shot rewinds aim by the overshoot: 1.25 becomes -0.25,
								// so the next shot needs 1.25 seconds. A later weapon in the same
								// step rewinds only if aim is still at or above 1.
								aim = 1f - aim;
								SimManager.instance.sim.horde.InflictDamage(giantTarget.point, unit.RangedDamage(true));							
								SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
								unit.GainXP();
								SimManager.instance.sim.simData.granadesShot ++;
								if (unit.granades <= 0){giantTarget = null; return;}
							}
							if (unit.HasEquipment(Mats.Type.rifle) && unit.bullets > 0){
								// A rifle shot spends two bullets.
								unit.bullets -= 2;
								unit.Relaod();
								if (aim >= 1) aim = 1f - aim;
								SimManager.instance.sim.horde.InflictDamage(giantTarget.point, unit.RangedDamage(true));							
								SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
								unit.GainXP();
								SimManager.instance.sim.simData.bulletsShot += 2;
								if (unit.bullets <= 0){giantTarget = null; return;}
							}
							if (unit.HasEquipment(Mats.Type.bow) && unit.arrows > 0){
								unit.arrows --;
								unit.Relaod();
								if (aim >= 1) aim = 1f - aim;
								SimManager.instance.sim.horde.InflictDamage(giantTarget.point, unit.RangedDamage(true));
								SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
								SimManager.instance.sim.simData.arrowsShot ++;
								unit.GainXP();
								if (unit.arrows <= 0){giantTarget = null; return;}
							}
					}
					// These range and health checks run on every step, not only on a shot.
					if (Point.Distance(unit.point, giantTarget.point) > unit.RangedRange()){
						giantTarget = null;
						return;
					}
					else if (giantTarget.Health() <= 0){
						giantTarget = null;
						return;
					}
				}
				if (rangedTarget != null)
				{
					aim += stepTime;
					if (aim >= 1) {
							if (unit.HasEquipment(Mats.Type.granadeLauncher) && unit.granades > 0){
								unit.granades --;
								unit.Relaod();
								aim = 1f - aim;
								SimManager.instance.sim.horde.InflictDamage(rangedTarget, unit.RangedDamage(true));							
								SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
								unit.GainXP();
								if (unit.granades <= 0){rangedTarget = null; return;}
							}
							if (unit.HasEquipment(Mats.Type.rifle) && unit.bullets > 0){
								unit.bullets -= 2;
								unit.Relaod();
								if (aim >= 1) aim = 1f - aim;
								SimManager.instance.sim.horde.InflictDamage(rangedTarget, unit.RangedDamage(true));							
								SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
								unit.GainXP();
								if (unit.bullets <= 0){rangedTarget = null; return;}
							}
							if (unit.HasEquipment(Mats.Type.bow) && unit.arrows > 0){
								unit.arrows --;
								unit.Relaod();
								if (aim >= 1) aim = 1f - aim;
								SimManager.instance.sim.horde.InflictDamage(rangedTarget, unit.RangedDamage(true));
								SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
								unit.GainXP();
								if (unit.arrows <= 0){rangedTarget = null; return;}
							}
					}
					
					if (Point.Distance(unit.point, rangedTarget) > unit.RangedRange()){
						rangedTarget = null;
						return;
					}
					else if (!SimManager.instance.sim.horde.EnemyPresent(rangedTarget)){
						rangedTarget = null;
						return;
					}
				}
				return;
			}
			
			if (!isSeated) {
				foreach (Action a in unit.inVehicle.actions) {
					// If the vehicle already has a move ordered to the unit's own point, the unit
					// waits for it to arrive.
					if (a.type == Action.Type.moveTo && ((ActionMoveTo)a).destination == unit.point) return;
				}
				if (unit.inVehicle.GetBlueprint().movementType == UnitBlueprint.MovementType.water)
				{
					// The unit counts as aboard when it stands on any of the points returned
					// around the water vehicle; null entries are skipped.
					Point[] ps = Grid.Around9Points(unit.inVehicle.point);
					for (int i = 0; i < ps.Length; i++)
					{
						if (ps[i] == null) continue;
						if (ps[i] == unit.point)
						{
							isSeated = true;
							unit.point = unit.inVehicle.point;
							// Seated units are taken out of the selection.
							if (Select.instance.selectedUnits.Contains(unit)) Select.instance.selectedUnits.Remove(unit);
						}
					}
					return;
				}
				else if (unit.point != unit.inVehicle.point)
				{
					// The unit walks straight to a ground vehicle's point; this action resumes
					// after the move.
					unit.InsertMoveTo(unit.inVehicle.point, ActionMoveTo.MovePriority.low, this);
					return;	
				}
			}
			// Complete action:
			isSeated = true;
			
		}
		
		public override string InfoText () {
			if (unit.inVehicle == null) return "";
			if (isSeated) return Localize.Translate("in") + " " + UnitManager.instance.blueprints[(int)unit.inVehicle.type].TranslatedNameSingular();
			else return Localize.Translate("entering") + " " + UnitManager.instance.blueprints[(int)unit.inVehicle.type].TranslatedNameSingular();
		}
		
		public override void Complete () 
		{
			// Exits before the base completion so that a finished drive does not leave the unit
			// inside; a null unit skips the exit.
			if (unit != null) unit.ExitVehicle();
			base.Complete ();
		}
	}
}
