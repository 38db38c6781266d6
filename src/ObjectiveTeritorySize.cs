using System.Collections.Generic;

namespace Brinetor
{
  public class ObjectiveTeritorySize : TechObjective
  {
    /// <summary>
    /// Farthest house from the start point with liberation above -1, as a fraction of floatValue.
    /// </summary>
    public override float Evaluate(bool onlyPeek)
    {
      float num1 = 0.0f;
      foreach (KeyValuePair<AreaPoint, Area> activeArea in SimManager.instance.sim.areas.activeAreas)
      {
        if (activeArea.Value.houses != null)
        {
          foreach (Point house in activeArea.Value.houses)
          {
            if (BuildingManager.instance.Liberation(house) > -1f)
            {
              float num2 = Point.Distance(SimManager.instance.sim.simData.startPoint, house);
              // Any house at floatValue or beyond completes at once.
              if (num2 >= this.floatValue)
                return 1f;
              if (num2 > num1)
                num1 = num2;
            }
          }
        }
      }
      return num1 / this.floatValue;
    }
  }
}
