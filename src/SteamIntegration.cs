/*
 * Connects the game to Steam through Steamworks. Start initializes the client with the demo or
 * full app id and shows the player's name, or a translated message if that fails. While a
 * simulation is loaded, Update pushes accumulated bug kills in batches and raises the
 * world-domination stat to the house count, then pumps Steam callbacks. OnApplicationQuit flushes
 * the remainder, stores the stats and shuts the client down, and the achievement helpers do
 * nothing or return false while the client is not valid.
 */
using System;
using Steamworks;
using TMPro;
using Steamworks.Data;
using UnityEngine;

namespace Brinetor
{
    public class SteamIntegration : MonoBehaviour
    {
        public static SteamIntegration instance;

        public TextMeshProUGUI nameText;
        /// <summary>
        /// Kills reported through AddBugsKilled accumulate here as a float and are sent to Steam as
        /// whole numbers.
        /// </summary>
        public float bugskilledAdd;
        public int bugskilled;
        public uint gameId;
        public uint demoId;

        private float timer;

        void Start()
        {
            instance = this;
            
            // Any exception from init, the name or the stat read is logged and replaced by the
            // noSteam text, and the game carries on.
            try
            {
                uint id = gameId;
                if(GameManager.instance.isDemo)
                {
                    id = demoId;
                }
                SteamClient.Init(id, true);
                nameText.text = SteamClient.Name;
                Steamworks.Data.Stat bugStat = new Steamworks.Data.Stat("stat_bugskilled");
                bugskilled = bugStat.GetInt();
            }
            catch(Exception e)
            {
                UnityEngine.Debug.Log(e);
                nameText.text = Localize.Translate("noSteam");
            }
        }

        void Update()
        {
            if (!SteamClient.IsValid)
            {
                return;
            }

            if(SimManager.instance.SimIsLoaded())
            {
                // Writes are batched: only past 1000 is the total floored, sent and reset. For
                // example, 1000.7 sends 1000, and the 0.7 is not carried over.
                if(bugskilledAdd > 1000)
                {
                    Steamworks.Data.Stat bugStat = new Steamworks.Data.Stat("stat_bugskilled");
                    bugStat.Add(Mathf.FloorToInt(bugskilledAdd));
                    bugskilledAdd = 0;
                }

                timer += UnityEngine.Time.deltaTime;
                // The timer advances only while a sim is loaded. The stat is only ever raised, so
                // a falling house count leaves the earlier maximum in place.
                if(timer > 5)
                {
                    timer = 0;
                    Steamworks.Data.Stat worldDomStat = new Steamworks.Data.Stat("stat_worlddomination");

                    if (worldDomStat.GetInt() < SimManager.instance.sim.simData.houses.Count)
                    {
                        worldDomStat.Set(SimManager.instance.sim.simData.houses.Count);
                    }
                }
                
            }

            SteamClient.RunCallbacks();
        }

        void OnApplicationQuit()
        {
            // Sends whatever is still below the batch threshold and stores it before Shutdown;
            // Shutdown is called even if the client never became valid.
            if (SteamClient.IsValid)
            {
                Steamworks.Data.Stat bugStat = new Steamworks.Data.Stat("stat_bugskilled");
                bugStat.Add(Mathf.FloorToInt(bugskilledAdd));
                SteamUserStats.StoreStats();
            }

            SteamClient.Shutdown();
        }

        /// <summary>
        /// Returns false both for a locked achievement and when Steam is unavailable, so callers
        /// cannot tell the two apart.
        /// </summary>
        public bool AchievementUnlocked(string name)
        {
            if (!SteamClient.IsValid)
            {
                return false;
            }

            Steamworks.Data.Achievement ach = new Steamworks.Data.Achievement(name);
            UnityEngine.Debug.Log("achievement " + name + " " + ach.State.ToString());
            return ach.State;
        }

        public void UnlockAchievement(string name)
        {
            if (!SteamClient.IsValid)
            {
                return;
            }
            Steamworks.Data.Achievement ach = new Steamworks.Data.Achievement(name);
            ach.Trigger();
        }

        public void ClearAchievement(string name)
        {
            if (!SteamClient.IsValid)
            {
                return;
            }
            Steamworks.Data.Achievement ach = new Steamworks.Data.Achievement(name);
            ach.Clear();
        }

        public string testAch;
        public void Test()
        {
            AchievementUnlocked(testAch);
        }
        public void TestUnlock()
        {
            UnlockAchievement(testAch);
        }
        public void TestClear()
        {
            // Debug reset: besides clearing testAch, it also sets the bug stat to 0 and clears
            // ACH_MILIONBUGS.
            ClearAchievement(testAch);

            Steamworks.Data.Stat bugStat = new Steamworks.Data.Stat("stat_bugskilled");
            bugStat.Set(0);

            Steamworks.Data.Achievement bugAch = new Steamworks.Data.Achievement("ACH_MILIONBUGS");
            bugAch.Clear();
        }

        public void AddBugsKilled(float add)
        {
            bugskilledAdd += add;
        }
    }
}
