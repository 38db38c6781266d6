/*
 * Gathers a single material. With infiniteResources set, while the building is open and its first
 * recipe's first output has free room, present-worker time builds up. Each time that time passes
 * the recipe's production time, the output amount is added and progress starts again from zero.
 * Without infiniteResources, Advance does nothing here, and Warning reports a depleted resource
 * when no gatherResource lies within the service reach.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class ResourceCollectorBuilding : StorageBuilding
    {
        public float production;
        public ResourceCollectorBuilding(Point point, Type type) : base(point, type)
        {
        }

        public override void Advance(float stepTime)
        {
            base.Advance(stepTime);

            // Status
            if (status != Status.open) return;
            var blueprint = GetBlueprint();
            if (blueprint.infiniteResources)
            {                              
                // Work pauses, keeping its progress, while the output has no free room.
                if (storage.NumOfMats(blueprint.production[0].output[0].matType, MatContainer.MatAmountParam.freeStorage) > 0)
                {
                    var workers = NumOfPresentWorkers();
                    if (workers > 0)
                    {
                        production += stepTime * workers;
                        var cookbookIndex = 0; // For resource collector there must be one cookbook                        
                        // With productionTime 5, one worker and 1 s steps, production reaches 6 >
                        // 5 on the sixth step and is reset to 0, so overshoot does not carry over.
                        if (production > blueprint.production[cookbookIndex].productionTime)
                        {                            
                            // Output
                            production = 0f;
                            storage.AddMats(blueprint.production[cookbookIndex].output[0].matType, blueprint.production[cookbookIndex].output[0].amount);
                        }
                    }
                }
            }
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

        public override string Warning()
        {
            System.Text.StringBuilder warningText = new System.Text.StringBuilder(base.Warning());
            var blueprint = GetBlueprint();
            if (!blueprint.infiniteResources && SimManager.instance.sim.areas.FindNearestResource(point, blueprint.gatherResource, blueprint.serviceReach) == null)
            {
                // AppendLine also adds a line break after the message, on top of the leading "\n".
                warningText.AppendLine("\n" + Localize.Translate("Resource depleted!"));
            }
            return warningText.ToString();
        }
    }
}
