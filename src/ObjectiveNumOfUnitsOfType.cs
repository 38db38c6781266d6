/*
 * Counts units whose type equals unitType and divides by intValue; 3 such units against a target
 * of 12 gives 0.25.
 */
namespace Brinetor
{
  public class ObjectiveNumOfUnitsOfType : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = SimManager.instance.sim.safeListUnits.Count - 1; index >= 0; --index)
      {
        if (SimManager.instance.sim.safeListUnits[index].type == this.unitType)
          ++num;
      }
      return (float) num / this.intValue;
    }
  }
}
