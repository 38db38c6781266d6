/*
 * Done once any marketplace's rally point differs from its own point; otherwise zero, with no
 * partial progress.
 */
namespace Brinetor
{
  public class ObjectiveRallyPointMarketplace : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      for (int index = SimManager.instance.sim.safeListBuildings.Count - 1; index >= 0; --index)
      {
        Building safeListBuilding = SimManager.instance.sim.safeListBuildings[index];
        if (safeListBuilding.type == Building.Type.marketplace && safeListBuilding.point != safeListBuilding.rallyPoint)
          return 1f;
      }
      return 0.0f;
    }
  }
}
