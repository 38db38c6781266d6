/*
 * Done when the enemies in the areas around the objective point total floatValue or fewer; once
 * the running sum exceeds floatValue, zero is returned at once.
 */
namespace Brinetor
{
  public class ObjectiveKillEnemies : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      float enemies = 0.0f;
      // Steps by area size, sampling one world point per step across the square of radius intValue
      // widened by one area on each side.
      for (int x = this.pointX - this.intValue - Area.areaSize; x <= this.pointX + this.intValue + Area.areaSize; x += Area.areaSize)
      {
        for (int z = this.pointZ - this.intValue - Area.areaSize; z <= this.pointZ + this.intValue + Area.areaSize; z += Area.areaSize)
        {
          Area area = SimManager.instance.sim.areas.GetAreaFromWorldPoint(new Point(x, z));
          if (area != null && area.enemies != null)
            enemies += (float) area.EnemyTotalCount();
          if (enemies > this.floatValue)
            return 0.0f;
        }
      }
      return enemies <= this.floatValue ? 1f : 0.0f;
    }
  }
}
