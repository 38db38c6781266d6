namespace Brinetor
{
	public partial class SatView
	{
		/// <summary>
		/// Styles a unit marker after the units standing on its tile (seated crew left out). A
		/// tile holding a nuke or rocket, or a vehicle carrying one, shows the nuke. Otherwise a
		/// vehicle wins over a soldier, and a soldier over a housekeeper, so only a tile of
		/// housekeepers alone shows as housekeeper. The marker shows as selected when any unit on
		/// the tile is selected. The count is the number of those units.
		/// </summary>
		void SetMat(SatUnit satUnit, Point point)
		{
			Unit[] onTile = UnitManager.instance.UnitsOnTile(point, false);
			bool nuke = false;
			bool vehicle = false;
			bool soldier = false;
			bool housekeeper = false;
			bool selected = false;
			foreach (Unit unit in onTile)
			{
				if (unit.HasNuke())
					nuke = true;
				else if (unit.GetBlueprint().isVehicle)
					vehicle = true;
				else if (unit.type == Unit.Type.housekeeper)
					housekeeper = true;
				else
					soldier = true;
				if (Select.instance.selectedUnits.Contains(unit))
					selected = true;
			}

			// A tile without units keeps the material it had.
			SatUnit.SatUnitAppearance appearance = SatUnit.SatUnitAppearance.undecided;
			if (nuke)
				appearance = SatUnit.SatUnitAppearance.nuke;
			else if (vehicle)
				appearance = selected ? SatUnit.SatUnitAppearance.vehicleSel : SatUnit.SatUnitAppearance.vehicleNotSel;
			else if (soldier)
				appearance = selected ? SatUnit.SatUnitAppearance.soldierSel : SatUnit.SatUnitAppearance.soldierNotSel;
			else if (housekeeper)
				appearance = selected ? SatUnit.SatUnitAppearance.houseKeeperSel : SatUnit.SatUnitAppearance.houseKeeperNotSel;

			satUnit.SetSelected(appearance, onTile.Length);
		}
	}
}
