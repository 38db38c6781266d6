using System;
using System.IO;
using System.Runtime.CompilerServices;
using Brinetor;
using Example;

namespace Brinetor.Tests
{
    /// <summary>Starts the game through the example's scene, from the repository's root.</summary>
    public static class Game
    {
        public static void Boot()
        {
            Directory.SetCurrentDirectory(Root());
            Scene.Build();
            Scene.Frame();
        }

        /// <summary>Boots, starts a new free game, lands on the map's city and lets the sim take the landed units in.</summary>
        public static Sim Landed()
        {
            Boot();
            Scene.NewFreeGame();
            Scene.Land();
            Scene.RunHours(0.05);
            return SimManager.instance.sim;
        }

        /// <summary>Places a building with the cheat panel's instant build on: it stands at once.</summary>
        public static Building Instant(Building.Type type, Point point)
        {
            GameManager.instance.cheats.instaBuild.isOn = true;
            Building b = Scene.Build(type, point);
            Scene.RunHours(0.01);
            GameManager.instance.cheats.instaBuild.isOn = false;
            return b;
        }

        /// <summary>Runs the sim until the condition holds or the hours are up.</summary>
        public static bool RunUntil(Func<bool> done, double hours)
        {
            for (int i = 0; i < hours * 10 && !done(); i++)
            {
                Scene.RunHours(0.1);
            }
            Scene.WaitForStep();
            return done();
        }

        static string Root([CallerFilePath] string file = "")
        {
            return Path.GetDirectoryName(Path.GetDirectoryName(file));
        }
    }
}
