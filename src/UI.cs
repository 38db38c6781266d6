using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Brinetor
{
    /// <summary>
    /// Central UI hub: it publishes a static instance in Awake, toggles the debug panel on O and
    /// the cheats panel on P when cheats are enabled, and switches the visible menus for each game
    /// view. It also reports whether any game-pausing menu is open and can close a configured set
    /// of menus.
    /// </summary>
    public class UI : MonoBehaviour
    {
        public static UI instance;
        public Canvas uiCanvas;

        public MainMenu mainMenu;
        public GameObject orbitalMenu;
        public GameObject groundMenu;

        public GameObject gameUI;
        public GameObject gameMenu;
        public GameObject debugInfo;
        public GameObject cheats;

        public GameObject loadMenu;
        public GameObject saveMenu;
        public GameObject techBoard;
        public GameObject settingsMenu;
        public GameObject helpMenu;
        public GameObject startGame;
        public GameObject objectiveNotice;
        public TextMeshProUGUI objectiveNoticeText;

        public StartGameMenu startGameMenu;

        public CitiesOverlayButton citiesOverlayButton;

        public GameObject[] menusPausingGame;
        public GameObject[] menusToClear;

        void Awake()
        {
            // Set in Awake, so other components can use UI.instance from their Start onward.
            instance = this;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.O))
            {
                debugInfo.SetActive(!debugInfo.activeSelf);
            }
            if (Input.GetKeyDown(KeyCode.P))
            {
                // The P key does nothing unless cheats are enabled in GameManager.
                if (GameManager.instance.enableCheats)
                {
                    cheats.SetActive(!cheats.activeSelf);
                }
            }
        }

        /// <summary>
        /// Integer overload that casts to GameManager.GameView and forwards, so the number must
        /// match an enum value.
        /// </summary>
        public void SetView(int gameView)
        {
            SetView((GameManager.GameView)gameView);
        }

        public void SetView(GameManager.GameView gameView)
        {
            // Views not listed here, such as none, change nothing.
            switch (gameView)
            {
                // Menu view leaves orbitalMenu and groundMenu as they were, since gameUI is hidden
                // anyway; it also turns the cities overlay off.
                case GameManager.GameView.menu:
                    mainMenu.gameObject.SetActive(true);
                    gameUI.SetActive(false);

                    citiesOverlayButton.SetCitiesOverlay(false);
                    break;

                case GameManager.GameView.orbital:
                    mainMenu.gameObject.SetActive(false);
                    gameUI.SetActive(true);
                    groundMenu.SetActive(false);
                    orbitalMenu.SetActive(true);
                    break;

                case GameManager.GameView.ground:
                    mainMenu.gameObject.SetActive(false);
                    gameUI.SetActive(true);
                    groundMenu.SetActive(true);
                    orbitalMenu.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Only each object's own activeSelf flag is checked, so a menu under an inactive parent
        /// still counts as open.
        /// </summary>
        public bool AnyMenuWindowOpened()
        {
            foreach (GameObject go in menusPausingGame)
            {
                if (go.activeSelf)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deactivates every object in menusToClear, whether or not it was open.
        /// </summary>
        public void Clear()
        {
            foreach(GameObject go in menusToClear)
            {
                go.SetActive(false);
            }
        }
    }
}
