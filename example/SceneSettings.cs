/*
 * Builds the settings window under settingsMenu: two tab buttons, each with an underline, then
 * setting items on the general or controls tab. Each item gets one control (checkbox, slider, list
 * picker or key setting) and named buttons whose actions change that control and, for most of
 * them, report through ChangeValue. SettingItem and Click let callers find an item by its setting
 * name and press one of its buttons by name. The Leave calls only affect fills of the wiring that
 * run after them.
 */
using Brinetor;
using UnityEngine;
using UnityEngine.UI;
using Slider = Brinetor.Slider;

namespace Example
{
    /// <summary>
    /// The settings window's controls: two tabs (general, controls) with their menu buttons and
    /// underlines, and a setting item per control, each button calling what its On Click list does.
    /// </summary>
    public static partial class Scene
    {
        public static SceneButton[] settingsTabButtons;

        static void BuildSettingsMenu()
        {
            // An item carries only the control it was given; the others stay empty.
            foreach (string f in new[] { "checkbox", "slider", "listSelection", "keySetting" }) wiring.Leave(typeof(SettingMenuItem), f);

            Transform s = settingsMenu.transform;
            settingsMenu.tabs = new[] { Go("GeneralTab", s), Go("ControlsTab", s, false) };
            settingsMenu.menuButtonUnderLines = new GameObject[2];
            settingsTabButtons = new SceneButton[2];
            // Button i, underline i and tab i share an index; each click hands that button's own
            // underline to ClickMenuButton.
            for (int i = 0; i < 2; i++)
            {
                SceneButton b = Button("TabButton" + i, s, null);
                // Declared inside the loop, so each lambda captures its own underline rather than
                // one variable shared by both passes.
                GameObject underline = Go("Underline", b.transform, i == 0);
                b.onClick = () => settingsMenu.ClickMenuButton(underline);
                settingsMenu.menuButtonUnderLines[i] = underline;
                settingsTabButtons[i] = b;
            }
            Transform general = settingsMenu.tabs[0].transform;
            Transform controls = settingsMenu.tabs[1].transform;

            SettingMenuItem item = NewSettingItem("invertZoom", general);
            item.checkbox = One<Checkbox>("Checkbox", item.transform);
            item.checkbox.box = On<Image>(item.checkbox.gameObject);
            // These copies exist for the lambda below: item is reassigned further down, and a
            // lambda capturing item would act on the last key item made.
            Checkbox checkbox = item.checkbox;
            SettingMenuItem checkboxItem = item;
            Button("Click", item.transform, () => { checkbox.Click(); checkboxItem.ChangeValue(); });

            item = NewSettingItem("masterVolume", general);
            item.slider = One<Slider>("Slider", item.transform);
            // Slider means Brinetor.Slider through the alias, so the UnityEngine.UI one is written
            // in full.
            item.slider.slider = On<UnityEngine.UI.Slider>(item.slider.gameObject);

            // These two pickers get fixed options, so ListItem replaces list.list with them.
            ListItem("graphicsDetail", general, One<ListSelection>("List", general), "Low", "Medium", "High");
            ListItem("autosave", general, One<ListSelection>("List", general), "None", "5 min", "10 min", "15 min", "30 min");
            // The resolution and language pickers already exist on settingsMenu; they are moved
            // under the general tab, and with no options passed ListItem sets their localize to
            // false and keeps their own lists.
            settingsMenu.resolutions.transform.SetParent(general, false);
            settingsMenu.languages.transform.SetParent(general, false);
            ListItem("screenResolution", general, settingsMenu.resolutions);
            ListItem("language", general, settingsMenu.languages);

            // Key items call k.Change directly, with no ChangeValue; the link back through
            // settingMenuItem is set for the key setting's own use.
            foreach (string key in new[] { "keyUp", "keyDown", "keyPause" })
            {
                item = NewSettingItem(key, controls);
                KeySetting k = One<KeySetting>("Key", item.transform);
                k.keyText = Text("KeyText", k.transform);
                k.settingMenuItem = item;
                item.keySetting = k;
                Button("Change", item.transform, k.Change);
            }
        }

        static SettingMenuItem NewSettingItem(string settingName, Transform tab)
        {
            SettingMenuItem item = One<SettingMenuItem>(settingName, tab);
            item.settingName = settingName;
            return item;
        }

        /// <summary>A list picker with its left and right arrows; the list's own options when none are given.</summary>
        static void ListItem(string settingName, Transform tab, ListSelection list, params string[] options)
        {
            SettingMenuItem item = NewSettingItem(settingName, tab);
            list.line = Text("Line", list.transform);
            if (options.Length > 0) list.list = options;
            else list.localize = false;
            item.listSelection = list;
            // list and item are parameters, so each call's arrow lambdas keep their own pair.
            Button("Left", item.transform, () => { list.Left(); item.ChangeValue(); });
            Button("Right", item.transform, () => { list.Right(); item.ChangeValue(); });
        }

        /// <summary>The settings window's item for a setting, and a button of it (Click, Left, Right, Change).</summary>
        public static SettingMenuItem SettingItem(string settingName)
        {
            // Gives the first match, or null when no item has that name.
            return System.Array.Find(settingsMenu.settingItems, i => i.settingName == settingName);
        }

        public static void Click(SettingMenuItem item, string button)
        {
            // Inactive children are searched too, so buttons on the hidden controls tab are found;
            // a name with no button makes Find return null, and calling Click on it throws.
            System.Array.Find(item.GetComponentsInChildren<SceneButton>(true), b => b.name == button).Click();
        }
    }
}
