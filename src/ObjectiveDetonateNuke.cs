/*
 * One once the nukeFired flag is set, otherwise zero.
 */
namespace Brinetor
{
  public class ObjectiveDetonateNuke : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      return SimManager.instance.sim.simData.nukeFired ? 1f : 0.0f;
    }
  }
}
