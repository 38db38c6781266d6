/*
 * Done when a marketplace rallies to a building that is a fitting station whose own rally point
 * leads elsewhere, so two links in a chain must both be set.
 */
namespace Brinetor
{
  public class ObjectiveRallyPointMarketplaceToFitting : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      for (int index = SimManager.instance.sim.safeListBuildings.Count - 1; index >= 0; --index)
      {
        Building safeListBuilding = SimManager.instance.sim.safeListBuildings[index];
        if (safeListBuilding.type == Building.Type.marketplace && safeListBuilding.point != safeListBuilding.rallyPoint)
        {
          // A null lookup is skipped, so the rally point must land on a building.
          Building building = BuildingManager.instance.GetBuilding(safeListBuilding.rallyPoint, false);
          if (building != null && building.type == Building.Type.fittingStation && building.point != building.rallyPoint)
            return 1f;
        }
      }
      return 0.0f;
    }
  }
}
