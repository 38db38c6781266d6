namespace Brinetor
{
  public class ObjectiveRallyPoints : TechObjective
  {
    /// <summary>
    /// Longest chain of buildings rallying onward to other buildings, compared with intValue.
    /// </summary>
    public override float Evaluate(bool onlyPeek)
    {
      int num1 = 0;
      for (int index = SimManager.instance.sim.safeListBuildings.Count - 1; index >= 0; --index)
      {
        int num2 = 0;
        Building building = SimManager.instance.sim.safeListBuildings[index];
        int num3 = 0;
        while (building.point != building.rallyPoint)
        {
          ++num2;
          ++num3;
          Building building1 = BuildingManager.instance.GetBuilding(building.rallyPoint, false);
          // The chain ends at a rally point that is not a building.
          if (building1 == null)
            break;
          building = building1;
          // Bounds the walk so a cycle of rally points cannot loop forever.
          if (num3 > 100)
            break;
        }
        if (num2 > num1)
          num1 = num2;
        if (num1 >= this.intValue)
          return 1f;
      }
      return (float) num1 / this.intValue;
    }
  }
}
