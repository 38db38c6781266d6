/*
 * On a real evaluation, spawns a giant of the type cast from intValue. A nonzero pointX places it
 * at the objective point along with a crawler enemy; otherwise SpawnGiant is used and the result
 * is one only on success.
 */
namespace Brinetor
{
  public class ObjectiveSpawnGiant : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      if (onlyPeek)
        return 0.0f;
      if (this.pointX != 0)
      {
        SimManager.instance.sim.horde.giants.AddGiant((Giant.Type) this.intValue, new Point(this.pointX, this.pointZ));
        SimManager.instance.sim.horde.AddEnemy(new Point(this.pointX, this.pointZ), Horde.EnemyType.crawler, this.floatValue);
        return 1f;
      }
      return !SimManager.instance.sim.horde.giants.SpawnGiant((Giant.Type) this.intValue) ? 0.0f : 1f;
    }
  }
}
