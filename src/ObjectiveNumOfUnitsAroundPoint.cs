/*
 * Counts units strictly closer than floatValue to the objective point and divides by intValue; a
 * unit exactly at that distance is left out.
 */
namespace Brinetor
{
  public class ObjectiveNumOfUnitsAroundPoint : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = SimManager.instance.sim.safeListUnits.Count - 1; index >= 0; --index)
      {
        if (Point.Distance(SimManager.instance.sim.safeListUnits[index].point, new Point(this.pointX, this.pointZ)) < this.floatValue)
          ++num;
      }
      return (float) num / this.intValue;
    }
  }
}
