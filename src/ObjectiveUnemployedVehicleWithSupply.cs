/*
 * Completes when a unit of unitType has a driver, holds stored matType and has no workplace; it
 * scans the unit list from its end and stops at the first match.
 */
using UnityEngine;
namespace Brinetor
{
	public class ObjectiveUnemployedVehicleWithSupply : TechObjective
	{
		public override float Evaluate(bool onlyPeek)
		{
			for (int i = SimManager.instance.sim.safeListUnits.Count - 1; i >= 0; i--)
			{
				Unit unit = SimManager.instance.sim.safeListUnits[i];
				if (unit.type == unitType && unit.HasDriver() && unit.mats.NumOfMats(matType, MatContainer.MatAmountParam.stored) > 0 && unit.GetWorkplace() == null)
				{
					return 1f;
				}
			}
			return 0f;
		}
	}
}
