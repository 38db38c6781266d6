/*
 * Drives the simulation from Unity's frame loop. Update adds real frame time to a timer and, once
 * it passes simStep and no step is in flight, starts a Sim step scaled by the chosen game speed.
 * The Sim reports each step as too slow or too fast, and TooSlow and TooFast move a shared counter
 * that lengthens or shortens simStep in 0.05 s increments. StartSim builds a new Sim with tech set
 * for the game style, and Clear drops it so Update stops.
 */
using UnityEngine;

namespace Brinetor
{
	public class SimManager : MonoBehaviour
	{
		public enum GameSpeed
		{
			pause,
			normal,
			fast
		}

		public static SimManager instance;

		public Sim sim;
		public LoadSave loadSave;

		public System.DateTime startingDate = new System.DateTime(2132, 6, 1, 18, 0, 0);

		/// <summary>
		/// Setting the speed also refreshes the time menu's buttons, so timeMenu must be assigned
		/// before any assignment.
		/// </summary>
		public GameSpeed gameSpeed
		{
			get => _gameSpeed;
			set
			{
				_gameSpeed = value;
				timeMenu.UpdateButtons();
			}
		}

		private GameSpeed _gameSpeed = GameSpeed.normal;

		/// <summary>
		/// Multipliers indexed by GameSpeed: pause 0, normal 1, fast 3.
		/// </summary>
		public float[] gameSpeeds = new float[] { 0, 1, 3 };
		public TimeMenu timeMenu;

		public float simStep = 0.5f;
		public float timer;
		private static float currentDeltaTime;

		public int tooSlowFast = 0;
		public int stepSlowTimeChangeThreshhold = 5;
		public int stepFastTimeChangeThreshhold = 20;
		public float maxStepTime;
		public float minStepTime = 0.3f;

		public Tech.TechType[] freeGameObjectives;

		private void Awake()
		{
			instance = this;
		}

		public static float DeltaTime
		{
			get { return currentDeltaTime; }
		}

        /// <summary>
        /// The counter rises on each slow step and falls on each fast one. Five net slow steps
        /// lengthen simStep by 0.05 s up to maxStepTime, and twenty net fast steps in TooFast
        /// shorten it down to minStepTime. The counter resets at either threshold even when the
        /// limit blocks the change.
        /// </summary>
        public void TooSlow()
        {
			tooSlowFast++;
			if (tooSlowFast >= stepSlowTimeChangeThreshhold)
            {
				if (simStep < maxStepTime)
                {
					simStep += 0.05f;
					if (Application.isEditor)
					{
						Debug.Log("Increase step freq " + simStep);
					}
				}
				tooSlowFast = 0;
			}
        }

		public void TooFast()
		{
			tooSlowFast--;
			if (tooSlowFast <= -stepFastTimeChangeThreshhold)
			{
				if (simStep > minStepTime)
				{
					simStep -= 0.05f;
					if (Application.isEditor)
					{
						Debug.Log("Decrease step freq " + simStep);
					}
				}
				tooSlowFast = 0;
			}
		}

		private void Update()
		{
			if (sim == null)
			{
				return;
			}

			// Computed before the menu and pause checks, so DeltaTime is 0 when paused and stays
			// current while menus are open.
			currentDeltaTime = Time.deltaTime * gameSpeeds[(int)_gameSpeed];

			if (UI.instance.AnyMenuWindowOpened())
			{
				return;
			}

			if (_gameSpeed == GameSpeed.pause)
			{
				return;
			}

			timer += Time.deltaTime;

			if (timer > simStep)
			{
				// The timer is left above simStep while a step is still running, so the next step
				// starts on the first frame after it finishes.
				if (SimIsRunning())
				{
					return;
				}
				timer = 0;
				
				// Max job time for simulation is maxStepTime * x ms.
				Sim.maxSimTimeMiliSec = simStep * 900;
				// Example: with simStep 0.5 at fast speed, the step simulates 3 * 0.5 = 1.5
				// seconds and its budget is 450 ms.
				sim.Step(gameSpeeds[(int)_gameSpeed] * simStep);
			}
        }

		public void StartSim(GameManager.GameStyle gameStyle)
		{
			sim = new Sim();

			switch (gameStyle)
			{
				case GameManager.GameStyle.scenario:
					sim.simData.allTechUnlocked = false;
					break;
				case GameManager.GameStyle.freeGame:
					// Free game unlocks every tech, then locks again those listed in
					// freeGameObjectives, using each TechType's value as the index.
					for (int i = 0; i < sim.simData.tech.Length; i ++)
                    {
						sim.simData.tech[i] = true;
						sim.simData.techProgress[i] = 1;
					}
					for (int i = 0; i < freeGameObjectives.Length; i++)
					{
						sim.simData.tech[(int)freeGameObjectives[i]] = false;
						sim.simData.techProgress[(int)freeGameObjectives[i]] = 0;
					}
					sim.simData.allTechUnlocked = true;
					break;
			}

			simStep = 1;
			sim.simData.dateTime = startingDate;
			timer = 0;
			Construction.instance.FillConstructionMenu();
			Music.instance.Stop();
		}

		public void Clear()
		{
			StopAllCoroutines();
			// With sim null, Update returns at once and SimIsRunning reports false.
			sim = null;
		}

		/// <summary>
		/// Draws debug lines for 1000 seconds from each area's meeting points to its linked points,
		/// green for ground links and blue for water links.
		/// </summary>
		public void ShowLinks()
		{
			foreach (Area area in sim.areas.areas)
			{
				for (int i = 0; i < area.groundLinks.Length; i ++)
				{
					if (area.groundLinks[i] != null)
					{
						Debug.DrawLine(Grid.PointToVec3(area.groundMeeting), Grid.PointToVec3(area.groundLinks[i]), Color.green, 1000);
					}
				}
				for (int i = 0; i < area.waterLinks.Length; i++)
				{
					if (area.waterLinks[i] != null)
					{
						Debug.DrawLine(Grid.PointToVec3(area.waterMeeting), Grid.PointToVec3(area.waterLinks[i]), Color.blue, 1000);
					}
				}
			}
		}

        public bool SimIsRunning()
        {
			if (sim == null)
            {
				return false;
            }
            return sim.SimIsRunning();
        }

		public bool SimIsLoaded()
        {
			return sim != null;
        }
	}
}
