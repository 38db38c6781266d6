/*
 * Sums the long routes of buildings whose blueprint is a depot and that are storage buildings,
 * then divides by intValue; depots of another class add nothing.
 */
namespace Brinetor
{
  public class ObjectiveNumOfLongRoutes : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = SimManager.instance.sim.safeListBuildings.Count - 1; index >= 0; --index)
      {
        Building safeListBuilding = SimManager.instance.sim.safeListBuildings[index];
        if (safeListBuilding.GetBlueprint().functionDepot && safeListBuilding is StorageBuilding)
          num += (safeListBuilding as StorageBuilding).NumOfLongRoutes();
      }
      return (float) num / this.intValue;
    }
  }
}
