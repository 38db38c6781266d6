namespace Brinetor
{
  public class ObjectiveLiberateHouses : TechObjective
  {
    /// <summary>
    /// Only fully liberated houses, at 100 or more, count.
    /// </summary>
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      foreach (House house in SimManager.instance.sim.simData.houses.Values)
      {
        if ((double) house.liberation >= 100.0)
          ++num;
      }
      return (float) num / (float) this.intValue;
    }
  }
}
