/*
 * Done when any unit of unitType carries a crew member, other than the first, whose ranged damage
 * is above zero.
 */
namespace Brinetor
{
  public class ObjectiveRangedUnitsInVehicle : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      for (int index = SimManager.instance.sim.safeListUnits.Count - 1; index >= 0; --index)
      {
        Unit safeListUnit = SimManager.instance.sim.safeListUnits[index];
        if (safeListUnit.type == this.unitType && safeListUnit.crew != null && safeListUnit.crew.Count > 1)
        {
          // Index zero is skipped, so a unit needs at least two crew to qualify.
          for (int i = 1; i < safeListUnit.crew.Count; ++i)
          {
            if (safeListUnit.crew[i].RangedDamage(false) > 0f)
              return 1f;
          }
        }
      }
      return 0.0f;
    }
  }
}
