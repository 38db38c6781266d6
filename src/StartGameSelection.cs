/*
 * Holds the scenario and difficulty chosen in the new game screen and starts the game with them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class StartGameSelection : MonoBehaviour
    {
        public int startScenario;
        public CitiesOverlayButton citiesOverlayButton;

        public void StartGame()
        {
            // Uses the scenario set last by SetScenario, or the serialized default, and then
            // switches the cities overlay on.
            GameManager.instance.StartNewGame(startScenario);
            citiesOverlayButton.SetCitiesOverlay(true);
        }

        public void SetScenario(int scenario)
        {
            startScenario = scenario;
        }

        public void SetDifficulty(int difficulty)
        {
            // Writes straight into the shared game settings, so the difficulty is set before
            // StartGame runs.
            Settings.instance.gameSettings.difficulty = difficulty;
        }
    }
}
