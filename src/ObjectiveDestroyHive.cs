/*
 * Progress is destroyed hives (nest points minus living hives) over intValue; each real evaluation
 * also steps the view to the next living hive.
 */
namespace Brinetor
{
  public class ObjectiveDestroyHive : TechObjective
  {
    /// <summary>
    /// Rotating index into the living hive points; it wraps to zero past the end.
    /// </summary>
    private int count;

    public override float Evaluate(bool onlyPeek)
    {
      int index = SimManager.instance.sim.hiveNestPoints.Count - SimManager.instance.sim.hive.AliveHives();
      if (!onlyPeek)
      {
        Point[] points = SimManager.instance.sim.hive.AliveHivesPoints();
        if (points.Length != 0)
        {
          ++this.count;
          if (this.count >= points.Length)
            this.count = 0;
          this.viewPointX = points[this.count].x;
          this.viewPointZ = points[this.count].y;
        }
      }
      return (float) index / this.intValue;
    }
  }
}
