/*
 * Fights one giant looked up by ID on each step, preferring a ranged attack and falling back to
 * melee on the giant's own point. When the giant is out of reach, a unit free to move puts a
 * follow action in front of this one and resumes afterwards. The action ends when the giant is
 * gone or dead, a vehicle lacks a driver, a cannon workplace runs dry, or neither attack applies.
 */
using UnityEngine;

namespace Brinetor
{
	[System.Serializable]
	public class ActionFightGiant : Action
	{
		public float aim;
		public int giantID;
		[System.NonSerialized] public bool meleeOrRanged;
		[System.NonSerialized] public Point rangedTarget;
		[System.NonSerialized] public Giant giant;
		
		// Constructors:
		public ActionFightGiant(Unit unit, int giantID) 
		{
			type = Type.fightGiant;
			this.unit = unit;
			// Starting at 1 makes the first attack happen on the first step in reach.
			this.aim = 1;
			this.giantID = giantID;
		}
		
		// Methods:
		public override void Advance(float stepTime) {
			
			Horde horde = SimManager.instance.sim.horde;
			// Looked up anew on each step so that a removed giant ends the order; the
			// non-serialized giant field only keeps the latest lookup.
			giant = horde.giants.GetGiant(giantID);
			if (giant == null) {Complete (); return;}
			if (giant.Health() == 0) {Complete (); return;}
			
			if (unit.GetBlueprint().isVehicle && !unit.HasDriver())
			{
				Complete();
				return;
			}
			
			float giantRangedDamage = unit.RangedDamage(true);
						
			if (giantRangedDamage > 0)
			{
				if (Point.Distance(unit.point, giant.point) <= unit.RangedRange())
				{				
					meleeOrRanged = false;
					rangedTarget = giant.point;
					
					aim += stepTime;
					if (aim >= 1) {
						// Attack:
						aim = 1f - aim;
						SimManager.instance.sim.horde.InflictDamage(giant.point, giantRangedDamage);
						// Damage is already dealt; only one ammunition kind is then spent,
						// grenades first, then bullets (two per shot), then arrows.
						if (unit.HasEquipment(Mats.Type.granadeLauncher) && unit.granades > 0){
							unit.granades --;
							SimManager.instance.sim.simData.granadesShot ++;
						}
						else if (unit.HasEquipment(Mats.Type.rifle) && unit.bullets > 0){
							unit.bullets -= 2;
							SimManager.instance.sim.simData.bulletsShot += 2;
						}
						else if (unit.HasEquipment(Mats.Type.bow) && unit.arrows > 0){
							unit.arrows --;
							SimManager.instance.sim.simData.arrowsShot ++;
						}
						unit.GainXP();
						if (unit.GetWorkplace() != null && unit.GetWorkplace().GetBlueprint().functionCannon == true && (unit.GetWorkplace() as StorageBuilding).ammo == 0)
						{Complete(); return;}
					}
					return;
				}
				else if (!unit.IsSeatedCrew() && UnitManager.instance.CanMoveOver(unit.GetBlueprint().movementType, giant.point) 
					         && unit.GetWorkplace()==null)
				{
					// Seated crew and units with a workplace stay where they are; other units
					// chase the giant first.
					unit.actions.Insert(0, new ActionFollow(unit, giant.ID));
					return;
				}
			}
			
			// Check if target is melee-able:
			float giantMeleeDamage = unit.MeleeDamage();
			// Also reached when the unit has ranged damage but the giant is out of range and
			// cannot be followed.
			if (giantMeleeDamage > 0)
			{
				// Melee needs the unit to stand on the giant's own point.
				if (unit.point == giant.point)
				{
					meleeOrRanged = true;
					
					aim += stepTime;
					if (aim >= 1) {
						// Attack:
						aim = 1f - aim;
						SimManager.instance.sim.horde.InflictDamage(giant.point, giantMeleeDamage);
						unit.GainXP();
					}
					return;
				}
				else if (!unit.IsSeatedCrew() && UnitManager.instance.CanMoveOver(unit.GetBlueprint().movementType, giant.point) 
					         && unit.GetWorkplace()==null)
				{
					unit.actions.Insert(0, new ActionFollow(unit, giant.ID));
					return;
				}
			}
			
			// Complete action since target is not meleable or rangeable:
			Complete();
		}
		
		public override string InfoText() {
			return Localize.Translate("fight giant");
		}
		
		public override void AfterLoad() {
			base.AfterLoad();
		}
		
		public override void BeforeSave() {
			base.BeforeSave();
		}
	}
}
