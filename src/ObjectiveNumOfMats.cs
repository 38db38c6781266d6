/*
 * Totals matType wherever it is held (stored in unit containers, carried as equipment, and stored
 * in storage buildings), then divides by intValue.
 */
namespace Brinetor
{
  public class ObjectiveNumOfMats : TechObjective
  {
    public override float Evaluate(bool onlyPeek)
    {
      int num = 0;
      for (int index = SimManager.instance.sim.safeListUnits.Count - 1; index >= 0; --index)
      {
        Unit safeListUnit = SimManager.instance.sim.safeListUnits[index];
        if (safeListUnit.mats != null)
          num += safeListUnit.mats.NumOfMats(this.matType, MatContainer.MatAmountParam.stored);
        // Equipment counts as one item per unit, added on top of any of the same kind that the
        // unit stores.
        if (safeListUnit.HasEquipment(this.matType))
          ++num;
      }
      for (int index = SimManager.instance.sim.safeListBuildings.Count - 1; index >= 0; --index)
      {
        Building safeListBuilding = SimManager.instance.sim.safeListBuildings[index];
        // Only storage buildings are counted; the contents of other buildings are ignored.
        if (safeListBuilding is StorageBuilding)
          num += (safeListBuilding as StorageBuilding).storage.NumOfMats(this.matType, MatContainer.MatAmountParam.stored);
      }
      return (float) num / this.intValue;
    }
  }
}
