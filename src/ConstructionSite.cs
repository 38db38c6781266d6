/*
 * Tracks material deliveries for a building under construction, with one delivered count per
 * material type, indexed like the blueprint's construction materials. It reports how complete the
 * supply is, counting both delivered stock and material that constructors carry, will pick up or
 * will gather.
 */
using System.Collections.Generic;

namespace Brinetor
{
    [System.Serializable]
    public class ConstructionSite
    {
        [System.NonSerialized] public Building building;

        public bool passed;
        public int[] delivered;

        public ConstructionSite(Building building)
        {
            this.building = building;

            // One slot per material type, all starting at zero.
            delivered = new int[MatManager.NumOfMatTypes()];
        }

        public float DeliveredPercentage()
        {
            BuildingBlueprint blueprint = building.GetBlueprint();

            float total = 0;
            float completed = 0;


            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
            {
                total += blueprint.ConstructionMaterials(building.point)[i];
                completed += delivered[i];
            }

            // Sums over all types before dividing. Example: needing 10 wood and 5 stone with 4 and
            // 2 delivered gives 6/15 = 0.4; when nothing is required, 0f/0f gives NaN.
            return completed / total;
        }

        public bool AllMatsDeliveredOrComing()
        {
            BuildingBlueprint blueprint = building.GetBlueprint();

            // Only types the building actually requires are checked.
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
                if (blueprint.ConstructionMaterials(building.point)[i] > 0 && DeliveredOrComingMat(i) < blueprint.ConstructionMaterials(building.point)[i])
                    return false;
       
            return true;
        }

        public bool AllMatsDelivered()
        {
            BuildingBlueprint blueprint = building.GetBlueprint();

            // Checks every type; unrequired types pass because their requirement is 0 or less.
            for (int i = 0; i < MatManager.NumOfMatTypes(); i++)
                if (delivered[i] < blueprint.ConstructionMaterials(building.point)[i])
                    return false;
            return true;
        }

        //How many mats are delivered + will be delivered
        public int DeliveredOrComingMat(int i)
        {
            // Once the delivered count meets the requirement, pending loads are no longer added.
            int numOfMats = delivered[i];           

            if (delivered[i] >= building.GetBlueprint().ConstructionMaterials(building.point)[i])
                return delivered[i];

            // A missing constructor list is created here, and the result is then only the
            // delivered count.
            if (building.constructors == null)
            {
                building.constructors = new List<Unit>();
                return numOfMats;
            }

            foreach (Unit unit in building.constructors)
            {
                foreach (Action action in unit.actions)
                {
                    if(action.type == Action.Type.construct)
                    {
                        ActionConstruct actionConstruct = action as ActionConstruct;
                        if (actionConstruct.building == building)
                        {
                            // For each construct action aimed at this building, the unit's stored
                            // stock of this type is added, plus one per matching pickupList entry.
                            numOfMats += unit.mats.NumOfMats(i, MatContainer.MatAmountParam.stored);

                            foreach (Mats.Type mat in actionConstruct.pickupList)
                                if ((int)mat == i)
                                    numOfMats++;
                        }
                    }
                    // Free gathering of this material counts its amount whatever building it is
                    // for.
                    if(action.type == Action.Type.gatherResourceFree)
                    {
                        ActionGatherResourceFree actionGather = action as ActionGatherResourceFree;
                        if((int)actionGather.matType == i)
                            numOfMats += actionGather.amount;
                        
                    }
                }
            }

            return numOfMats;
        }

    }
}
