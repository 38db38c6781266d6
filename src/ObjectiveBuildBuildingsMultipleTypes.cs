/*
 * Adds up the buildings in the listed statuses across every type in buildingTypes and divides by
 * intValue; 3 of one type and 1 of another against 8 gives 0.5.
 */
using System.Collections.Generic;

namespace Brinetor
{
  public class ObjectiveBuildBuildingsMultipleTypes : TechObjective
  {
    public List<Building.Status> statuses;
    public List<Building.Type> buildingTypes;

    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = 0; index < this.buildingTypes.Count; ++index)
        num += BuildingManager.instance.NumOfBuildings(this.buildingTypes[index], this.statuses);
      return (float) num / this.intValue;
    }
  }
}
