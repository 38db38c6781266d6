/*
 * Handles the new game button: the first time it plays the intro cutscene, and later it offers a
 * choice between replaying the intro and going straight to the start screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class NewGameIntroSkip : MonoBehaviour
    {
        public GameObject skipIntroSelection;

        public void NewGameClicked()
        {
            // The skip choice is offered only once the intro has been marked finished in the
            // settings.
            if (Settings.instance.gameSettings.introFinished)
            {
                skipIntroSelection.SetActive(true);
            }
            else
            {
                Cutscenes.instance.PlayCutscene("cutscene0");
            }
        }

        public void ReplayIntro()
        {
            skipIntroSelection.SetActive(false);
            Cutscenes.instance.PlayCutscene("cutscene0");
        }

        public void SkipIntroIntro()
        {
            // The choice panel is hidden before moving on, in both the replay and the skip paths.
            skipIntroSelection.SetActive(false);
            GameManager.instance.ShowStartScreen();
        }
    }
}
