/*
 * Counts units holding every kind listed in equipment, over intValue; the inner loop stops at the
 * first missing kind.
 */
namespace Brinetor
{
  public class ObjectiveNumOfMultiEquipedUnits : TechObjective
  {
    /// <summary>
    /// Kinds a unit must all hold; an empty array lets every unit count.
    /// </summary>
    public Mats.Type[] equipment;

    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = SimManager.instance.sim.safeListUnits.Count - 1; index >= 0; --index)
      {
        bool hasAll = true;
        foreach (Mats.Type type in this.equipment)
        {
          if (!SimManager.instance.sim.safeListUnits[index].HasEquipment(type))
          {
            hasAll = false;
            break;
          }
        }
        if (hasAll)
          ++num;
      }
      return (float) num / this.intValue;
    }
  }
}
