/*
 * Base for actions aimed at another unit, held by ID so the link survives saving. The unit field
 * is not serialized: BeforeSave refreshes the ID and AfterLoad looks the unit up again. Advance
 * and IsStillValid both end the action once that ID leaves the simulation's unit table.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class ActionUnit : Action
    {
        [NonSerialized]
        public Unit actionUnit;
        public int actionUnitID;

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);
            if (!SimManager.instance.sim.simData.units.ContainsKey(actionUnitID)) {
                Complete();
                return;
            }
        }

        #region Save & Load

        public override void BeforeSave()
        {
            actionUnitID = actionUnit.ID;
        }

        public override void AfterLoad()
        {
            actionUnit = UnitManager.instance.GetUnit(actionUnitID);
            if (actionUnit == null) {
                Debug.Log("no unit");
            }
        }

        #endregion
        
        public override bool IsStillValid()
        {
            return SimManager.instance.sim.simData.units.ContainsKey(actionUnitID);
        }
    }
}
