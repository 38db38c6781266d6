/*
 * Reports 1 as soon as any house's inhabitant slot at index 2 holds a value above -1, otherwise 0.
 */
using UnityEngine;
namespace Brinetor
{
	public class ObjectiveThirdFloor : TechObjective
	{
		public override float Evaluate(bool onlyPeek)
		{
			foreach (House house in SimManager.instance.sim.simData.houses.Values)
			{
				if (house.inhabitants[2] > -1)
				{
					return 1;
				}
			}
			return 0;
		}
	}
}
