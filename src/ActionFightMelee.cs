/*
 * Makes a unit strike every enemy point around it once per second of aim, splitting its melee
 * damage evenly between them. It ends when no enemy is around and the hive value at the unit's
 * point is zero, or when a positive time limit runs out.
 */
using UnityEngine;

namespace Brinetor
{
	[System.Serializable]
	public class ActionFightMelee : Action
	{
		public float aim;
		public float limitedTime;
		
		// Constructors:
		public ActionFightMelee(Unit unit) 
		{
			type = Type.fightMelee;
			this.unit = unit;
			// A negative limit means no time limit, since only positive values count down.
			this.limitedTime = -1;
			this.aim = 1;
		}
		
		public ActionFightMelee (Unit unit, float limitedTime)
		{
			type = Type.fightMelee;
			this.unit = unit;
			this.limitedTime = limitedTime;
			aim = 1;
		}
		
		// Methods:
		public override void Advance(float stepTime) {
			
			Horde horde = SimManager.instance.sim.horde;
			float hiveValue = SimManager.instance.sim.hive.HiveValue(unit.point);
			if (!horde.EnemyPresentAround(unit.point) && hiveValue == 0){Complete (); return;}
			
			if (limitedTime > 0) {
				limitedTime -= stepTime;
				if (limitedTime <= 0) {Complete (); return;}
			}
			
			aim += stepTime;
			if (aim >= 1) {
				
				// Attack:
				aim = 1f - aim;
				
				Point[] points = horde.EnemiesAround(unit.point);
				if (points.Length == 0 && hiveValue == 0) {return;}
				float values = points.Length;
				// For example, damage 6 against three enemy points deals 2 to each.
				float perValue = unit.MeleeDamage() / values;
				foreach (Point p in points) SimManager.instance.sim.horde.InflictDamage(p, perValue);
				SimManager.instance.sim.areas.GetAreaFromWorldPoint(unit.point).DrawBlood();
				unit.GainXP();
			}
		}
		
		public override string InfoText() {
			return Localize.Translate("fight");
		}
		
		public override void AfterLoad() {
			base.AfterLoad();
		}
		
		public override void BeforeSave() {
			base.BeforeSave();
		}
	}
}
