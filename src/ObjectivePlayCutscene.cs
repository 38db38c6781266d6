/*
 * On real evaluations, adds the current game speed step to delay until delay reaches floatValue,
 * then plays the cutscene numbered by intValue; peeks neither advance delay nor play anything.
 */
namespace Brinetor
{
  public class ObjectivePlayCutscene : TechObjective
  {
    public float delay;

    public override float Evaluate(bool onlyPeek)
    {
      if (onlyPeek)
        return 0.0f;
      this.delay += SimManager.instance.gameSpeeds[(int) SimManager.instance.gameSpeed];
      if (this.delay < this.floatValue)
        return 0.0f;
      Cutscenes.instance.PlayCutscene("cutscene" + this.intValue.ToString());
      return 1f;
    }
  }
}
