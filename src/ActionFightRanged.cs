/*
 * Shoots at one target point with the unit's grenades, rifle or bow, spending one kind of
 * ammunition per shot. After enough ready steps it retargets to the nearest enemy. It ends when
 * the target has no enemies, a unit that is neither employed nor a vehicle has enemies beside it,
 * a vehicle has no driver, a positive time limit expires, a cannon workplace has no ammo, the
 * ammunition used runs out, or the nearest enemy found is a giant.
 */
using UnityEngine;

namespace Brinetor
{
	[System.Serializable]
	public class ActionFightRanged : Action
	{
		public float aim;
		public Point target;
		public float limitedTime;
		/// <summary>
		/// Non-serialized, so after a load retargeting again waits for eleven ready steps.
		/// </summary>
		[System.NonSerialized] public byte timeToReaim;
		// Constructors:
		public ActionFightRanged(Unit unit, Point target) 
		{
			type = Type.fightRanged;
			this.unit = unit;
			this.target = target;
			aim = 1; 
			limitedTime = -1;
		}
		
		public ActionFightRanged (Unit unit, Point target, float limitedTime)
		{
			type = Type.fightRanged;
			this.unit = unit;
			this.target = target;
			aim = 1; 
			this.limitedTime = limitedTime;
		}
		
		// Methods:
		public override void Advance(float stepTime) {
			if (!SimManager.instance.sim.horde.EnemyPresent(target) )
			{
				Complete();
				return;
			}
			
			// Units without a workplace that are not vehicles stop shooting when enemies stand
			// next to them.
			if (unit.GetWorkplace()==null && !unit.GetBlueprint().isVehicle 
			    && SimManager.instance.sim.horde.EnemyPresentAround(unit.point))
			{
				Complete();
				return;
			}
			
			if (unit.GetBlueprint().isVehicle && !unit.HasDriver())
			{
				Complete();
				return;
			}
			
			if (limitedTime > 0) {
				limitedTime -= stepTime;
				if (limitedTime <= 0) {Complete (); return;}
			}
			
			aim += stepTime;
			if (aim >= 1) {
				if (unit.GetWorkplace() != null && unit.GetWorkplace().GetBlueprint().functionCannon == true && (unit.GetWorkplace() as StorageBuilding).ammo == 0)
					{Complete(); return;}
				// A byte counter: the eleventh ready step pushes it past 10, and clamping it back
				// to 10 makes every later ready step search for the nearest enemy.
				timeToReaim ++;
				
				if (timeToReaim > 10)
				{
					timeToReaim = 10;
					Point p;
					Giant g;
					if (EnemyManager.instance.NearestEnemy(unit.point, unit.RangedRange(), out p, out g))
					{
						// A giant as the nearest enemy ends this order instead of becoming the
						// target.
						if (g == null)target = p;
						else {Complete (); return;} 
					}
				}
				
				float hiveValue = SimManager.instance.sim.hive.HiveValue(target);
				
				// Attack:
				if (unit.HasEquipment(Mats.Type.granadeLauncher) && unit.granades > 0){
					// Only the first weapon with ammunition fires, one shot per ready step; with
					// no ammunition at all, aim stays at or above 1 and nothing happens.
					unit.granades --;
					unit.Relaod();
					// For example, aim 1.2 becomes -0.2, so the next shot waits 1.2 seconds.
					aim = 1f - aim;
					float damage = unit.RangedDamage(true);
					SimManager.instance.sim.horde.InflictDamage(target, damage);
					SimManager.instance.sim.simData.granadesShot ++;
					SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
					unit.GainXP();
					if (unit.granades <= 0) {Complete (); return;}
				}
				else if (unit.HasEquipment(Mats.Type.rifle) && unit.bullets > 0){
					// A rifle shot spends two bullets.
					unit.bullets -= 2;
					unit.Relaod();
					aim = 1f - aim;
					float damage = unit.RangedDamage(true);
					SimManager.instance.sim.horde.InflictDamage(target, damage);
					SimManager.instance.sim.simData.bulletsShot += 2;
					SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
					unit.GainXP();
					if (unit.bullets <= 0) {Complete (); return;}
				}
				else if (unit.HasEquipment(Mats.Type.bow) && unit.arrows > 0){
					unit.arrows --;
					unit.Relaod();
					aim = 1f - aim;
					float damage = unit.RangedDamage(true);
						SimManager.instance.sim.horde.InflictDamage(target, damage);
					SimManager.instance.sim.simData.arrowsShot ++;
					SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
					unit.GainXP();
					if (unit.arrows <= 0) {Complete (); return;}
				}
				
			}
		}
		
		public override string InfoText() {
			return Localize.Translate("shoot");
		}
		
		public override void AfterLoad() {
			base.AfterLoad();
		}
		
		public override void BeforeSave() {
			base.BeforeSave();
		}
	}
}
