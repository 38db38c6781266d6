/*
 * Counts workers of unitType employed in buildings of buildingType and divides by intValue; both
 * types must match, so a matching worker in another building type adds nothing.
 */
namespace Brinetor
{
  public class ObjectiveNumOfWorkersOfTypeInBuildingType : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = SimManager.instance.sim.safeListBuildings.Count - 1; index >= 0; --index)
      {
        Building safeListBuilding = SimManager.instance.sim.safeListBuildings[index];
        if (safeListBuilding.type == this.buildingType)
        {
          foreach (Unit worker in safeListBuilding.workers)
          {
            if (worker.type == this.unitType)
              ++num;
          }
        }
      }
      return (float) num / this.intValue;
    }
  }
}
