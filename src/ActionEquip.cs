/*
 * Sends a unit next to a storage building to take weapons, equipment, ammunition and a bandage
 * from its storage. The unit waits there until everything it should carry was available. The
 * static EquipUnit does the actual taking and is also called for crew by the material-delivery
 * action. Advance first removes any carried non-supply materials, then equips, and once equipping
 * reports success the unit rallies or steps out.
 */
using UnityEngine;

namespace Brinetor
{
	[System.Serializable]
	public class ActionEquip : ActionBuilding
	{
		/// <summary>
		/// Non-serialized, so it reads false again after a load until the next equip attempt.
		/// </summary>
		[System.NonSerialized] public bool isWaiting;
		// Constructors:
		public ActionEquip (Unit unit, Building building) {
			type = Type.equip;
			this.unit = unit;
			this.building = building;
			buildingPoint = building.point;
			isWaiting = false;
		}
		
		// Methods:
		public override void Advance(float stepTime) 
		{
			base.Advance(stepTime);
			
			if (building.status != Building.Status.open) {Complete(); return;}
			
			StorageBuilding storage = building as StorageBuilding;
			bool completeAction;
			
			if (!Point.NextTo(unit.point, building.point))
			{
				// Adjacency is enough; the unit does not need to stand on the building.
				unit.InsertMoveNextTo(unit.point, building.point, ActionMoveTo.MovePriority.low, 0.5f, this);
				return;
			}
			
			// Each carried non-supply type is removed with the full capacity as the amount,
			// emptying that type from the unit's container.
			for (int i = MatManager.NumOfMatTypes() - 1; i >= 0; i--) {
				if (unit.mats.NumOfMats(i, MatContainer.MatAmountParam.stored) > 0){
					if (!MatManager.instance.blueprints[i].isSupply){
						unit.mats.RemoveMats((Mats.Type)i, unit.mats.capacity);
					}
				}
			}
			
			// Check that all weapon and equipment of the type that the unit can use is available:
			completeAction = ActionEquip.EquipUnit(unit, storage);
			// A unit with a workplace finishes after one attempt, even if items were missing.
			if (unit.GetWorkplace() != null) {Complete(); return;}
			isWaiting = true;
			if (completeAction) {
				Complete();
				// The rally point is used only when it differs from the building's own point and
				// the unit is not a housekeeper; otherwise the unit just steps out.
				if (building.rallyPoint != building.point && unit.type != Unit.Type.housekeeper) {
					unit.RallyTo(building.rallyPoint, !Settings.ShiftPressed());
				}
				else {
					unit.StepOut(!Settings.ShiftPressed());
				}
			}
 
		}
		
		/// <summary>
		/// Returns true only when no enabled, unlocked item the unit should equip is still missing
		/// after it tried to take one of each.
		/// </summary>
		public static bool EquipUnit(Unit unit, StorageBuilding storage) {
			bool completeAction = true;
			for (int i = MatManager.NumOfMatTypes() - 1; i >= 0; i--) {
				// Only types the storage has enabled, the unit can equip, and whose tech is
				// unlocked are considered.
				if (storage.storage.enabled[i] && unit.CanEquip((Mats.Type)i) && Tech.instance.TechIsUnlocked(MatManager.instance.blueprints[i].dependsOnTech)) {
					if (storage.storage.RemoveMats((Mats.Type)i, 1) == 1) unit.AddEquipment((Mats.Type)i);
					// A type counts as missing only if the unit still lacks it after the attempt
					// and should equip it.
					if (storage.storage.enabled[i] && !unit.HasEquipment((Mats.Type)i) && unit.ShouldEquip((Mats.Type)i)) 
						completeAction = false;
				}
			}
			// Check that ammo and bandages are available:
			if (unit.HasEquipment(Mats.Type.granadeLauncher)) {
				// An empty counter is refilled from one stored supply item and set to that item's
				// ammo value, not added to it.
				if (unit.granades == 0) {
					if (storage.storage.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.available) > 0) {
						storage.storage.RemoveMats(Mats.Type.explosives, 1);
						unit.granades = MatManager.instance.blueprints[(int)Mats.Type.explosives].ammo;
					}
				}
				// Units without a workplace and with more than one free slot also carry one spare
				// item unless they already hold one; the same rule follows for each ammo type and
				// for bandages.
				if (unit.GetWorkplace() == null && unit.mats.TotalFreeCapacity() > 1 && unit.mats.NumOfMats(Mats.Type.explosives, MatContainer.MatAmountParam.stored) == 0)
					MatContainer.TransferMats(storage.storage, unit.mats, Mats.Type.explosives, 1);
			}
			
			if (unit.HasEquipment(Mats.Type.rifle)) {
				if (unit.bullets == 0) {
					if (storage.storage.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.available) > 0) {
						storage.storage.RemoveMats(Mats.Type.ammoBox, 1);
						unit.bullets = MatManager.instance.blueprints[(int)Mats.Type.ammoBox].ammo;
					}
				}
				if (unit.GetWorkplace() == null && unit.mats.TotalFreeCapacity() > 1 && unit.mats.NumOfMats(Mats.Type.ammoBox, MatContainer.MatAmountParam.stored) == 0)
					MatContainer.TransferMats(storage.storage, unit.mats, Mats.Type.ammoBox, 1);
			}
			
			if (unit.HasEquipment(Mats.Type.bow)) {
				if (unit.arrows == 0) {
					if (storage.storage.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.available) > 0) {
						storage.storage.RemoveMats(Mats.Type.quiver, 1);
						unit.arrows = MatManager.instance.blueprints[(int)Mats.Type.quiver].ammo;
					}
				}
				if (unit.GetWorkplace() == null && unit.mats.TotalFreeCapacity() > 1  && unit.mats.NumOfMats(Mats.Type.quiver, MatContainer.MatAmountParam.stored) == 0)
					MatContainer.TransferMats(storage.storage, unit.mats, Mats.Type.quiver, 1);
			}
			
			// Bandages are taken whatever the unit's weapons are.
			if (unit.GetWorkplace() == null && unit.mats.TotalFreeCapacity() > 1  && unit.mats.NumOfMats(Mats.Type.bandage, MatContainer.MatAmountParam.stored) == 0)
				MatContainer.TransferMats(storage.storage, unit.mats, Mats.Type.bandage, 1);

			return completeAction;
		}
		
		public override string InfoText() {
			if (isWaiting) return Localize.Translate("waiting for equipment");
			else return Localize.Translate("get equipment");
		}
 
		public override void AfterLoad() {
			base.AfterLoad();
		}
		
		public override void BeforeSave() {
			base.BeforeSave();
		}
		
		public override bool IsStillValid() {
			if (building == null || building.status != Building.Status.open) return false;
			return base.IsStillValid ();
		}
	}
}
