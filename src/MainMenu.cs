/*
 * Drives the main menu buttons: it quits, opens two fixed web pages, and shows the continue and
 * load buttons only when a continue save exists.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace Brinetor
{
    public class MainMenu : MonoBehaviour
    {
        public LoadSave loadSave;
        public GameObject continueButton;
        public GameObject loadButton;
        public GameObject demoExit;

        public void Exit()
        {
            // The enemy spawner is shut down before the application quit is requested.
            Ground.instance.enemySpawner.ShutDown();
            Application.Quit();
        }

        void OnEnable()
        {
            // The continue and load buttons share one flag: both appear only when ContinueSave
            // returns a non-empty string.
            bool b = loadSave.ContinueSave() != "";
            continueButton.SetActive(b);
            loadButton.SetActive(b);
        }

        /// <summary>
        /// Store page opened by Steam() in the system browser.
        /// </summary>
        string steamLink = "https://store.steampowered.com/app/3213120/Machinefall/";

        public void Steam()
        {
            Application.OpenURL(steamLink);
        }

        /// <summary>
        /// Developer page opened by OtherGames().
        /// </summary>
        string otherGames = "https://store.steampowered.com/developer/exampledev";

        public void OtherGames()
        {
            Application.OpenURL(otherGames);
        }

        public void ExitGame()
        {
            // In a demo build the demoExit panel is shown instead of quitting; Exit is only
            // reached otherwise.
            if (GameManager.instance.isDemo)
            {
                demoExit.SetActive(true);
                return;
            }
            Exit();
        }
    }
}
