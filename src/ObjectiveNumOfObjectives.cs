/*
 * Counts tech items whose progress is complete, casting each index to a tech type, and divides by
 * intValue.
 */
namespace Brinetor
{
  public class ObjectiveNumOfObjectives : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      float num = 0.0f;
      for (int index = 0; index < Tech.instance.techItems.Length; ++index)
      {
        if (Tech.TechProgress((Tech.TechType) index) >= 1f)
          ++num;
      }
      return num / this.intValue;
    }
  }
}
