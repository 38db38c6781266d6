/*
 * Sums the worker counts of every building, whatever its type, and divides by intValue; 10 workers
 * against 20 gives 0.5.
 */
namespace Brinetor
{
  public class ObjectiveNumOfWorkers : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = SimManager.instance.sim.safeListBuildings.Count - 1; index >= 0; --index)
      {
        Building safeListBuilding = SimManager.instance.sim.safeListBuildings[index];
        num += safeListBuilding.workers.Count;
      }
      return (float) num / this.intValue;
    }
  }
}
