/*
 * Counts seated crew of crewType across all units of unitType and divides by intValue; two
 * vehicles seating one and two such crew, against 6, give 0.5.
 */
namespace Brinetor
{
  public class ObjectiveNumOfCrewOfTypeInVehicleOfType : TechObjective
  {
    /// <summary>
    /// Unit type the seated crew must match; unitType selects the vehicles.
    /// </summary>
    public Unit.Type crewType;

    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = SimManager.instance.sim.safeListUnits.Count - 1; index >= 0; --index)
      {
        Unit safeListUnit = SimManager.instance.sim.safeListUnits[index];
        if (safeListUnit.type == this.unitType && safeListUnit.crew != null)
        {
          foreach (Unit unit in safeListUnit.crew)
          {
            if (this.crewType == unit.type && unit.IsSeatedCrew())
              ++num;
          }
        }
      }
      return (float) num / this.intValue;
    }
  }
}
