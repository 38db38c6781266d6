/*
 * Counts units of unitType that also hold matType equipment, over intValue; units of other types
 * never count, even when equipped.
 */
namespace Brinetor
{
  public class ObjectiveNumOfEquipedUnitsOfType : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = SimManager.instance.sim.safeListUnits.Count - 1; index >= 0; --index)
      {
        if (SimManager.instance.sim.safeListUnits[index].type == this.unitType && SimManager.instance.sim.safeListUnits[index].HasEquipment(this.matType))
          ++num;
      }
      return (float) num / this.intValue;
    }
  }
}
