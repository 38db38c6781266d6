/*
 * Starts a stationary bug attack at the objective point on a real evaluation, after clearing
 * attacks within 10000 of that point; peeks return zero and change nothing.
 */
namespace Brinetor
{
  public class ObjectiveBugAttack : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      if (onlyPeek)
        return 0.0f;
      SimManager.instance.sim.horde.ClearBugAttacksAround(new Point(this.pointX, this.pointZ), 10000);
      SimManager.instance.sim.horde.AttackStationary(new Point(this.pointX, this.pointZ));
      SimManager.instance.sim.simData.bugAttacks[SimManager.instance.sim.simData.bugAttacks.Count - 1].timeToRelocate = 1000000f;
      return 1f;
    }
  }
}
