/*
 * Counts buildingType buildings in the listed statuses against intValue; 2 of 4 gives 0.5.
 */
using System.Collections.Generic;

namespace Brinetor
{
  public class ObjectiveBuildBuildings : TechObjective
  {
    public List<Building.Status> statuses;

    public override float Evaluate(bool onlyPeek)
    {
      return (float) BuildingManager.instance.NumOfBuildings(this.buildingType, this.statuses) / this.intValue;
    }
  }
}
