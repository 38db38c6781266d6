/*
 * Sums the long routes of storage buildings of buildingType and divides by intValue; a building of
 * that type that is not a storage building adds nothing, so 3 routes against 6 give 0.5.
 */
namespace Brinetor
{
  public class ObjectiveNumOfLongRoutesFromBuildingType : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = SimManager.instance.sim.safeListBuildings.Count - 1; index >= 0; --index)
      {
        Building safeListBuilding = SimManager.instance.sim.safeListBuildings[index];
        if (safeListBuilding.type == this.buildingType && safeListBuilding is StorageBuilding)
          num += (safeListBuilding as StorageBuilding).NumOfLongRoutes();
      }
      return (float) num / this.intValue;
    }
  }
}
