/*
 * Counts units holding matType equipment and divides by intValue; 4 of 8 gives 0.5, and more units
 * than the target give a result above one.
 */
namespace Brinetor
{
  public class ObjectiveNumOfEquipedUnits : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = SimManager.instance.sim.safeListUnits.Count - 1; index >= 0; --index)
      {
        if (SimManager.instance.sim.safeListUnits[index].HasEquipment(this.matType))
          ++num;
      }
      return (float) num / this.intValue;
    }
  }
}
