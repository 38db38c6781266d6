/*
 * Sends goods and a worker from a port to the building at its rally point by ship. Advance waits
 * at the port until a ship with a free crew slot is on site, then boards the worker as a seated
 * driver. It loads the ship from the first connection to the target that moves anything, and
 * queues the voyage, the deploy and the delivery on the ship.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class ActionTransfer : ActionBuilding

    {
        public ActionTransfer(Unit unit, Building building)
            : base()
        {
            type = Type.transfer;
            this.unit = unit;
            this.building = building;
            buildingPoint = building.point;
        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            if (unit.point != building.point) {
                unit.InsertMoveTo(building.point, ActionMoveTo.MovePriority.low, this);
                return;
            }
            Unit _ship;
            // Only ports that have workers and a rally point away from themselves can transfer.
            if (building.type != Building.Type.port || building.workers.Count == 0 || building.rallyPoint == building.point) {
                Complete();
                return;
            }
            _ship = building.ShipOnSite();
            // With no ship or no free slot, the worker stays and checks again next step.
            if (_ship == null) {
                return;
            }
            if (_ship.FreeCrewSlots() == 0) {
                return;
            }
            Building deliverBuilding = BuildingManager.instance.GetBuilding(building.rallyPoint, false);
            if (deliverBuilding == null) {
                Complete();
                return;
            }
            unit.BoardVehicle(_ship);
            unit.actions.Insert(0, new ActionDrive(unit, _ship));
            (unit.CurrentAction ()as ActionDrive).isSeated = true;
            StorageBuilding storageBuilding = building as StorageBuilding;
            Mats.Type matToDeliver = Mats.Type.none;
            int moveAmount = 0;
            // Loads as much as fits from the first connection toward the target that actually
            // moves material; matToDeliver stays none if nothing moved.
            foreach (Connection connection in storageBuilding.connections) {
                if (connection.toPoint == deliverBuilding.point) {
                    moveAmount = MatContainer.TransferMats(storageBuilding.storage, _ship.mats, connection.matType, _ship.mats.TotalFreeCapacity());
                    if (moveAmount > 0) {
                        matToDeliver = connection.matType;
                        break;
                    }
                }
            }
            // Ship actions run in order: sail to the target's water move point, deploy there, then
            // unload if anything was loaded.
            _ship.MoveTo(deliverBuilding.MovePoint(UnitBlueprint.MovementType.water), ActionMoveTo.MovePriority.low, this, true);
            _ship.actions.Add(new ActionDeploy(_ship, deliverBuilding.point, deliverBuilding.MovePoint(UnitBlueprint.MovementType.water)));
            if (matToDeliver != Mats.Type.none) {
                _ship.actions.Add(new ActionDeliverMats(_ship, deliverBuilding, ActionDeliverMats.DeliverDirection.toBuilding, matToDeliver, moveAmount));
            }
            Complete();
        }

        public override string InfoText()
        {
            return Localize.Translate("transfer");
        }
    }
}
