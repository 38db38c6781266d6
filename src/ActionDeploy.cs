/*
 * Drives a vehicle unit to a shore point, then unloads crew onto random ground neighbours of that
 * point and orders each of them to move to the target. The action completes after one unloading
 * pass, or at once when no ground neighbour exists.
 */
using UnityEngine;

namespace Brinetor
{
	[System.Serializable]
	public class ActionDeploy : Action
	{
		public Point target;
		public Point shore;
 
		// Constructors:
		public ActionDeploy (Unit unit, Point target, Point shore) {
			type = Type.deploy;
			this.unit = unit;
			this.target = target;
			this.shore = shore;
		}
		
		// Methods:
		public override void Advance(float stepTime) 
		{
			if (unit.point != shore)
			{
				unit.InsertMoveTo(shore, ActionMoveTo.MovePriority.low, this);
				return;
			}
			Point[] ns = Grid.Around8Points(unit.point, UnitBlueprint.MovementType.ground);
			if (ns.Length == 0)
			{
				Complete();
				return;
			}
			// Counts down from the last crew member and stops before index 0, so the first crew
			// entry stays aboard.
			for (int i = unit.crew.Count - 1; i > 0; i--)
			{
				Unit u = unit.crew[i];
				u.ExitVehicle();
				u.point = ns[SimRandom.Range(0, ns.Length)];
				u.InsertMoveTo(target, ActionMoveTo.MovePriority.low, 0.75f, null);
			}
			
			// Complete action:
			Complete();
		}
		
		public override string InfoText () 
		{
			return Localize.Translate("deploy units");
		}
 
		public override void AfterLoad () {
			base.AfterLoad ();
		}
		
		public override void BeforeSave () {
			base.BeforeSave ();
		}
 
		public override bool IsStillValid() {
			// With fewer than two crew there is nobody to unload besides the first entry.
			if (unit.crew.Count < 2) return false;
			return base.IsStillValid ();
		}
	}
}
