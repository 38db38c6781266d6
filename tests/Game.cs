using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Brinetor;
using Example;
using UnityEngine;
using Xunit;

namespace Brinetor.Tests
{
    /// <summary>Starts the game through the example's scene, from the repository's root.</summary>
    public static class Game
    {
        public static void Boot(bool demo = false)
        {
            Directory.SetCurrentDirectory(Root());
            Scene.Build(demo);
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

        /// <summary>Zooms the globe in on the point until the ground view takes over.</summary>
        public static void ToGround(Point point)
        {
            // A new game opens the tech panel; the player closes it first.
            Tech.instance.techPanel.SetActive(false);
            GameManager.instance.orbitalCamera.ZoomOnPoint(point);
            for (int i = 0; i < 600 && GameManager.instance.gameView != GameManager.GameView.ground; i++)
            {
                Scene.Frame();
            }
            Assert.Equal(GameManager.GameView.ground, GameManager.instance.gameView);
            Scene.Frame();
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

        /// <summary>Runs frames until the sim has made one more step, and waits for it.</summary>
        public static void Step()
        {
            Scene.WaitForStep();
            int steps = SimManager.instance.sim.stepCount;
            for (int i = 0; i < 100 && SimManager.instance.sim.stepCount == steps; i++)
            {
                Scene.Frame(0.25f);
            }
            Scene.WaitForStep();
        }

        /// <summary>Frames of a quarter second for the given real seconds, each after the sim's step.</summary>
        public static void Seconds(float seconds)
        {
            for (int i = 0; i < seconds * 4; i++)
            {
                Scene.WaitForStep();
                Scene.Frame(0.25f);
            }
            Scene.WaitForStep();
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

    /// <summary>
    /// A job's test fails when a script logged an error during it: the engine logs what a script
    /// throws and goes on. A test of an error path names the message it expects.
    /// </summary>
    public abstract class JobTests : IDisposable
    {
        protected readonly List<string> expectedErrors = new List<string>();

        public virtual void Dispose()
        {
            Scene.WaitForStep();
            string[] unexpected = Debug.errors.Where(e => !expectedErrors.Any(x => e != null && e.Contains(x))).ToArray();
            Assert.True(unexpected.Length == 0, unexpected.Length + " errors logged, the first: " + unexpected.FirstOrDefault());
        }
    }
}
