/*
 * Has a farmer water a field it has claimed until the field's growth counter, negative while it
 * needs water, reaches zero. The constructor claims the field through farmerID and Complete
 * releases it. IsStillValid fails once another farmer holds the claim or no watering is needed.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class ActionWaterField : ActionBuilding
    {
        [NonSerialized]
        public static float wateringTime = 5f;

        public ActionWaterField(Unit unit, Building building)
            : base()
        {
            type = Type.waterField;
            this.unit = unit;
            this.building = building;
            buildingPoint = building.point;
            (building as FieldBuilding).farmerID = unit.ID;
        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            if (building.status != Building.Status.open) {
                Complete();
                return;
            }
            if (unit.point != building.point) {
                unit.InsertMoveTo(building.point, ActionMoveTo.MovePriority.low, 0.4f, this);
                return;
            }
            // Each step at the field uses one water and adds stepTime to growth; for example,
            // growth -2 at stepTime 0.5 takes four steps and is then clamped to 0.
            unit.mats.RemoveMats(Mats.Type.water, 1);
            FieldBuilding field = building as FieldBuilding;
            field.growth += stepTime;
            if (field.growth >= 0f) {
                field.growth = 0f;
                Complete();
            }
        }

        public override string InfoText()
        {
            return Localize.Translate("water field");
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

        public override bool IsStillValid()
        {
            if ((building as FieldBuilding).growth >= 0f) {
                return false;
            }
            if (unit.ID != (building as FieldBuilding).farmerID) {
                return false;
            }
            return base.IsStillValid();
        }

        public override void Complete()
        {
            (building as FieldBuilding).farmerID = -1;
            base.Complete();
        }
    }
}
