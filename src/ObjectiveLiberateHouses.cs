/*
 * Counts houses whose liberation has reached 100 and divides by intValue; 5 of 10 gives 0.5.
 */
namespace Brinetor
{
  public class ObjectiveLiberateHouses : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      foreach (House house in SimManager.instance.sim.simData.houses.Values)
      {
        if (house.liberation >= 100f)
          ++num;
      }
      return (float) num / this.intValue;
    }
  }
}
