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
            newGameButton.Click();
            if (!skipIntroSelection.activeSelf)
            {
                // First run: New game plays the intro cutscene; the player skips it with Escape,
                // which the stand-in has no key for, so the skip button of the intro choice is used.
                Cutscenes.instance.enabled = false;
                cutscenes.panel.SetActive(false);
                SimManager.instance.gameSpeed = SimManager.GameSpeed.normal;
            }
            skipIntroButton.Click();
            Frame();
            freeGameButton.Click();
            difficultyButtons[difficulty].Click();
            startButton.Click();
            Frame();
        }

        /// <summary>Lands on the map's city, as a click on a landable site does.</summary>
        public static void Land()
        {
            Land(MapMaker.City);
        }

        public static void Land(Point point)
        {
            startGameMenu.Land(point);
            Frame();
        }

        /// <summary>
        /// Runs frames until the sim's date has moved on by the given in-game hours. The sim steps
        /// on a background task, so each frame waits for a running step to finish first.
        /// </summary>
        public static void RunHours(double hours, int maxFrames = 200000)
        {
            DateTime start = simManager.sim.simData.dateTime;
            DateTime until = start.AddHours(hours);
            for (int i = 0; i < maxFrames && simManager.sim.simData.dateTime < until; i++)
            {
                Frame();
                WaitForStep();
            }
        }

        public static void WaitForStep()
        {
            while (SimManager.instance.SimIsRunning())
            {
                System.Threading.Thread.Sleep(1);
            }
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
