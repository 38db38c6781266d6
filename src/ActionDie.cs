/*
 * Holds a dying unit for three seconds of simulation time, then queues it in the simulation's kill
 * list and completes.
 */
using UnityEngine;

namespace Brinetor
{
	[System.Serializable]
	public class ActionDie : Action
	{
		public float dieTime;
 
		// Consturctors:
		public ActionDie (Unit unit) {
			type = Type.die;
			this.unit = unit;
			dieTime = 3f;
		}
 
		// Methods:
		public override void Advance(float stepTime) {
			dieTime -= stepTime;
 
			// The test is strictly below zero: with steps of 0.5 the sixth step only reaches 0,
			// and the seventh reaches -0.5 and triggers.
			if (dieTime < 0)
			{
				SimManager.instance.sim.unitsToKill.Add(unit);
				Complete();
			}
		}
 
		public override string InfoText() {
			return Localize.Translate("dead");
		}
 
		public override void AfterLoad() {
			base.AfterLoad();
		}
 
		public override void BeforeSave() {
			base.BeforeSave();
		}
	}
}
