/*
 * Finds the longest chain of rally points followed from building to building and reports it over
 * intValue, returning one as soon as any chain reaches the target.
 */
namespace Brinetor
{
  public class ObjectiveRallyPoints : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int longest = 0;
      for (int index = SimManager.instance.sim.safeListBuildings.Count - 1; index >= 0; --index)
      {
        int length = 0;
        Building building = SimManager.instance.sim.safeListBuildings[index];
        int steps = 0;
        // Each hop adds one link, even one whose lookup then comes back null; the walk stops at a
        // self-rallying building, at a null lookup, or after 101 hops so that cycles end.
        while (building.point != building.rallyPoint)
        {
          ++length;
          ++steps;
          Building next = BuildingManager.instance.GetBuilding(building.rallyPoint, false);
          if (next == null)
            break;
          building = next;
          if (steps > 100)
            break;
        }
        if (length > longest)
          longest = length;
        if (longest >= this.intValue)
          return 1f;
      }
      return (float) longest / this.intValue;
    }
  }
}
