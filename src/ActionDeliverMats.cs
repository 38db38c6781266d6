/*
 * Moves a unit to a storage building's move point and then transfers materials in one step. The
 * transfer goes either from the building's storage into the unit's own container, or from the unit
 * into the building. The amounts array is indexed by material type. Advance keeps inserting a move
 * until the unit stands on the point, then transfers and completes; when picking up, crew riding
 * with the unit may also be equipped from the same building. IsStillValid drops the order once the
 * building is gone, closed or destroyed, or keeps lacking what is asked.
 */
using UnityEngine;

namespace Brinetor
{
	[System.Serializable]
	public class ActionDeliverMats : ActionBuilding
	{
		public static float dropTime = 0.5f;
		public enum DeliverDirection { fromBuilding, toBuilding };
		public DeliverDirection deliverDirection;
		/// <summary>
		/// One entry per material type, cast to that type by its index; only positive entries are
		/// transferred.
		/// </summary>
		public int[] amounts;
		/// <summary>
		/// Counts failed pickup checks across IsStillValid calls and is not reset there; being
		/// non-serialized, it restarts at zero after a load.
		/// </summary>
		[System.NonSerialized] private int givup;
 
		// Constructors:
		public ActionDeliverMats (Unit unit, Building building, DeliverDirection direction, int[] amounts) {
			type = Type.deliverMats;
			this.unit = unit;
			this.building = building;
			deliverDirection = direction;
			this.amounts = amounts;
			buildingPoint = building.point;
			givup = 0;
		}
 
		public ActionDeliverMats(Unit unit, Building building, DeliverDirection direction, Mats.Type matType, int amount) {
			type = Type.deliverMats;
			this.unit = unit;
			this.building = building;
			deliverDirection = direction;
			// Sized to every material type so that only the requested type's slot is nonzero.
			amounts = new int[MatManager.NumOfMatTypes()];
			amounts[(int)matType] = amount;
			buildingPoint = building.point;
		}
 
		// Methods:
		public override void Advance(float stepTime) {
			base.Advance(stepTime);
 
			// A null move point leaves the unit no place to stand for this building, so the order
			// ends.
			Point p = building.MovePoint(unit.GetBlueprint().movementType);
			if (p == null) {
				Complete();
				return;
			}
			if (unit.point != p) {
				if (deliverDirection == DeliverDirection.toBuilding) {
					// A delivery with nothing carried has nothing to transfer, so it ends before
					// walking.
					if (unit.mats.TotalNumOfMats() == 0) {
						Complete(); 
						return;
					}
				}
				// The inserted move runs first; this action resumes on a later Advance once the
				// unit has arrived.
				unit.InsertMoveTo(p, ActionMoveTo.MovePriority.low, 0.4f, this);
				return;
			}
 
			// Both branches read this cast's storage, so the building is expected to be a storage
			// building.
			StorageBuilding storageBuilding = building as StorageBuilding;
 
			switch (deliverDirection) {
				case DeliverDirection.fromBuilding: 
					for (int i = 0; i < amounts.Length; i++)
						if (amounts[i] > 0)
							MatContainer.TransferMats(storageBuilding.storage, unit.mats, (Mats.Type)i, amounts[i]);
					// Equip others
					if (unit.crew != null && unit.crew.Count > 0) {
						foreach (Unit u in unit.crew) {
							// Firing ranges equip crew that already deal ranged damage; fitting
							// stations equip crew with no ranged damage.
							if (building.type == Building.Type.firingRange) {
								if (u.RangedDamage() > 0)	ActionEquip.EquipUnit(u, storageBuilding);
							}
							else if (building.type == Building.Type.fittingStation) {
								if (u.RangedDamage() == 0) 	ActionEquip.EquipUnit(u, storageBuilding);
							}
						}
					}
					Complete();
					break;
 
				case DeliverDirection.toBuilding: 
					for (int i = 0; i < amounts.Length; i++)
						if (amounts[i] > 0)
							MatContainer.TransferMats(unit.mats, storageBuilding.storage, (Mats.Type)i, amounts[i]);
 
					Complete();
					break;
			}
		}
 
		public override bool IsStillValid() {
			if (!SimManager.instance.sim.simData.buildings.ContainsKey(building.point) 
			    || building.status != Building.Status.open || building.Health() == 0) 
				return false;
 
			StorageBuilding storageBuilding = building as StorageBuilding;
			
			if (deliverDirection == DeliverDirection.toBuilding)
				{
				// A delivery is dropped when the building is full overall, or when any requested
				// type has no free room left.
				if (storageBuilding.storage.TotalFreeCapacity() == 0) return false;
				for (int i = 0; i < amounts.Length; i++)
					if (amounts[i] > 0 && storageBuilding.storage.NumOfMats(i, MatContainer.MatAmountParam.freeStorage) == 0)
						return false;
			}
 
			if (deliverDirection == DeliverDirection.fromBuilding){
				for (int i = 0; i < amounts.Length; i++){
					// Each requested type with none stored adds one, so with two missing types the
					// order survives ten checks and fails on the eleventh (22 > 20).
					if (amounts[i] > 0 && storageBuilding.storage.NumOfMats(i, MatContainer.MatAmountParam.stored) == 0)
						givup++;
				}
			}
			if (givup > 20) {return false;}
			return base.IsStillValid();
		}
 
		public override string InfoText() {
			string s = "";
			// Each requested name gets a leading space, which fills the gap the format strings
			// leave before {0}.
			for (int i = 0; i < amounts.Length; i++) {
				if (amounts[i] > 0)
					s += " " + MatManager.instance.blueprints[i].TranslatedNameSingular();
			}
 
			switch (deliverDirection) {
				case DeliverDirection.fromBuilding:
					return Localize.Translate("pick up{0} from {1}", s, BuildingManager.instance.blueprints[(int)building.type].TranslatedNameSingular());
				case DeliverDirection.toBuilding:
					return Localize.Translate("deliver{0} to {1}", s, BuildingManager.instance.blueprints[(int)building.type].TranslatedNameSingular());
				default: return "";
			}
		}
 
		public override void AfterLoad() {
			base.AfterLoad();
		}
 
		public override void BeforeSave() {
			base.BeforeSave();
		}
	}
}
