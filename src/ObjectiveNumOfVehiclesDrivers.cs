/*
 * Counts units of unitType that have a driver, over intValue; a vehicle without one adds nothing,
 * so 2 of 4 gives 0.5.
 */
namespace Brinetor
{
  public class ObjectiveNumOfVehiclesDrivers : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = SimManager.instance.sim.safeListUnits.Count - 1; index >= 0; --index)
      {
        Unit safeListUnit = SimManager.instance.sim.safeListUnits[index];
        if (safeListUnit.type == this.unitType && safeListUnit.HasDriver())
          ++num;
      }
      return (float) num / this.intValue;
    }
  }
}
