/*
 * On a real evaluation, adds an enemy at the objective point, with its type cast from intValue and
 * floatValue passed along; peeks do nothing.
 */
namespace Brinetor
{
  public class ObjectiveSpawnBugs : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      if (onlyPeek)
        return 0.0f;
      SimManager.instance.sim.horde.AddEnemy(new Point(this.pointX, this.pointZ), (Horde.EnemyType) this.intValue, this.floatValue);
      return 1f;
    }
  }
}
