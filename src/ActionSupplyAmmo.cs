/*
 * Has a supplier carry ammunition to a unit whose ranged weapon is out of it. Advance first makes
 * sure the supplier holds that ammo type, fetching it from its workplace storage if needed. It
 * then walks to the receiver, hands over one unit and sends the supplier back to the point saved
 * at construction. IsStillValid drops the job once the receiver no longer needs it or another
 * supplier is assigned, and Complete releases this supplier's ammoBoy claim.
 */
using System;
namespace Brinetor
{
    [Serializable]
    public class ActionSupplyAmmo : ActionUnit

    {
        public static int maxSearchDist = 8;
        /// <summary>
        /// Workplace cell, or the supplier's own cell if it has no workplace, taken at
        /// construction.
        /// </summary>
        private Point returnPoint;

        public ActionSupplyAmmo(Unit supplier, Unit ammoReciever)
        : base()
        {
            type = Type.supplyAmmo;
            unit = supplier;
            actionUnit = ammoReciever;
            actionUnitID = actionUnit.ID;
            if (supplier.GetWorkplace() != null) {
                returnPoint = supplier.GetWorkplace().point;
            }
            else {
                returnPoint = supplier.point;
            }
        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            // The ammo type is worked out again each step from the receiver's current ranged
            // weapon.
            Mats.Type _ammoType = EquipmentManager.WeaponAmmo(actionUnit.RangedWeapon());
            if (unit.mats.NumOfMats(_ammoType, MatContainer.MatAmountParam.stored) == 0) {
                if (unit.GetWorkplace() == null) {
                    Complete();
                    return;
                }
                StorageBuilding storage = unit.GetWorkplace() as StorageBuilding;
                if (storage.storage.NumOfMats(_ammoType, MatContainer.MatAmountParam.available) == 0) {
                    Complete();
                    return;
                }
                // Inserts a fetch ahead of this action, sized to the receiver's free capacity;
                // this action resumes after it.
                unit.actions.Insert(0, new ActionDeliverMats(unit, storage, ActionDeliverMats.DeliverDirection.fromBuilding,
                    _ammoType, actionUnit.mats.TotalFreeCapacity()));
                return;
            }
            if (unit.point != actionUnit.point) {
                unit.InsertMoveTo(actionUnit.point, ActionMoveTo.MovePriority.low, 0.3f, this);
                return;
            }
            // Hands over a single unit, then queues the walk back.
            MatContainer.TransferMats(unit.mats, actionUnit.mats, _ammoType, 1);
            unit.MoveTo(returnPoint, ActionMoveTo.MovePriority.low, null, true);
            Complete();
        }

        /// <summary>
        /// Valid only while the receiver is alive, has free room, is busy with an action, holds
        /// none of its ammo and is not served by a different supplier.
        /// </summary>
        public override bool IsStillValid()
        {
            if (!base.IsStillValid()) {
                return false;
            }
            if (actionUnit.Health() == 0f) {
                return false;
            }
            if (actionUnit.mats.TotalFreeCapacity() == 0) {
                return false;
            }
            if (actionUnit.CurrentActionType() == Action.Type.none) {
                return false;
            }
            Mats.Type _ammoType = EquipmentManager.WeaponAmmo(actionUnit.RangedWeapon());
            if (actionUnit.mats.TotalFreeCapacity() == 0) {
                return false;
            }
            if (actionUnit.mats.NumOfMats(_ammoType, MatContainer.MatAmountParam.stored) > 0) {
                return false;
            }
            if (actionUnit.ammoBoy != null && actionUnit.ammoBoy.ID != unit.ID) {
                return false;
            }
            return true;
        }

        public override void Complete()
        {
            // Clears the claim only if this supplier holds it, leaving another supplier's claim in
            // place.
            if (actionUnit.ammoBoy != null && actionUnit.ammoBoy.ID == unit.ID) {
                actionUnit.ammoBoy = null;
            }
            base.Complete();
        }

        public override string InfoText()
        {
            return Localize.Translate("supply ammo");
        }
    }
}
