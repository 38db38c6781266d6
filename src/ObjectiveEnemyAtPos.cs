/*
 * Done if any enemy stands within intValue of the objective point; the check scans the square
 * around that point and keeps only the cells inside that circle.
 */
namespace Brinetor
{
  public class ObjectiveEnemyAtPos : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      Point a = new Point(this.pointX, this.pointZ);
      for (int x = this.pointX - this.intValue; x < this.pointX + this.intValue; ++x)
      {
        for (int z = this.pointZ - this.intValue; z < this.pointZ + this.intValue; ++z)
        {
          Point b = new Point(x, z);
          if (Point.Distance(a, b) <= this.intValue && SimManager.instance.sim.horde.EnemyPresent(b))
            return 1f;
        }
      }
      return 0.0f;
    }
  }
}
