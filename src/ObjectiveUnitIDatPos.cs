/*
 * Completes when the unit with ID intValue lies within floatValue distance of (pointX, pointZ); a
 * unit that cannot be found gives 0.
 */
using UnityEngine;
namespace Brinetor
{
	public class ObjectiveUnitIDatPos : TechObjective
	{
		public override float Evaluate(bool onlyPeek)
		{
			Unit unit = UnitManager.instance.GetUnit(intValue);
			if (unit == null)
			{
				return 0f;
			}
			if (Point.Distance(unit.point, new Point(pointX, pointZ)) <= floatValue)
			{
				return 1f;
			}
			return 0f;
		}
	}
}
