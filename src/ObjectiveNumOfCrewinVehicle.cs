/*
 * Done when any unit of unitType has at least intValue crew, all of them seated; there is no
 * partial progress.
 */
namespace Brinetor
{
  public class ObjectiveNumOfCrewinVehicle : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      for (int index = SimManager.instance.sim.safeListUnits.Count - 1; index >= 0; --index)
      {
        Unit safeListUnit = SimManager.instance.sim.safeListUnits[index];
        if (safeListUnit.type == this.unitType && safeListUnit.crew != null && safeListUnit.crew.Count >= this.intValue && safeListUnit.AllCrewSeated())
          return 1f;
      }
      return 0.0f;
    }
  }
}
