/*
 * The count stays zero, so progress is zero for any nonzero intValue.
 */
namespace Brinetor
{
  public class ObjectiveNumOfRoutes : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      return (float) num / this.intValue;
    }
  }
}
