/*
 * Measures how far from the start point the farthest house in any active area lies, counting only
 * houses whose Liberation is above -1, over floatValue. Reaching floatValue returns one at once.
 */
using System.Collections.Generic;

namespace Brinetor
{
  public class ObjectiveTeritorySize : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      float farthest = 0.0f;
      foreach (KeyValuePair<AreaPoint, Area> activeArea in SimManager.instance.sim.areas.activeAreas)
      {
        // Areas without a houses list are skipped.
        if (activeArea.Value.houses != null)
        {
          foreach (Point house in activeArea.Value.houses)
          {
            if (BuildingManager.instance.Liberation(house) > -1f)
            {
              float distance = Point.Distance(SimManager.instance.sim.simData.startPoint, house);
              if (distance >= this.floatValue)
                return 1f;
              if (distance > farthest)
                farthest = distance;
            }
          }
        }
      }
      return farthest / this.floatValue;
    }
  }
}
