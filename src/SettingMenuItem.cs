/*
 * Binds one settings widget to a named GameSettings entry. ChangeValue writes the widget's current
 * value into Settings.instance.gameSettings through its string indexer, and SettingsMenu.Show
 * reads the value back into the widget.
 */
using UnityEngine;

namespace Brinetor
{
    public class SettingMenuItem : MonoBehaviour
    {
        public string settingName;
        public Checkbox checkbox;
        public Slider slider;
        public ListSelection listSelection;
        public KeySetting keySetting;

        public void ChangeValue()
        {
            // Resolution is stored as two numbers, taken at the selected index from the parallel
            // lists resPointListX and resPointListY.
            if (settingName == "screenResolution")
            {
                Settings.instance.gameSettings.screenResolutionX = Settings.instance.resPointListX[listSelection.index];
                Settings.instance.gameSettings.screenResolutionY = Settings.instance.resPointListY[listSelection.index];
                return;
            }

            // Values are stored as bool, float, int or KeyCode, the same types SettingsMenu.Show
            // casts back to. When several widgets are set, each one writes in turn and the last
            // write wins.
            if (checkbox != null)
            {
                bool isChecked = checkbox.isChecked;
                Settings.instance.gameSettings[settingName] = isChecked;
            }

            if (slider != null)
            {
                float val = slider.ReadValue();
                Settings.instance.gameSettings[settingName] = val;
            }

            if (listSelection != null)
            {
                int val = listSelection.index;
                Settings.instance.gameSettings[settingName] = val;
            }
            if (keySetting != null)
            {
                KeyCode val = keySetting.keyCode;
                Settings.instance.gameSettings[settingName] = val;
            }
        }
    }
}
