/*
 * A list entry for one building type. In ground view, clicking it cycles the selection through the
 * on-screen buildings of that type, and SetShowing toggles the entry's own visibility only when
 * the state changes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Brinetor
{
    public class ListItem : MonoBehaviour
    {
        public Building.Type type;
        public int cycle;

        public MenuPopup popupIcon;
        public MenuPopup popupClick;
        public bool _showing;

        public void SetShowing(bool showing)
        {
            if (_showing == showing) return;
            _showing = showing;
            gameObject.SetActive(showing);
        }

        public void Click()
        {
            if (type == Building.Type.none) return;
            if (GameManager.instance.gameView != GameManager.GameView.ground) return;

            List<BuildingObject> matching = new List<BuildingObject>();
            // Matches are gathered in the spawned collection's order and rebuilt on each click, so
            // the cycle index may land on a different building if the set has changed.
            foreach (BuildingObject item in Ground.instance.buildingSpawner.spawned.Values)
            {
                if (item.building.type == type)
                {
                    if (Ground.instance.groundCam.OnScreen(item.transform.position))
                    {
                        matching.Add(item);
                    }
                }
            }

            if (matching.Count == 0) return;

            // The index moves before selecting, wrapping past the end. With three matches, cycle 2
            // becomes 0, and a fresh entry with cycle 0 first selects matching[1].
            cycle++;
            if (cycle > matching.Count - 1) cycle = 0;

            Select.instance.ClearUnitSelection();
            Select.instance.selectedResource = null;
            Select.instance.selectedBuilding = matching[cycle].building;
        }
    }
}
