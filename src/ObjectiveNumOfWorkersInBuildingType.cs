/*
 * Sums workers only in buildings of buildingType, over intValue; workers in other building types
 * never count, so 3 against 6 gives 0.5.
 */
namespace Brinetor
{
  public class ObjectiveNumOfWorkersInBuildingType : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = SimManager.instance.sim.safeListBuildings.Count - 1; index >= 0; --index)
      {
        Building safeListBuilding = SimManager.instance.sim.safeListBuildings[index];
        if (safeListBuilding.type == this.buildingType)
          num += safeListBuilding.workers.Count;
      }
      return (float) num / this.intValue;
    }
  }
}
