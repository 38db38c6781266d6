/*
 * Makes a unit the driver of a vehicle taken from a storage building. Advance walks the unit to
 * the building and spawns the stored vehicle that fits its unit type. It removes the matching
 * material, seats the unit and replaces the unit's actions with a seated ActionDrive. The
 * workplace, follow-up orders and selection then pass to the vehicle, and the action completes.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class ActionPickupVehicle : ActionBuilding
    {
        public ActionPickupVehicle(Unit unit, Building building)
            : base()
        {
            type = Type.pickupVehicle;
            this.unit = unit;
            this.building = building;
            buildingPoint = building.point;
        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            // InsertMoveTo puts the walk ahead of this action, which runs again once the unit
            // arrives.
            if (unit.point != building.point) {
                unit.InsertMoveTo(building.point, ActionMoveTo.MovePriority.low, this);
                return;
            }
            StorageBuilding vehicleBuilding = building as StorageBuilding;
            Unit.Type _vehicleType = vehicleBuilding.VehicleStored(unit.type);
            // Nothing is stored for this unit type, so there is nothing to pick up.
            if (_vehicleType == Unit.Type.none) {
                Complete();
                return;
            }
            Point _movePoint;
            // Buildings placed on an edge (a shipyard on the shore) spawn the vehicle at their water
            // move point and move the driver there too. Other buildings spawn it on their own cell.
            if (vehicleBuilding.GetBlueprint().buildOnEdge != Biome.BiomeType.none) {
                _movePoint = vehicleBuilding.MovePoint(UnitBlueprint.MovementType.water);
                unit.point = _movePoint;
            }
            else {
                _movePoint = vehicleBuilding.point;
            }
            Unit _vehicle = UnitManager.instance.AddUnit(_vehicleType, _movePoint, null);
            SimManager.instance.sim.simData.vehiclesBorn++;
            // One unit of the vehicle's material leaves storage for each vehicle spawned.
            vehicleBuilding.storage.RemoveMats(Mats.VehicleToMat(_vehicleType), 1);
            unit.BoardVehicle(_vehicle);
            // The driver always loses its workplace; the vehicle only takes it over if the
            // building allows that vehicle type as a worker.
            if (unit.GetWorkplace() != null) {
                Building _workplace = unit.GetWorkplace();
                unit.SetWorkplace(null);
                if (_workplace.GetBlueprint().allowedWorkers.Contains(_vehicle.type)) {
                    _vehicle.SetWorkplace(_workplace);
                }
            }
            unit.ClearActions();
            unit.actions.Add(new ActionDrive(unit, _vehicle));
            (unit.CurrentAction() as ActionDrive).isSeated = true;
            // For a vehicle without a job, both moves are inserted at the front, so it drives to
            // the building's cell before following the rally order.
            if (_vehicle.GetWorkplace() == null) {
                if (vehicleBuilding.rallyPoint != vehicleBuilding.point) {
                    _vehicle.RallyTo(vehicleBuilding.rallyPoint, true);
                    _vehicle.InsertMoveTo(vehicleBuilding.point, ActionMoveTo.MovePriority.low, null);
                }
                else {
                    // Without a rally point, a building not on an edge sends the vehicle to a
                    // random ground neighbour cell, or to its own cell if none is found.
                    if (vehicleBuilding.GetBlueprint().buildOnEdge == Biome.BiomeType.none) {
                        Point _driverMovePoint = vehicleBuilding.point;
                        Point _mP = Grid.Around8PointRandom(vehicleBuilding.point, UnitBlueprint.MovementType.ground);
                        if (_mP != null) {
                            _driverMovePoint = _mP;
                        }
                        _vehicle.MoveTo(_driverMovePoint, ActionMoveTo.MovePriority.low, 0.5f, null, true);
                        _vehicle.InsertMoveTo(vehicleBuilding.point, ActionMoveTo.MovePriority.low, null);
                    }
                }
            }
            // Selection follows the driver into the vehicle.
            if (Select.instance.selectedUnits.Contains(unit)) {
                Select.instance.selectedUnits.Remove(unit);
                Select.instance.selectedUnits.Add(_vehicle);
            }
            Complete();
        }

        public override string InfoText()
        {
            return Localize.Translate("board vehicle");
        }
    }
}
