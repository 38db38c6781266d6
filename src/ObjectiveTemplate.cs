/*
 * Adds nothing and defers to the base TechObjective evaluation.
 */
namespace Brinetor
{
  public class ObjectiveTemplate : TechObjective
  {
    public override float Evaluate(bool onlyPeek) => base.Evaluate(onlyPeek);
  }
}
