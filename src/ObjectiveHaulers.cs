/*
 * Counts units that carry matType equipment and have a workplace, over intValue; 3 such units
 * against a target of 6 gives 0.5.
 */
namespace Brinetor
{
  public class ObjectiveHaulers : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = SimManager.instance.sim.safeListUnits.Count - 1; index >= 0; --index)
      {
        if (SimManager.instance.sim.safeListUnits[index].HasEquipment(this.matType) && SimManager.instance.sim.safeListUnits[index].GetWorkplace() != null)
          ++num;
      }
      return (float) num / this.intValue;
    }
  }
}
