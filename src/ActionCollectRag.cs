/*
 * Sends a unit to a house and, while it stands on the house, turns the house's rag production
 * timer into rags the unit carries. When the unit's load is full, it queues a delivery of all its
 * rags to its storage workplace and ends. Completing for any reason resets the house timer.
 */
using System;
using UnityEngine;


namespace Brinetor
{
	[Serializable]
	public class ActionCollectRag : Action
	{
		/// <summary>
		/// Saved position that AfterLoad uses to look the house up again.
		/// </summary>
		public Point housePoint;
		House house;
		public ActionCollectRag (Unit unit, House house)
		{
			type = Type.collectRag;
			this.unit = unit;
			housePoint = house.point;
			this.house = house;
		}
		/// <summary>
		/// Ends early when the house is gone or not liberated, when the unit's workplace is not a
		/// storage building, or when that storage has no free rag space. Otherwise the unit first
		/// moves onto the house.
		/// </summary>
		public override void Advance (float stepTime)
		{
			base.Advance(stepTime);
			if (house == null) {
				Complete ();
				return;
			}
			if (house.liberation <= 0) {
				Complete();
				return;
			}
			StorageBuilding sb = unit.GetWorkplace() as StorageBuilding;
			if (sb == null) {
				Complete();
				return;
			}
			if (sb.storage.NumOfMats (Mats.Type.rags, MatContainer.MatAmountParam.freeStorage) == 0) { //full
				Complete();
				return;
			}
			if (unit.point != house.point) {
				unit.InsertMoveTo (house.point, ActionMoveTo.MovePriority.low, this);
				return;
			}
			// With stepTime 0.1 the timer gains 0.1 per step. Once it exceeds
			// House.ragProductionTime, one rag is added and the timer restarts at 0.
			house.ragProduction += stepTime;
			if (house.ragProduction > House.ragProductionTime) {
				house.ragProduction = 0;
				unit.mats.AddMats (Mats.Type.rags, 1);
				if (unit.mats.TotalFreeCapacity () == 0) {
					// The delivery amount is every rag the unit stores, which at this point fills
					// its capacity.
					unit.actions.Add (new ActionDeliverMats (unit, sb, ActionDeliverMats.DeliverDirection.toBuilding, Mats.Type.rags, unit.mats.NumOfMats(Mats.Type.rags, MatContainer.MatAmountParam.stored)));
					Complete ();
				}
				}
		}
		public override string InfoText ()
		{
			return Localize.Translate ("collect rag");
		}

		public override void AfterLoad () {
			base.AfterLoad ();
			house = BuildingManager.instance.GetHouse (housePoint);
		}

		public override void BeforeSave () {
			base.BeforeSave ();
		}

		public override bool IsStillValid() {
			// A nonzero house timer also makes the action invalid, so it passes this check only
			// between rag cycles.
			if (house == null || house.liberation <= 0 || house.ragProduction != 0) {
				return false;
				}
			return base.IsStillValid (); //for removed units
		}
		public override void Complete () {
			// Resetting here throws away partial progress toward the next rag.
			if (house != null) {
				house.ragProduction = 0; //like cancel
			}
			base.Complete ();
		}
	}
}
