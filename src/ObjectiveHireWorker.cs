/*
 * One once the workerHired flag is set in the sim data, otherwise zero.
 */
namespace Brinetor
{
  public class ObjectiveHireWorker : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      return SimManager.instance.sim.simData.workerHired ? 1f : 0.0f;
    }
  }
}
