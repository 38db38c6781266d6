/*
 * A storage building that depends on the field buildings found within its blueprint's service
 * reach around its point. It counts and lists those fields, and sums one material's available
 * amount across the ones that are storage buildings. Each call queries the areas again. Warning
 * names the field type when none are in reach, and the save, load and destroy hooks only defer to
 * the base class.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class FarmBuilding : StorageBuilding
    {

        public FarmBuilding(Point point, Type type) : base(point, type)
        {
            
        }

        /// <summary>
        /// The reach comes from the blueprint the caller passes, not from GetBlueprint. Fields that
        /// are not StorageBuilding add nothing, and the result is 0 when no fields are in reach.
        /// </summary>
        public int MatsInSupport(Mats.Type type, BuildingBlueprint blueprint)
        {
            var buildings = SimManager.instance.sim.areas.GetBuildings(point, Type.field, blueprint.serviceReach);
            int result = 0;
            foreach (var item in buildings)
            {
                if (item is StorageBuilding building)
                {
                    result += building.storage.NumOfMats(type, MatContainer.MatAmountParam.available);
                }
            }
            return result;
        }        

        public override void AfterLoad()
        {
            base.AfterLoad();
        }

        public override void BeforeDestroy()
        {
            base.BeforeDestroy();
        }

        public override void BeforeSave()
        {
            base.BeforeSave();
        }

        public int NumOfSupportBuildings()
        {
            var blueprint = GetBlueprint();
            return SimManager.instance.sim.areas.GetBuildings(point, Type.field, blueprint.serviceReach).Length;
        }

        public Building[] SupportBuildings()
        {
            var blueprint = GetBlueprint();
            return SimManager.instance.sim.areas.GetBuildings(point, Type.field, blueprint.serviceReach);
        }

        public override string Warning()
        {
            string warning = base.Warning();
            var blueprint = GetBlueprint();
            if (SimManager.instance.sim.areas.GetBuildings(point, Type.field, blueprint.serviceReach).Length == 0)
            {                
                // The message is filled with the field blueprint's plural name.
                warning += "\n" + Localize.Translate("No {0}!", BuildingManager.instance.blueprints[(int)Type.field].TranslatedNamePlural());
            }
            return warning;
        }
    }
}
