/*
 * Keeps a worker busy at its workplace building. Each Advance checks the building's state. A
 * building under construction gets a construct action first, and the worker walks to the
 * building's move point for its movement type. Radars with no progress and idle factories end the
 * job, and resource collectors with full storage start an export run.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class ActionWork : ActionBuilding
    {
        public ActionWork(Unit unit, Building building)
            : base()
        {
            type = Type.work;
            this.unit = unit;
            this.building = building;
            buildingPoint = building.point;
        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            playingSound = false;
            if (unit.GetWorkplace() == null) {
                Complete();
                return;
            }
            // Construction is inserted ahead of this action; work resumes when it finishes.
            if (building.status == Building.Status.construction) {
                unit.actions.Insert(0, new ActionConstruct(unit, building));
                return;
            }
            Point movePoint = building.MovePoint(unit.GetBlueprint().movementType);
            if (movePoint != null && unit.point != movePoint) {
                unit.InsertMoveTo(movePoint, ActionMoveTo.MovePriority.low, null);
            }
            if (building.GetBlueprint().functionRadar && (building as RadarBuilding).progress == 0f) {
                Complete();
                return;
            }
            if (building.GetBlueprint().functionFactory) {
                FactoryBuilding factory = building as FactoryBuilding;
                if (factory.production <= 0f && factory.ReadyToProduce() == false) {
                    Complete();
                    return;
                }
            }
            if (building.GetBlueprint().functionResourceCollector) {
                if ((building as StorageBuilding).storage.FullCapacity()) {
                    Export(building.GetBlueprint().gatherResource);
                }
            }
        }

        /// <summary>
        /// Queues two actions ahead of the work: first load from this building, then unload at a
        /// storage found within routeReach. Nothing is queued if no such storage exists, and both
        /// use the unit's current free capacity.
        /// </summary>
        private void Export(Mats.Type mat)
        {
            StorageBuilding _target = SimManager.instance.sim.areas.FindStorageToDeliverMat(building as StorageBuilding, mat, BuildingManager.routeReach);
            if (_target != null) {
                unit.actions.Insert(0, new ActionDeliverMats(unit, building, ActionDeliverMats.DeliverDirection.fromBuilding, mat, unit.mats.TotalFreeCapacity()));
                unit.actions.Insert(1, new ActionDeliverMats(unit, _target, ActionDeliverMats.DeliverDirection.toBuilding, mat, unit.mats.TotalFreeCapacity()));
            }
        }

        public override string InfoText()
        {
            return Localize.Translate("work in") + " " + BuildingManager.instance.blueprints[(int)building.type].TranslatedNameSingular ();
        }

        #region Save & Load

        public override void AfterLoad()
        {
            base.AfterLoad();
        }

        public override void BeforeSave()
        {
            base.BeforeSave();
        }
        #endregion
    }
}
