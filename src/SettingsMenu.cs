/*
 * Runs the settings screen. Init fills the resolution and language lists, and Show copies the
 * stored GameSettings into each SettingMenuItem widget. Apply pushes the stored values to audio,
 * screen mode, frame pacing, render pipeline, brightness and locale. Save stores the settings and
 * closes, Defaults resets the values and redraws the widgets, and LanguageChanged translates text
 * already placed in the UI after a locale change. ClickMenuButton switches tabs by pairing each
 * underline with the tab at the same index.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering.Universal;

namespace Brinetor
{
    public class SettingsMenu : MonoBehaviour
    {
        public GameObject gameMenu;
        public Settings settings;
        public SettingMenuItem[] settingItems;
        public GameObject[] menuButtonUnderLines;
        public GameObject[] tabs;
        public ListSelection resolutions;
        public ListSelection languages;
        public UnityEngine.Rendering.Volume volume;
        private ColorAdjustments bright;

        public void Init()
        {
            // Inactive children are included so items on hidden tabs are found too.
            settingItems = transform.GetComponentsInChildren<SettingMenuItem>(true);
            // ClickMenuButton indexes tabs by the underline index, so the two arrays need the same
            // length.
            if (tabs.Length != menuButtonUnderLines.Length)
            {
                Debug.LogError("settings tab mismatch");
            }

            resolutions.list = new string[settings.resStringList.Count];
            for (int i = 0; i < settings.resStringList.Count; i++)
            {
                resolutions.list[i] = settings.resStringList[i];
            }

            var locales = LocalizationSettings.AvailableLocales.Locales;
            languages.list = new string[locales.Count];
            for (int i = 0; i < locales.Count; i++)
            {
                var locale = locales[i];
                // A locale with no CultureInfo is listed by its own string form. The list order
                // matches AvailableLocales, so the stored language index picks the same locale in
                // Apply.
                string nativeName = locale.Identifier.CultureInfo != null
                                        ? locale.Identifier.CultureInfo.NativeName
                                        : $"{locale}";
                languages.list[i] = nativeName;
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // While a KeySetting is waiting for a key, Escape does not close the menu.
                if (KeySetting.waitingForInput != null) return;
                Close();
            }
        }

        public void Close()
        {
            // The game menu comes back only in ground or orbital view.
            if (GameManager.instance.gameView == GameManager.GameView.ground
                || GameManager.instance.gameView == GameManager.GameView.orbital)
                gameMenu.SetActive(true);

            gameObject.SetActive(false);
        }

        public void Save()
        {
            Settings.instance.Save();
            Close();
        }
        public void Apply()
        {
            Sound.instance.mixer.SetFloat("MasterVolume", settings.gameSettings.masterVolume);
            Sound.instance.mixer.SetFloat("MusicVolume", settings.gameSettings.musicVolume);

            // A level of exactly -30 on master or music counts as muted and pauses the music.
            if (Settings.instance.gameSettings.masterVolume == -30 || settings.gameSettings.musicVolume == -30)
            {
                Music.instance.Pause();
            }
            else
            {
                Music.instance.Unpause();
            }

            Sound.instance.mixer.SetFloat("SoundEffectVolume", settings.gameSettings.soundEffectVolume);

            // fullscreenX values 0, 1 and 2 select exclusive fullscreen, a fullscreen window and
            // windowed mode. Any other value leaves the screen mode unchanged.
            if (settings.gameSettings.fullscreenX == 0)
            {
                Screen.fullScreen = true;
                Screen.SetResolution((int)settings.gameSettings.screenResolutionX, (int)settings.gameSettings.screenResolutionY, FullScreenMode.ExclusiveFullScreen);
            }
            if (settings.gameSettings.fullscreenX == 1)
            {
                Screen.fullScreen = false;
                Screen.SetResolution((int)settings.gameSettings.screenResolutionX, (int)settings.gameSettings.screenResolutionY, FullScreenMode.FullScreenWindow);
            }
            if (settings.gameSettings.fullscreenX == 2)
            {
                Screen.fullScreen = false;
                Screen.SetResolution((int)settings.gameSettings.screenResolutionX, (int)settings.gameSettings.screenResolutionY, FullScreenMode.Windowed);
            }

            // With vsync on, the frame-rate target is -1, the platform default. With vsync off,
            // the frame rate is capped at 60.
            if (settings.gameSettings.vsync) { QualitySettings.vSyncCount = 1; Application.targetFrameRate = -1; }
            else
            {
                QualitySettings.vSyncCount = 0;
                Application.targetFrameRate = 60;
            }

            // graphicsDetail is used as an index into graphicLevels, the render pipeline assets.
            QualitySettings.renderPipeline = settings.graphicLevels[settings.gameSettings.graphicsDetail];

            UnityEngine.Rendering.VolumeProfile volumeProfile = volume.sharedProfile;
            // Brightness goes into the post-exposure of the profile's Color Adjustments override,
            // so the profile must contain that override for bright to be set.
            volume.profile.TryGet(out bright);
            bright.postExposure.value = settings.gameSettings.brightness;

            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[settings.gameSettings.language];
        }

        public void LanguageChanged()
        {
            // Popups are translated again from their stored original text, because their current
            // text is in the old language. A missing original is printed and skipped.
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[settings.gameSettings.language];
            MenuPopup[] popups = UI.instance.GetComponentsInChildren<MenuPopup>(true);
            for (int i = 0; i < popups.Length; i++)
            {
                popups[i].SetPopupText(popups[i].originalText);
                for (int j = 0; j < popups[i].moreLines.Length; j++)
                {
                    if (popups[i].originalmoreLines == null) print("missing originalmoreLines 0");
                    else if (j >= popups[i].originalmoreLines.Length) print("missing originalmoreLines 2");
                    else if (popups[i].originalmoreLines[j] == null) print("missing originalmoreLines 1");
                    else
                        popups[i].moreLines[j] = Localize.Translate(popups[i].originalmoreLines[j]);
                }
            }
            // Each building panel is refilled for the type it already shows.
            BuildingInfoPanel[] buildingInfoPanels = UI.instance.GetComponentsInChildren<BuildingInfoPanel>(true);
            for (int i = 0; i < buildingInfoPanels.Length; i++)
                buildingInfoPanels[i].Fill(buildingInfoPanels[i].type);

            // Each localized list gets its index set again to its current value, so any work done
            // on that assignment runs again in the new language.
            var listSelections = UI.instance.GetComponentsInChildren<ListSelection>(true);
            for (int i = 0; i < listSelections.Length; i++)
                if (listSelections[i].localize)
                    listSelections[i].index = listSelections[i].index;
        }

        public void Show()
        {
            foreach (var item in settingItems)
            {
                if (item.checkbox != null)
                {
                    // These casts must match the types ChangeValue stored under each setting name.
                    bool value = (bool)settings.gameSettings[item.settingName];
                    item.checkbox.isChecked = value;
                }
                if (item.slider != null)
                {
                    float value = (float)settings.gameSettings[item.settingName];
                    item.slider.SetValue(value);
                }
                if (item.listSelection != null)
                {
                    if (item.settingName == "screenResolution")
                    {
                        // Resolution is matched by width alone. The first entry with that width is
                        // selected, and a width missing from the list gives -1.
                        item.listSelection.index = settings.resPointListX.IndexOf(settings.gameSettings.screenResolutionX);
                    }
                    else
                    {
                        int value = (int)settings.gameSettings[item.settingName];
                        item.listSelection.index = value;
                    }
                }
                if (item.keySetting != null)
                {
                    KeyCode value = (KeyCode)settings.gameSettings[item.settingName];
                    item.keySetting.keyCode = value;
                }
            }
        }

        public void Defaults()
        {
            // Only the widgets are refreshed; nothing takes effect or is stored until Apply or
            // Save.
            settings.gameSettings = new Settings.GameSettings();
            Show();
        }

        /// <summary>
        /// sender must be one of the menuButtonUnderLines for a tab to show; any other object hides
        /// all of them.
        /// </summary>
        public void ClickMenuButton(GameObject sender)
        {
            for (int i = 0; i < menuButtonUnderLines.Length; i++)
            {
                // Only the underline and the tab of the clicked button stay shown.
                menuButtonUnderLines[i].SetActive(menuButtonUnderLines[i] == sender);
                tabs[i].gameObject.SetActive(menuButtonUnderLines[i] == sender);
            }
        }
    }
}
