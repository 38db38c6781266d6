/*
 * Sends a unit toward a giant, aiming at the giant's cell plus a random offset on each axis from
 * SimRandom.Value01. The constructor and every Advance both check that the giant still exists and
 * is alive, and complete otherwise. The target point is fixed at construction, so the action also
 * ends once the giant strays from it or a ranged unit gets it in range.
 */
using UnityEngine;
using System;

namespace Brinetor
{
	[Serializable]
	public class ActionFollow : ActionMoveTo
	{
		public int followID;
		
		public ActionFollow(Unit unit, int index) : base(unit, index)
		{
			type     = Action.Type.follow;
			followID = index;

			this.unit = unit;
			priority  = MovePriority.low;
			
			Giant giant = SimManager.instance.sim.horde.giants.GetGiant(followID);
			if(giant == null)
			{
				Complete();
				return;
			}
			
			if(giant.Health() == 0)
			{
				Complete();
				return;
			}
		
			destination  = giant.point;
			destinationX = destination.x + SimRandom.Value01();
			destinationZ = destination.y + SimRandom.Value01();
		}

		public override void Advance(float stepTime)
		{
			Giant giant = SimManager.instance.sim.horde.giants.GetGiant(followID);
			if(giant == null)
			{
				Complete();
				return;
			}
			
			if(giant.Health() == 0)
			{
				Complete();
				return;
			}
			
			base.Advance(stepTime);
			
			// The stored destination never follows the giant, so the action ends once the squared
			// distance passes 2; moving two cells along x gives 4 and ends it.
			if(Point.SquareDist(giant.point, destination) > 2)
			{
				Complete();
				return;
			}
			
			// Units with ranged damage stop as soon as the giant is within their ranged range,
			// which lets them fire from there instead of closing in.
			if(unit.RangedDamage(true) > 0 && Point.Distance(unit.point, giant.point) <= unit.RangedRange())
			{
				Complete();
				return;
			}
		}

		public override String InfoText()
		{
			return Localize.Translate("move to giant");
		}
	}
}
