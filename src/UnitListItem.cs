/*
 * A unit-list entry for one unit type. It shows or hides itself, and selects all on-screen units
 * of that type, or only the idle ones, in ground view. Each selection also marks the units'
 * spawned objects and plays one selection sound when anything was picked.
 */
using TMPro;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class UnitListItem : MonoBehaviour
    {
        public Unit.Type type;
        /// <summary>
        /// Cached visibility; SetShowing compares against it to avoid redundant SetActive calls.
        /// </summary>
        public bool _showing;

        public void SetShowing(bool showing)
        {
            // An unchanged value returns early, so the cache must match the real active state for
            // changes to apply.
            if (_showing == showing)
            {
                return;
            }
            _showing = showing;
            gameObject.SetActive(showing);
        }

        public void Init(Unit.Type type, bool showing)
        {
            this.type = type;
            // Only the cache is set here, not the GameObject's active state, so the two must
            // already agree when Init is called.
            _showing = showing;
        }

        /// <summary>
        /// Replaces the current selection with every living, non-seated unit of this type whose
        /// position is on screen; buildings and resources are deselected too.
        /// </summary>
        public void ClickAll()
        {
            if (GameManager.instance.gameView != GameManager.GameView.ground)
            {
                return;
            }
            // The selection is cleared even when no unit matches, so a click with nothing eligible
            // leaves nothing selected.
            Select.instance.ClearUnitSelection();
            Select.instance.selectedBuilding = null;
            Select.instance.selectedResource = null;
            bool foundAny = false;
            for (int unitId = SimManager.instance.sim.safeListUnits.Count - 1; unitId >= 0; unitId--)
            {
                Unit unit = SimManager.instance.sim.safeListUnits[unitId];
                // On-screen tests use the unit's world X and Z with height 0.
                if (unit.type == type && unit.IsSeatedCrew() == false && unit.Health() > 0 && Ground.instance.groundCam.OnScreen(new UnityEngine.Vector3(unit.worldX, 0, unit.worldZ)))
                {
                    foundAny = true;
                    Select.instance.AddUnitToSelection(unit);
                    // Units without a spawned object are still selected; only their visual
                    // OnSelect is skipped.
                    if (Ground.instance.unitSpawner.spawned.TryGetValue(unit.ID, out var unitObject))
                    {
                        unitObject.OnSelect();
                    }
                }
            }
            if (foundAny)
            {
                // The sound plays once per click, not once per unit.
                Sound.instance.PlayUnitSelection();
            }
        }

        /// <summary>
        /// Same as ClickAll, but a unit also needs no workplace and no current action to be picked.
        /// </summary>
        public void ClickIdle()
        {
            if (GameManager.instance.gameView != GameManager.GameView.ground)
            {
                return;
            }
            Select.instance.ClearUnitSelection();
            Select.instance.selectedBuilding = null;
            Select.instance.selectedResource = null;
            bool foundAny = false;
            for (int unitId = SimManager.instance.sim.safeListUnits.Count - 1; unitId >= 0; unitId--)
            {
                Unit unit = SimManager.instance.sim.safeListUnits[unitId];
                if (unit.type == type && unit.IsSeatedCrew() == false && unit.GetWorkplace() == null && unit.CurrentAction() == null && unit.Health() > 0 && Ground.instance.groundCam.OnScreen(new UnityEngine.Vector3(unit.worldX, 0, unit.worldZ)))
                {
                    foundAny = true;
                    Select.instance.AddUnitToSelection(unit);
                    if (Ground.instance.unitSpawner.spawned.TryGetValue(unit.ID, out var unitObject))
                    {
                        unitObject.OnSelect();
                    }
                }
            }
            if (foundAny)
            {
                Sound.instance.PlayUnitSelection();
            }
        }
    }
}
