/*
 * Progress is the static military strength divided by intValue.
 */
namespace Brinetor
{
  public class ObjectiveMilitaryStrength : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      return (float) Sim.militaryStrength / this.intValue;
    }
  }
}
