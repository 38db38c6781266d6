/*
 * Runs the jobs from the start of play through to saving, end to end through the example scene,
 * and checks what each leaves in the sim, the menus and the files under a throwaway root. The
 * constructor copies the repository's data files into that root and points Application.dataPath at
 * its Assets folder, so the game reads and writes beside it. Dispose releases held keys, lets the
 * base class check the logged errors, then deletes the root. Each test boots or lands the game
 * itself, and several drive play clocks with long single frames.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using Brinetor;
using Example;
using UnityEngine;
using Xunit;

namespace Brinetor.Tests
{
    /// <summary>
    /// The jobs from the start: new game, landing, intro, sim speed, save, load, continue, the save
    /// list, autosave and settings. Each test runs with the game's folder (data/, save/,
    /// Settings.cfg) in a fresh temporary folder holding a copy of data/.
    /// </summary>
    public class StartJobsTests : JobTests
    {
        /// <summary>
        /// A GUID makes it unique per test instance, so no test sees save files or Settings.cfg
        /// left by another; SaveFile and the file assertions build their paths from it.
        /// </summary>
        readonly string root;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own root and a fresh
        /// copy of data.
        /// </summary>
        public StartJobsTests()
        {
            root = Path.Combine(Path.GetTempPath(), "startjobs-" + Guid.NewGuid().ToString("N"));
            // The save folder is left for the game to create; the autosave test allows for it not
            // existing yet.
            Directory.CreateDirectory(Path.Combine(root, "Assets"));
            Directory.CreateDirectory(Path.Combine(root, "data"));
            foreach (string f in Directory.GetFiles(Path.Combine(Repo(), "data")))
            {
                File.Copy(f, Path.Combine(root, "data", Path.GetFileName(f)));
            }
            // With dataPath at root/Assets, the game's save folder and Settings.cfg end up
            // directly under root, where the assertions look for them.
            Application.dataPath = Path.Combine(root, "Assets");
        }

        public override void Dispose()
        {
            // Input.heldKeys is static, so a key left held by a failing test would stay pressed in
            // the next one.
            Input.heldKeys.Clear();
            try
            {
                // The error check sits in try so that dataPath is reset and the root deleted even
                // when its assertion fails.
                base.Dispose();
            }
            finally
            {
                Application.dataPath = null;
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// CallerFilePath supplies this source file's path at compile time; two directory levels up
        /// from tests/StartJobsTests.cs is the repository root, whose data folder the constructor
        /// copies.
        /// </summary>
        static string Repo([CallerFilePath] string file = "")
        {
            return Path.GetDirectoryName(Path.GetDirectoryName(file));
        }

        /// <summary>
        /// A save name maps to a .sav file in root/save, for example "autosave3" to
        /// root/save/autosave3.sav.
        /// </summary>
        string SaveFile(string name)
        {
            return Path.Combine(root, "save", name + ".sav");
        }

        [Fact]
        public void ScenarioLocksTechFreeUnlocksAllButObjectivesAndASecondNewGameLands()
        {
            Game.Boot();
            // The scenario at difficulty 2; the game stays in the orbital view with the landing
            // menu open until Land is called.
            Scene.NewGame(Scene.scenarioButton, 2);
            SimData data = SimManager.instance.sim.simData;
            Assert.Equal(GameManager.GameView.orbital, GameManager.instance.gameView);
            Assert.True(Scene.startGameMenu.gameObject.activeInHierarchy);
            Assert.Equal(2, Settings.instance.gameSettings.difficulty);
            Assert.False(data.allTechUnlocked);
            // Only the first two techs are open.
            Assert.Equal(2, data.tech.Count(t => t));
            Assert.True(data.tech[0] && data.tech[1]);
            // Starting a game stores that the intro was seen.
            Assert.Contains("<introFinished>true</introFinished>", File.ReadAllText(Path.Combine(root, "Settings.cfg")));
            Scene.Land();
            Scene.RunHours(0.05);
            Assert.NotEmpty(SimManager.instance.sim.simData.units);

            // Back to the main menu, then a free game: a new sim, landed again.
            GameManager.instance.SetView(1);
            Scene.NewGame(Scene.freeGameButton, 0);
            // NewGame replaced the sim, so data is read again; the old reference still points at
            // the scenario's sim.
            data = SimManager.instance.sim.simData;
            Assert.True(data.allTechUnlocked);
            Assert.Empty(data.units);
            // In a free game, a tech is open exactly when it is not one of SimManager's free-game
            // objectives.
            for (int i = 0; i < data.tech.Length; i++)
            {
                Assert.Equal(!SimManager.instance.freeGameObjectives.Contains((Tech.TechType)i), data.tech[i]);
            }
            Assert.True(Scene.startGameMenu.gameObject.activeInHierarchy);
            Scene.Land();
            Scene.RunHours(0.05);
            // Land fills the units of the same SimData that NewGame created, so the reference
            // taken before landing sees them.
            Assert.NotEmpty(data.units);
        }

        [Fact]
        public void LandedUnitsAreListedOnceInTheirArea()
        {
            Sim sim = Game.Landed();
            // Flattens every area's unit list into (area, unit) pairs, skipping areas whose list
            // is null. The count must equal the sim's units, and each pair's area must be the one
            // its unit's point maps to.
            var listed = sim.areas.areas.Cast<Area>().Where(a => a.units != null).SelectMany(a => a.units.Select(u => (a, u))).ToList();
            Assert.Equal(sim.simData.units.Count, listed.Count);
            Assert.All(listed, l => Assert.Same(sim.areas.GetAreaFromWorldPoint(l.u.point), l.a));
        }

        [Fact]
        public void TheAreasWrapAroundTheMapEastAndWest()
        {
            Sim sim = Game.Landed();
            // Past the last column of areas comes the first of the same row, and a point just west
            // of x 0 lies in the last column, with the points just west of the map's width.
            Assert.Equal(new AreaPoint(0, 2), sim.areas.GetAreaByAreaPoint(new AreaPoint(Areas.areasWidth, 2)).areaPoint);
            Assert.Same(sim.areas.GetAreaFromWorldPoint(new Point(Grid.mapWidth - 3, 40)), sim.areas.GetAreaFromWorldPoint(new Point(-3, 40)));
            // PointToArea itself does not wrap and rounds down: x -3 gives column -1, not 0.
            Assert.Equal(new AreaPoint(-1, 2), Area.PointToArea(new Point(-3, 40)));
        }

        [Fact]
        public void ANewSimsAreasFindTheCitysHousesBeforeSimManagerHoldsTheSim()
        {
            Game.Boot();
            // StartSim's new Sim() starts the areas' task; SimManager takes the sim only after.
            Sim sim = new Sim();
            // Polls at most 5000 times, sleeping about a millisecond each time, until the areas'
            // task has finished and at least one area holds houses.
            for (int i = 0; i < 5000 && (Areas.populatingAreas || !sim.areas.areas.Any(a => a.houses != null)); i++) System.Threading.Thread.Sleep(1);
            Assert.Null(SimManager.instance.sim);
            // Each city tile of the generated map must become one house somewhere among the areas,
            // so the two totals match.
            Assert.Equal(MapMaker.Tiles().Count(b => b == (byte)Biome.BiomeType.city), sim.areas.areas.Sum(a => a.houses == null ? 0 : a.houses.Count));
        }

        [Fact]
        public void TheIntroPlaysOnReplayAndOnAFirstNewGame()
        {
            // Once the intro was seen, New game asks; Replay intro plays it again.
            Game.Boot();
            // With introFinished set, New game asks whether to skip the intro instead of playing
            // it.
            Settings.instance.gameSettings.introFinished = true;
            Scene.newGameButton.Click();
            Assert.True(Scene.skipIntroSelection.activeSelf);
            Scene.replayIntroButton.Click();
            Assert.False(Scene.skipIntroSelection.activeSelf);
            Assert.True(Scene.cutscenes.enabled);
            // Runs frames until the cutscene disables itself; the cap of 20000 makes a stuck
            // cutscene fail the assertions below rather than hang.
            for (int i = 0; i < 20000 && Scene.cutscenes.enabled; i++) Scene.Frame();
            Scene.Frame();
            Assert.True(SimManager.instance.sim.simData.isIntro);
            Assert.NotEmpty(SimManager.instance.sim.simData.units);
            Assert.False(Scene.startGameMenu.gameObject.activeSelf);
            Scene.RunHours(0.05);
            // The intro's ages are behind it: the construction menu offers their buildings.
            Assert.True(Scene.construction.subCategories[3].GetComponentsInChildren<ConstructItem>(true).Single(i => i.buildingType == Building.Type.lumberCamp).gameObject.activeSelf);

            // A first run: New game plays the intro straight away.
            GameManager.instance.SetView(1);
            Scene.PlayIntro();
            Assert.True(SimManager.instance.sim.simData.isIntro);
            Assert.NotEmpty(SimManager.instance.sim.simData.units);
        }

        /// <summary>
        /// Measures how far the sim's clock moves over the given number of quarter-second frames.
        /// Waiting for each step means the date read at the end includes every step that was
        /// started. Paused, 20 frames must give TimeSpan.Zero.
        /// </summary>
        static TimeSpan Run(int frames)
        {
            DateTime start = SimManager.instance.sim.simData.dateTime;
            for (int i = 0; i < frames; i++)
            {
                Scene.Frame(0.25f);
                Scene.WaitForStep();
            }
            return SimManager.instance.sim.simData.dateTime - start;
        }

        [Fact]
        public void GameSpeedPausesAndSpeedsTheSim()
        {
            Game.Landed();
            // Speed 0 pauses and 1 runs at normal speed; speed 3 must move the clock more than
            // twice as far as normal over the same 40 frames.
            Scene.timeMenu.ClickTimeSpeed(0);
            Assert.Equal(TimeSpan.Zero, Run(20));
            Scene.timeMenu.ClickTimeSpeed(1);
            TimeSpan normal = Run(40);
            Scene.timeMenu.ClickTimeSpeed(3);
            TimeSpan fast = Run(40);
            Assert.True(normal > TimeSpan.Zero);
            Assert.True(fast > normal * 2, normal + " normal, " + fast + " fast");
        }

        [Fact]
        public void SaveRefusesEmptyAndTakenNamesAndASaveItemOverwritesItsOwnFile()
        {
            Game.Landed();
            Scene.ui.saveMenu.SetActive(true);
            Scene.Frame();
            // An empty name, one of only spaces and one with a path separator are all refused: the
            // menu stays open and no file is written.
            foreach (string bad in new[] { "", "  ", "a/b" })
            {
                Scene.menuSaveGame.inputField.text = bad;
                Scene.menuSaveGame.NewSave();
                Assert.True(Scene.ui.saveMenu.activeSelf);
            }
            Assert.Empty(Directory.GetFiles(Path.Combine(root, "save")));

            // The dot stays part of the name: the file is base.v2.sav, and nothing is taken as an
            // extension.
            Scene.menuSaveGame.inputField.text = "base.v2";
            Scene.menuSaveGame.NewSave();
            Assert.False(Scene.ui.saveMenu.activeSelf);
            Assert.True(File.Exists(SaveFile("base.v2")));
            DateTime written = File.GetLastWriteTimeUtc(SaveFile("base.v2"));

            // The same name again is refused; the listed save is saved over instead.
            Scene.ui.saveMenu.SetActive(true);
            Scene.menuSaveGame.inputField.text = "base.v2";
            Scene.menuSaveGame.NewSave();
            Assert.True(Scene.ui.saveMenu.activeSelf);
            // The refused second save must leave the first file's write time unchanged.
            Assert.Equal(written, File.GetLastWriteTimeUtc(SaveFile("base.v2")));
            Scene.ui.saveMenu.SetActive(false);
            // Time passes before the overwrite, so its write time can be strictly later than the
            // first.
            Scene.RunHours(0.1);
            Scene.ui.saveMenu.SetActive(true);
            Scene.menuSaveGame.ShowFiles();
            // Single requires the list to show exactly the one save.
            SaveGameItem item = Scene.menuSaveGame.master.GetComponentsInChildren<SaveGameItem>(true).Single();
            Assert.Equal("base.v2", item.text.text);
            item.Save();
            Assert.False(Scene.ui.saveMenu.activeSelf);
            // Saving over the listed item keeps a single file under the same name, with a newer
            // write time.
            Assert.Equal(new[] { SaveFile("base.v2") }, Directory.GetFiles(Path.Combine(root, "save")));
            Assert.True(File.GetLastWriteTimeUtc(SaveFile("base.v2")) > written);
        }

        [Fact]
        public void LoadRestoresTheSaveAndContinueTakesTheNewest()
        {
            Sim sim = Game.Landed();
            // Autosave off, so the only saves are the two named ones and Continue's newest save is
            // second.
            Settings.instance.gameSettings.autosave = 0;
            // A lumber camp, built at once, that has hired one of its two workers when saved.
            GameManager.instance.cheats.instaBuild.isOn = true;
            Building camp = Scene.Build(Building.Type.lumberCamp, new Point(122, 52));
            // At most 100 quarter-second frames, until the instantly built camp appears in the
            // sim's buildings.
            for (int i = 0; i < 100 && !sim.simData.buildings.ContainsKey(camp.point); i++)
            {
                Scene.Frame(0.25f);
                Scene.WaitForStep();
            }
            // The save must be made while the camp still lacks workers, so that after loading it
            // can be seen hiring the rest.
            Assert.True(camp.workers.Count < camp.desiredWorkers);
            Scene.Save("first");
            DateTime saved = sim.simData.dateTime;
            int units = sim.simData.units.Count;
            int workers = camp.workers.Count;
            Scene.RunHours(0.1);
            Scene.Save("second");
            DateTime second = sim.simData.dateTime;

            // Load builds a new sim from the first save: the sim reference differs, and the date,
            // unit count and camp workers match the moment of saving.
            Scene.Load("first");
            SimData data = SimManager.instance.sim.simData;
            Assert.NotSame(sim, SimManager.instance.sim);
            Assert.True(Scene.ui.gameUI.activeSelf);
            Assert.False(Scene.startGameMenu.gameObject.activeSelf);
            Assert.Equal(saved, data.dateTime);
            Assert.Equal(units, data.units.Count);
            Building loaded = data.buildings[camp.point];
            Assert.Equal(workers, loaded.workers.Count);
            // The loaded camp goes on hiring.
            Scene.RunHours(0.2);
            Assert.Equal(loaded.desiredWorkers, loaded.workers.Count);

            // A new game, its landing site picker open; Continue loads the newest save, landed.
            GameManager.instance.SetView(1);
            Scene.NewGame(Scene.freeGameButton, 1);
            // Waits for the areas' task of the new game, so the landing menu is open when Continue
            // is clicked.
            for (int i = 0; i < 5000 && Areas.populatingAreas; i++) { Scene.Frame(); System.Threading.Thread.Sleep(1); }
            Assert.True(Scene.startGameMenu.gameObject.activeSelf);
            // Continue picks the save with the newest write time, so the date is the one stored in
            // second, and it goes straight to the game UI.
            Scene.loadSave.Continue();
            Assert.Equal(second, SimManager.instance.sim.simData.dateTime);
            Assert.False(Scene.startGameMenu.gameObject.activeSelf);
            Assert.True(Scene.ui.gameUI.activeSelf);
        }

        [Fact]
        public void ContinueWithoutSavesKeepsTheMenuAndAMissingSaveIsReported()
        {
            Game.Boot();
            // With no saves, ContinueSave gives an empty string and Continue does nothing: there
            // is no sim and the view stays on the menu.
            Assert.Equal("", Scene.loadSave.ContinueSave());
            Scene.loadSave.Continue();
            Assert.Null(SimManager.instance.sim);
            Assert.Equal(GameManager.GameView.menu, GameManager.instance.gameView);

            // Listing the message keeps the base Dispose from failing on it; the assertion below
            // checks that it was really logged.
            expectedErrors.Add("File does not exist! " + SaveFile("missing"));
            Scene.loadSave.Load(SaveFile("missing"));
            Assert.Contains(expectedErrors[0], Debug.errors);
        }

        [Fact]
        public void TheSaveListShowsSavesNewestFirstAndDeleteRemovesOne()
        {
            Game.Boot();
            string dir = PathsAndDirs.SavePath();
            // Files with empty content still appear in the list; the .txt file does not.
            File.WriteAllText(Path.Combine(dir, "old.sav"), "");
            File.WriteAllText(Path.Combine(dir, "new.sav"), "");
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "");
            // old.sav is set an hour back, so newest first means new, then old.
            File.SetLastWriteTimeUtc(Path.Combine(dir, "old.sav"), DateTime.UtcNow.AddHours(-1));
            Scene.ui.loadMenu.SetActive(true);
            Scene.menuLoadGame.ShowFiles();
            // A second ShowFiles must not add duplicates: the list is rebuilt, not appended to.
            Scene.menuLoadGame.ShowFiles();
            SaveGameItem[] items = Scene.menuLoadGame.master.GetComponentsInChildren<SaveGameItem>(true);
            Assert.Equal(new[] { "new", "old" }, items.Select(i => i.text.text));

            // Delete removes both the file and its line in the list.
            items[0].Delete();
            Assert.False(File.Exists(Path.Combine(dir, "new.sav")));
            Assert.Equal(new[] { "old" }, Scene.menuLoadGame.master.GetComponentsInChildren<SaveGameItem>(true).Select(i => i.text.text));
        }

        [Fact]
        public void AutosaveRotatesThroughSixSlots()
        {
            Game.Boot();
            Scene.NewGame(Scene.freeGameButton, 1);
            // The sim is paused, yet the autosave clock still advances with frame time, as the
            // saves below show.
            Scene.timeMenu.ClickTimeSpeed(0);
            Settings.instance.gameSettings.autosave = 0;
            // A 1000-second frame with autosave off writes nothing; the folder may not exist yet.
            Scene.Frame(1000f);
            Assert.False(Directory.Exists(Path.Combine(root, "save")) && Directory.GetFiles(Path.Combine(root, "save")).Length > 0);

            // Every 5 minutes of play: autosave0 to autosave5, then autosave0 again.
            Settings.instance.gameSettings.autosave = 1;
            // 200 seconds is less than the five-minute interval, so nothing is saved yet.
            Scene.Frame(200f);
            Assert.False(File.Exists(SaveFile("autosave0")));
            // The sim's date an hour on before each save, so each save holds the hour it was made in.
            for (int i = 0; i < 7; i++)
            {
                // Seven saves go into six slots: slot 0 is written twice, the seventh save being
                // the second, so the next index is 1 and autosave0 holds the hour after autosave5.
                GameManager.instance.cheats.Plus1Hour();
                Scene.Frame(300f);
            }
            Assert.Equal(Enumerable.Range(0, 6).Select(i => SaveFile("autosave" + i)), Directory.GetFiles(Path.Combine(root, "save")).OrderBy(f => f));
            Assert.Equal(1, SimManager.instance.sim.simData.lastAutosaveIndex);
            Func<string, DateTime> saved = name =>
            {
                // A save file reads back as a BinaryFormatter-serialized SimData, whose dateTime
                // is compared.
                using (Stream s = File.OpenRead(SaveFile(name))) return ((SimData)new BinaryFormatter().Deserialize(s)).dateTime;
            };
            Assert.Equal(saved("autosave5").AddHours(1), saved("autosave0"));
        }

        [Fact]
        public void ASimStepCountsAsRunningOnceStepReturns()
        {
            Game.Landed();
            Scene.timeMenu.ClickTimeSpeed(0);
            Scene.WaitForStep();
            // Paused, so no frame starts a step; the step is run directly on the test thread with
            // the manager's step length.
            SimManager.instance.sim.Step(SimManager.instance.simStep);
            Assert.True(SimManager.instance.SimIsRunning());
        }

        /// <summary>An action that holds the step it advances in until the test opens the gate.</summary>
        [Serializable]
        class HeldAction : Action
        {
            /// <summary>
            /// Starts set, so HeldAction blocks nothing until a test resets it; static, so the test
            /// can reach it while the sim advances its own instance.
            /// </summary>
            public static readonly System.Threading.ManualResetEventSlim gate = new System.Threading.ManualResetEventSlim(true);

            public HeldAction()
            {
                type = Type.none;
            }

            /// <summary>
            /// Blocks the thread running the step until gate is set, so the step cannot finish
            /// while the gate is reset.
            /// </summary>
            public override void Advance(float stepTime)
            {
                gate.Wait();
            }
        }

        [Fact]
        public void AnAutosaveThatFallsDueWhileAStepRunsIsWrittenAfterTheStep()
        {
            Game.Landed();
            Settings.instance.gameSettings.autosave = 1;
            Scene.WaitForStep();
            // Inserted at a step boundary and at the front, so the next step reaches it before the
            // unit's own actions.
            SimManager.instance.sim.simData.units.Values.First().actions.Insert(0, new HeldAction());
            HeldAction.gate.Reset();
            try
            {
                // One second starts a step that blocks; the 300-second frame then makes the
                // autosave fall due while that step is still held.
                Scene.Frame(1f);
                Scene.Frame(300f);
                Assert.True(SimManager.instance.SimIsRunning());
                // No file yet: the autosave waits for the step instead of saving in the middle of
                // it.
                Assert.False(File.Exists(SaveFile("autosave0")));
            }
            finally
            {
                // Set in finally, so a failed assertion cannot leave the sim's thread blocked for
                // later tests.
                HeldAction.gate.Set();
            }
            Scene.WaitForStep();
            Scene.Frame();
            // Once the step has ended, a single frame writes the delayed autosave0.
            Assert.True(File.Exists(SaveFile("autosave0")));
        }

        [Fact]
        public void SettingsChangeApplySaveAndDefaults()
        {
            Game.Boot();
            // No Settings.cfg: the defaults, shown in the controls.
            Settings.GameSettings defaults = new Settings.GameSettings();
            Assert.Equal(defaults.keyUp, Settings.instance.gameSettings.keyUp);
            Assert.Equal(defaults.autosave, Settings.instance.gameSettings.autosave);
            Assert.Equal("W", Scene.SettingItem("keyUp").keySetting.keyText.text);
            Assert.False(Scene.SettingItem("invertZoom").checkbox.isChecked);

            Scene.ui.settingsMenu.SetActive(true);
            Scene.Click(Scene.SettingItem("invertZoom"), "Click");
            SettingMenuItem volume = Scene.SettingItem("masterVolume");
            // ChangeValue passes the slider's -10 into the settings, and Apply then sets the
            // mixer's MasterVolume to it.
            volume.slider.slider.value = -10;
            volume.ChangeValue();
            // Three Right clicks leave graphicsDetail at 2, and Apply selects graphicLevels[2] as
            // the render pipeline.
            Scene.Click(Scene.SettingItem("graphicsDetail"), "Right");
            Scene.Click(Scene.SettingItem("graphicsDetail"), "Right");
            Scene.Click(Scene.SettingItem("graphicsDetail"), "Right");
            Assert.True(Settings.instance.gameSettings.invertZoom);
            Assert.Equal(-10f, Settings.instance.gameSettings.masterVolume);
            Assert.Equal(2, Settings.instance.gameSettings.graphicsDetail);
            Scene.settingsMenu.Apply();
            Sound.instance.mixer.GetFloat("MasterVolume", out float master);
            Assert.Equal(-10f, master);
            Assert.Same(Scene.settings.graphicLevels[2], QualitySettings.renderPipeline);
            // One language (English): Right stays on it.
            Scene.Click(Scene.SettingItem("language"), "Right");
            Assert.Equal(0, Settings.instance.gameSettings.language);
            Scene.settingsMenu.LanguageChanged();
            Assert.Equal("en", UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code);

            // The controls tab; a key taken by another setting is refused, a free one (P) is taken.
            Scene.settingsTabButtons[1].Click();
            Assert.True(Scene.settingsMenu.tabs[1].activeSelf);
            Assert.False(Scene.settingsMenu.tabs[0].activeSelf);
            SettingMenuItem up = Scene.SettingItem("keyUp");
            Scene.Click(up, "Change");
            // Space is held for one frame while the control waits for a key; the key is refused,
            // the text shows the refusal and keyUp stays W.
            Input.heldKeys.Add(KeyCode.Space);
            Scene.Frame();
            Input.heldKeys.Clear();
            Assert.Equal("Invalid key!", up.keySetting.keyText.text);
            Assert.Equal(KeyCode.W, Settings.instance.gameSettings.keyUp);
            // P is free: one frame takes it, and the control stops waiting for input.
            Input.heldKeys.Add(KeyCode.P);
            Scene.Frame();
            Input.heldKeys.Clear();
            Assert.Equal(KeyCode.P, Settings.instance.gameSettings.keyUp);
            Assert.Null(KeySetting.waitingForInput);

            Scene.settingsMenu.Save();
            Assert.False(Scene.ui.settingsMenu.activeSelf);
            // Load reads Settings.cfg again, showing that Save wrote P and invertZoom to the file.
            Settings.instance.Load();
            Assert.Equal(KeyCode.P, Settings.instance.gameSettings.keyUp);
            Assert.True(Settings.instance.gameSettings.invertZoom);

            // Defaults reset the controls; the file keeps the saved values until saved again.
            Scene.ui.settingsMenu.SetActive(true);
            // Defaults resets only the shown controls; Close without Save leaves keyUp as P in the
            // file.
            Scene.settingsMenu.Defaults();
            Assert.Equal("W", up.keySetting.keyText.text);
            Assert.False(Scene.SettingItem("invertZoom").checkbox.isChecked);
            Scene.settingsMenu.Close();
            Assert.False(Scene.ui.settingsMenu.activeSelf);
            Assert.Contains("<keyUp>P</keyUp>", File.ReadAllText(Path.Combine(root, "Settings.cfg")));
        }
    }
}
