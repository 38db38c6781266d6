using UnityEngine;

namespace Brinetor
{
  public class NewObjectives : MonoBehaviour
  {
    public TechObjective[] objectives;

    /// <summary>
    /// Advances at most one objective per call, only once progress reaches 1; peeks have no side
    /// effects.
    /// </summary>
    public void Evaluate()
    {
      if (this.objectives[SimManager.instance.sim.simData.currentObjective].Evaluate(true) >= 1f)
        ++SimManager.instance.sim.simData.currentObjective;
      print(SimManager.instance.sim.simData.currentObjective);
    }
  }
}
