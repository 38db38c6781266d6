/*
 * Done only when no giant has health above zero; otherwise the view points at the first living
 * giant and the result is zero.
 */
namespace Brinetor
{
  public class ObjectiveDefeatAllGiants : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      foreach (Giant giant in SimManager.instance.sim.simData.giants)
      {
        if (giant.Health() > 0f)
        {
          this.viewPointX = giant.point.x;
          this.viewPointZ = giant.point.y;
          return 0.0f;
        }
      }
      return 1f;
    }
  }
}
