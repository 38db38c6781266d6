using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Brinetor
{
    public class SelectedIcon : MonoBehaviour
    {
        public Unit.Type type;
        public Image icon;
        public TextMeshProUGUI numOfUnits;
        public TextMeshProUGUI popupHeader;
        public TextMeshProUGUI popupDescription;

        public List<Mats.Type> equipment;

        /// <summary>
        /// Takes its icon and popup texts from the unit blueprint for this type, using the first
        /// icon.
        /// </summary>
        public void Init(Unit.Type type)
        {
            this.type = type;
            UnitBlueprint bp = UnitManager.instance.blueprints[(int)type];

            icon.sprite = bp.icons[0];
            icon.SetNativeSize();

            popupHeader.text = bp.unitName;
            popupDescription.text = bp.description;
        }


        /// <summary>
        /// Counts selected units of this type and hides the icon when there are none, so it
        /// disappears as units leave the selection.
        /// </summary>
        public void Fill()
        {
            int num = 0;

            foreach (Unit unit in Select.instance.selectedUnits)
            {
                if (unit.type == type)
                {
                    num ++;
                }
            }

            // if it turns out we have no units of this type any more, deactivate the icon
            if (num == 0)
            {        
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            numOfUnits.text = num.ToString();
        }


        public void Click()
        {
            // collect all units of the same type, deselect all other units and reselect only the units of that type
            // important: do not use the method SelectOneUnit because that deselects the enemy if there is one and would screw up everything

            List<Unit> units = new List<Unit>();

            // The matching units are copied out before the selection is cleared, since clearing
            // would empty the list being read.
            foreach (Unit unit in Select.instance.selectedUnits)
            {
                if (unit.type == type)
                    units.Add(unit);

            }

            Select.instance.ClearUnitSelection();

            foreach (Unit unit in units)
            {
                // Units are added one by one so that any selected enemy stays selected.
                Select.instance.AddUnitToSelection(unit, false);
                Ground.instance.unitSpawner.UpdateSelector(unit);
            }
            // The unit menu is refreshed once, after the whole new selection is built.
            Select.instance.unitMenu.ShowInfo();
        }
    }
}
