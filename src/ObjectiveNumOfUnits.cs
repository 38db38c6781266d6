/*
 * Progress is the number of units in the sim data over intValue.
 */
namespace Brinetor
{
  public class ObjectiveNumOfUnits : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      return (float) SimManager.instance.sim.simData.units.Count / this.intValue;
    }
  }
}
