/*
 * Serves as the base for actions tied to a building. It keeps a live reference to the building for
 * play and the building's grid point for saving. The action completes in Advance, and counts as
 * invalid, once the simulation's building map has no entry at that point.
 */
using System;
using UnityEngine;
namespace Brinetor
{
	//Does something to or inside a building
	[Serializable]
	public class ActionBuilding : Action
	{
		[NonSerialized]
		public Building building;
		public Point buildingPoint;
		public override void Advance (float stepTime)
		{
			base.Advance(stepTime);
			if (!SimManager.instance.sim.simData.buildings.ContainsKey(buildingPoint)) {
				Complete();
				return;
			}
		}
		public override void BeforeSave ()
		{
			// Requires building to be set, and refreshes the saved point from it.
			buildingPoint = building.point;
		}
		public override void AfterLoad ()
		{
			// Rebuilds the non-serialized reference from the saved point. A missing building is
			// only logged, and building is left null.
			building = BuildingManager.instance.GetBuilding (buildingPoint, false);
			if (building == null) {
				Debug.Log ("no building");
			}
		}
		public override bool IsStillValid ()
		{
			return SimManager.instance.sim.simData.buildings.ContainsKey (buildingPoint);
		}
	}
}
