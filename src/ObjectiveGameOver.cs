/*
 * Returns one once living persons number intValue or fewer, and zero as soon as the count exceeds
 * it; that early exit skips the remaining units.
 */
namespace Brinetor
{
  public class ObjectiveGameOver : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = SimManager.instance.sim.safeListUnits.Count - 1; index >= 0; --index)
      {
        Unit safeListUnit = SimManager.instance.sim.safeListUnits[index];
        if (safeListUnit.GetBlueprint().isPerson && safeListUnit.Health() > 0f)
          ++num;
        if (num > this.intValue)
          return 0.0f;
      }
      return 1f;
    }
  }
}
