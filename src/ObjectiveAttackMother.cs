/*
 * Scores the attack on the mother hive and aims the view at it; no mother point gives zero, and a
 * hive value under 5 gives one.
 */
using UnityEngine;

namespace Brinetor
{
  public class ObjectiveAttackMother : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      if (SimManager.instance.sim.simData.motherPoint == null)
        return 0.0f;
      this.viewPointX = SimManager.instance.sim.simData.motherPoint.x;
      this.viewPointZ = SimManager.instance.sim.simData.motherPoint.y;
      float num = SimManager.instance.sim.hive.HiveValue(SimManager.instance.sim.simData.motherPoint);
      if (num < 5f)
        return 1f;
      float f = num / Hive.motherHealth;
      // A health fraction at or below floatValue counts as done; for example, a fraction of 0.6
      // against a floatValue of 0.25 gives 0.4.
      return f <= this.floatValue ? 1f : 1f - f;
    }
  }
}
