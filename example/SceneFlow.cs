using System;
using System.IO;
using System.Linq;
using System.Text;
using Brinetor;
using UnityEngine;

namespace Example
{
    /// <summary>The player's clicks, as the buttons and menus of the scene make them.</summary>
    public static partial class Scene
    {
        /// <summary>
        /// Main menu New game, skip the intro, free game, normal difficulty, Start: the orbital
        /// view with the landing site picker.
        /// </summary>
        public static void NewFreeGame(int difficulty = 1)
        {
            NewGame(freeGameButton, difficulty);
        }

        /// <summary>New game, skip the intro, the style (free game or scenario), the difficulty, Start.</summary>
        public static void NewGame(SceneButton style, int difficulty)
        {
            // A player who has played the intro before (Settings.cfg says so) is asked whether to
            // skip it; on a first run New game would play the intro instead (PlayIntro).
            Settings.instance.gameSettings.introFinished = true;
            newGameButton.Click();
            skipIntroButton.Click();
            Frame();
            style.Click();
            difficultyButtons[difficulty].Click();
            startButton.Click();
            Frame();
        }

        /// <summary>
        /// First run: New game plays the intro cutscene; at its end (its time runs out) the intro
        /// mission loads from data/intro.sav.
        /// </summary>
        public static void PlayIntro(int maxFrames = 20000)
        {
            Settings.instance.gameSettings.introFinished = false;
            newGameButton.Click();
            for (int i = 0; i < maxFrames && cutscenes.enabled; i++)
            {
                Frame();
            }
            Frame();
        }

        /// <summary>Lands on the map's city, as a click on a landable site does.</summary>
        public static void Land()
        {
            Land(MapMaker.City);
        }

        public static void Land(Point point)
        {
            // The player looks over the globe for a moment; the sim steps meanwhile.
            for (int i = 0; i < 600 && simManager.sim.stepCount == 0; i++)
            {
                Frame();
                WaitForStep();
            }
            startGameMenu.Land(point);
            Frame();
        }

        /// <summary>
        /// Runs frames until the sim's date has moved on by the given in-game hours: at the fast
        /// game speed (the time menu's fast button), in frames of a quarter second. The sim steps
        /// on a background task, so each frame waits for a running step to finish first.
        /// </summary>
        public static void RunHours(double hours, int maxFrames = 200000)
        {
            DateTime until = simManager.sim.simData.dateTime.AddHours(hours);
            timeMenu.ClickTimeSpeed(3);
            for (int i = 0; i < maxFrames && simManager.sim.simData.dateTime < until; i++)
            {
                Frame(0.25f);
                WaitForStep();
            }
            timeMenu.ClickTimeSpeed(1);
        }

        public static void WaitForStep()
        {
            while (SimManager.instance.SimIsRunning())
            {
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Places a building as the construction menu does once the player clicks the ground
        /// (BuildingManager.AddBuilding); the sim adds it at its next step.
        /// </summary>
        public static Building Build(Building.Type type, Point point)
        {
            WaitForStep();
            Building b = buildingManager.AddBuilding(point, type);
            Frame();
            WaitForStep();
            return b;
        }

        /// <summary>The save window: type a name, click Save.</summary>
        public static string Save(string name)
        {
            WaitForStep();
            ui.saveMenu.SetActive(true);
            Frame();
            menuSaveGame.inputField.text = name;
            string path = Path.Combine(PathsAndDirs.SavePath(), name + ".sav");
            if (File.Exists(path)) File.Delete(path);
            menuSaveGame.NewSave();
            return path;
        }

        /// <summary>The load window: the list of saves, click the named one.</summary>
        public static void Load(string name)
        {
            WaitForStep();
            ui.loadMenu.SetActive(true);
            menuLoadGame.ShowFiles();
            SaveGameItem item = menuLoadGame.master.GetComponentsInChildren<SaveGameItem>(true).First(i => i.text.text == name);
            item.Load();
            Frame();
        }

        /// <summary>What the sim holds, in a few lines.</summary>
        public static string Report()
        {
            StringBuilder sb = new StringBuilder();
            Sim sim = simManager.sim;
            if (sim == null)
            {
                return "no sim";
            }
            SimData d = sim.simData;
            sb.AppendLine("date: " + d.dateTime.ToString("yyyy-MM-dd HH:mm") + ", steps: " + sim.stepCount + ", view: " + gameManager.gameView);
            var units = d.units.Values.GroupBy(u => u.type).Select(g => g.Key + " " + g.Count());
            sb.AppendLine("units: " + d.units.Count + " (" + string.Join(", ", units) + ")");
            var buildings = d.buildings.Values.GroupBy(b => b.type + "/" + b.status).Select(g => g.Key + " " + g.Count());
            sb.AppendLine("buildings: " + d.buildings.Count + " (" + string.Join(", ", buildings) + ")");
            sb.AppendLine("houses: " + d.houses.Count);
            int[] stored = new int[MatManager.NumOfMatTypes()];
            foreach (Building b in d.buildings.Values)
            {
                if (b is StorageBuilding s && s.storage != null)
                {
                    for (int i = 1; i < stored.Length; i++) stored[i] += s.storage.NumOfMats(i);
                }
            }
            var mats = Enumerable.Range(1, stored.Length - 1).Where(i => stored[i] > 0).Select(i => (Mats.Type)i + " " + stored[i]);
            sb.AppendLine("stored: " + (mats.Any() ? string.Join(", ", mats) : "nothing"));
            float bugs = 0;
            foreach (float[] e in d.enemies.Values) bugs += e.Sum();
            sb.AppendLine("bugs: " + Mathf.FloorToInt(bugs) + " on " + d.enemies.Count + " tiles, hive tiles: " + (d.hive != null ? d.hive.Count : 0) + ", nests: " + sim.hiveNestPoints.Count + ", giants: " + d.giants.Count);
            return sb.ToString().TrimEnd();
        }
    }
}
