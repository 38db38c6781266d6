/*
 * Sums every bugsKilled entry and returns that total over floatValue; for example, 30 killed
 * against a target of 120 gives 0.25.
 */
namespace Brinetor
{
  public class ObjectiveBugsKilled : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      float num = 0.0f;
      int index = 0;
      while (index < SimManager.instance.sim.simData.bugsKilled.Length)
      {
        num += SimManager.instance.sim.simData.bugsKilled[index];
        ++index;
      }
      return num / this.floatValue;
    }
  }
}
