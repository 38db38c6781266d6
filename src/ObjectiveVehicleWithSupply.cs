/*
 * Returns 1 once any unit of unitType has a driver and holds stored matType, scanning the list
 * from its end; unlike the unemployed variant, it has no workplace check.
 */
using UnityEngine;
namespace Brinetor
{
	public class ObjectiveVehicleWithSupply : TechObjective
	{
		public override float Evaluate(bool onlyPeek)
		{
			for (int i = SimManager.instance.sim.safeListUnits.Count - 1; i >= 0; i--)
			{
				Unit unit = SimManager.instance.sim.safeListUnits[i];
				if (unit.type == unitType && unit.HasDriver() && unit.mats.NumOfMats(matType, MatContainer.MatAmountParam.stored) > 0)
				{
					return 1f;
				}
			}
			return 0f;
		}
	}
}
