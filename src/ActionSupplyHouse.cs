/*
 * Delivers water or food from a worker's storage building to a house. Each Advance moves one stage
 * forward: fetch a load from storage, walk to the house, add it to the house's stock and call
 * Birth. Anything that makes the delivery pointless completes the action, such as a house with no
 * liberation, no workplace or an empty storage. The house reference is rebuilt from its cell after
 * loading.
 */
using System;
namespace Brinetor
{
    [Serializable]
    public class ActionSupplyHouse : Action

    {
        /// <summary>
        /// Cell of the house, kept so AfterLoad can look the house up again.
        /// </summary>
        private Point housePoint;
        private House house;
        private Mats.Type resource;
        public ActionSupplyHouse(Unit unit, House house, Mats.Type resource)
        : base()
        {
            type = Type.supplyHouse;
            this.unit = unit;
            housePoint = house.point;
            this.house = house;
            this.resource = resource;
        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            // A house with liberation at or below zero gets no supplies.
            if (house.liberation <= 0f) {
                Complete();
                return;
            }
            if (unit.GetWorkplace() == null) {
                Complete();
                return;
            }
            StorageBuilding storage = unit.GetWorkplace() as StorageBuilding;

            // Water and food go through the same stages; which block runs depends on the resource
            // chosen at construction.
            if (resource == Mats.Type.water) {
                // Deliveries only happen while the stock is below House.ResourceNeed(); otherwise
                // control falls through to the final Complete.
                if (house.water < House.ResourceNeed()) {
                    if (unit.mats.NumOfMats(resource, MatContainer.MatAmountParam.stored) == 0) {
                        if (storage.storage.NumOfMats(resource, MatContainer.MatAmountParam.available) == 0) {
                            Complete();
                            return;
                        }
                        if (unit.point != storage.point) {
                            unit.InsertMoveTo(storage.point, ActionMoveTo.MovePriority.low, 0.4f, this);
                            return;
                        }
                        // Takes up to a full load; the next Advance, now carrying the resource,
                        // heads to the house.
                        MatContainer.TransferMats(storage.storage, unit.mats, resource, unit.mats.capacity);
                        return;
                    }
                    else {
                        if (unit.point != house.point) {
                            unit.InsertMoveTo(house.point, ActionMoveTo.MovePriority.low, 0.4f, this);
                            return;
                        }
                        // The whole carried amount is added to the house, then cleared from the
                        // unit.
                        house.water += unit.mats.NumOfMats(resource, MatContainer.MatAmountParam.stored);
                        unit.mats.RemoveMats(resource, unit.mats.capacity);
                        // Whether Birth(1) returns true or not, this pass ends in Complete, either
                        // here or at the end of Advance.
                        if (house.Birth(1)) {
                            Complete();
                            return;
                        }
                    }
                }
            }
            if (resource == Mats.Type.food) {
                if (house.food < House.ResourceNeed()) {
                    if (unit.mats.NumOfMats(resource, MatContainer.MatAmountParam.stored) == 0) {
                        if (storage.storage.NumOfMats(resource, MatContainer.MatAmountParam.available) == 0) {
                            Complete();
                            return;
                        }
                        if (unit.point != storage.point) {
                            unit.InsertMoveTo(storage.point, ActionMoveTo.MovePriority.low, 0.4f, this);
                            return;
                        }
                        MatContainer.TransferMats(storage.storage, unit.mats, resource, unit.mats.capacity);
                        return;
                    }
                    else {
                        if (unit.point != house.point) {
                            unit.InsertMoveTo(house.point, ActionMoveTo.MovePriority.low, 0.4f, this);
                            return;
                        }
                        house.food += unit.mats.NumOfMats(resource, MatContainer.MatAmountParam.stored);
                        unit.mats.RemoveMats(resource, unit.mats.capacity);
                        // Food always completes after delivery; the result of Birth(2) is not
                        // used.
                        house.Birth(2);
                        Complete();
                        return;
                    }
                }
            }
            Complete();
        }

        public override string InfoText()
        {
            return Localize.Translate("supply house with {0}", new object[]{MatManager.instance.blueprints[(int)resource].TranslatedNameSingular ()});
        }

        #region Save & Load
        public override void AfterLoad()
        {
            base.AfterLoad();
            house = BuildingManager.instance.GetHouse(housePoint);
        }

        public override void BeforeSave()
        {
            base.BeforeSave();
        }
        #endregion

        /// <summary>
        /// Fails if the house could not be found after load or has lost its liberation.
        /// </summary>
        public override bool IsStillValid()
        {
            if (house == null || house.liberation <= 0f) {
                return false;
            }
            return base.IsStillValid();
        }
    }
}
