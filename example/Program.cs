using System;
using System.IO;
using Brinetor;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Starts the game as the engine would, then plays: New game (free), land on the map's city,
    /// some in-game hours, save, load, and prints what the sim holds.
    ///   dotnet run --project example                 (from the repository root)
    ///   dotnet run --project example -- --make-map   writes data/Earth.bytes
    ///   dotnet run --project example -- --make-intro writes data/intro.sav
    ///   dotnet run --project example -- --hours N    in-game hours to run (default 3)
    ///   dotnet run --project example -- --demo       starts as the demo build (GameManager.isDemo)
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string repo = FindRepoRoot();
            Directory.SetCurrentDirectory(repo);

            if (Array.IndexOf(args, "--make-map") >= 0)
            {
                MapMaker.Write(Path.Combine(repo, "data", "Earth.bytes"));
                return 0;
            }
            double hours = 3;
            int h = Array.IndexOf(args, "--hours");
            if (h >= 0 && h + 1 < args.Length) hours = double.Parse(args[h + 1], System.Globalization.CultureInfo.InvariantCulture);

            bool demo = Array.IndexOf(args, "--demo") >= 0;
            Console.WriteLine("== Boot" + (demo ? " (demo)" : ""));
            Scene.Build(demo);
            Scene.Frame();
            Console.WriteLine("version: " + GameManager.instance.versionText.text + ", view: " + GameManager.instance.gameView + ", map " + Grid.mapWidth + "x" + Grid.mapHeight
                + ", city tile at " + MapMaker.City + ": " + Grid.instance.GetTileByte(MapMaker.City.x, MapMaker.City.y));

            if (Array.IndexOf(args, "--make-intro") >= 0)
            {
                return MakeIntro(repo);
            }

            Console.WriteLine("== New free game");
            Scene.NewFreeGame();
            Console.WriteLine("view: " + GameManager.instance.gameView + ", landing picker shown: " + Scene.startGameMenu.gameObject.activeSelf);

            Console.WriteLine("== Land on " + MapMaker.City);
            Scene.Land();
            Scene.RunHours(0.05);
            Console.WriteLine(Scene.Report());

            Point campSite = MapMaker.City + new Point(8, 0);
            Console.WriteLine("== Place a small camp at " + campSite);
            Building camp = Scene.Build(Building.Type.smallCamp, campSite);
            Console.WriteLine(camp == null ? "not placed" : "placed: " + camp.type + " " + camp.status);
            Point lumberSite = new Point(122, 52);
            Console.WriteLine("== Place a lumber camp by the woods at " + lumberSite);
            Building lumber = Scene.Build(Building.Type.lumberCamp, lumberSite);
            Console.WriteLine(lumber == null ? "not placed" : "placed: " + lumber.type + " " + lumber.status);

            Console.WriteLine("== Run " + hours + " in-game hours");
            Scene.RunHours(hours);
            Console.WriteLine(Scene.Report());

            Console.WriteLine("== Save");
            string path = Scene.Save("example");
            Console.WriteLine("saved " + path + " (" + new FileInfo(path).Length + " bytes)");
            string before = Scene.Report();

            Console.WriteLine("== Load");
            Scene.Load("example");
            string after = Scene.Report();
            Console.WriteLine(after);
            Console.WriteLine(FirstLine(before) == FirstLine(after) ? "loaded date matches the saved one" : "loaded date differs from the saved one");

            Console.WriteLine("== Run 1 more hour");
            Scene.RunHours(1);
            Console.WriteLine(Scene.Report());
            Console.WriteLine("frames: " + Scene.frames);
            return 0;
        }

        /// <summary>
        /// The intro mission: a small scenario game around the map's city, saved by the game's own
        /// LoadSave.Save to data/intro.sav.
        /// </summary>
        static int MakeIntro(string repo)
        {
            // A scenario game landed on the city, then set up as the cheat panel's intro sets one
            // (every tech but the intro's done, so its buildings can be built), with the first intro
            // objective open.
            Scene.NewGame(Scene.scenarioButton, 1);
            Scene.Land();
            Scene.RunHours(0.1);
            GameManager.instance.cheats.intro.isOn = true;
            GameManager.instance.cheats.Intro();
            Scene.simManager.sim.simData.tech[(int)Tech.TechType.introGetToBase] = true;
            string path = Scene.Save("intro");
            string target = Path.Combine(repo, "data", "intro.sav");
            File.Copy(path, target, true);
            File.Delete(path);
            Console.WriteLine(Scene.Report());
            Console.WriteLine("Wrote " + target);

            // The intro as a first-time player gets it: New game plays the intro cutscene, then the
            // intro mission loads.
            Scene.Build();
            Scene.PlayIntro();
            Console.WriteLine("intro loaded: " + Scene.simManager.sim.simData.isIntro);
            Console.WriteLine(Scene.Report());
            return 0;
        }

        static string FirstLine(string s)
        {
            int i = s.IndexOf('\n');
            string line = i < 0 ? s : s.Substring(0, i);
            int comma = line.IndexOf(',');
            return comma < 0 ? line : line.Substring(0, comma);
        }

        /// <summary>The folder holding data/Earth.bytes or src/, from the current folder upwards.</summary>
        static string FindRepoRoot()
        {
            string dir = Directory.GetCurrentDirectory();
            for (string d = dir; d != null; d = Path.GetDirectoryName(d))
            {
                if (Directory.Exists(Path.Combine(d, "src")) && Directory.Exists(Path.Combine(d, "example"))) return d;
            }
            return dir;
        }
    }
}
