/*
 * Central scene controller reached through its static instance. At Start it runs each referenced
 * component's Init once, in a fixed order. It switches between the menu, orbital and ground views
 * through the gameView property, whose setter toggles the orbital and ground objects and informs
 * the UI. StartNewGame starts a sim and opens the orbital view, while ShowStartScreen returns to
 * the menu and wipes spawners, tech, sim and UI through Clear.
 */
using UnityEngine;
using TMPro;

namespace Brinetor{
    public class GameManager : MonoBehaviour {
        public static GameManager instance;
        public string version;

        public bool isDemo;
        public bool enableCheats;

        public Grid grid;
        
        public Orbital orbital;
        public MenuCamera menuCamera;
        public OrbitalCamera orbitalCamera;
        public Ground ground;
        public GameObject groundObject;
        public Patch groundPatch;
        public Environs environs;
        public GroundCamera groundCamera;
        public Construction construction;
        public SettingsMenu settingsMenu;
        public SelectedUnitMenu selectedUnitMenu;
        public Tech tech;
        public Cheats cheats;
        public Help help;
        public Cutscenes cutscenes;
        public InfoBoxes infoBoxes;
        public GameTime gameTime;

        public GameObject helper;

        /// <summary>
        /// StartNewGame receives this as an int from the UI and casts it.
        /// </summary>
        public enum GameStyle { scenario = 0, freeGame = 1 }
        [System.Serializable]
        public enum GameView { none = 0, menu = 1, orbital = 2, ground = 3 }

        /// <summary>
        /// Starts at none, its default, so the first assignment in Start is not skipped by the
        /// equality check.
        /// </summary>
        private GameView _gameView;

        public TextMeshProUGUI versionText;

        void Awake() {
            instance = this;
        }

        /// <summary>
        /// Int entry point for UI events: 1 to 3 pick a view, and any other value selects none and
        /// logs an error.
        /// </summary>
        public void SetView(int gameView) {
            switch (gameView) {
                case 1:
                    this.gameView = GameView.menu;
                    break;
                case 2:
                    this.gameView = GameView.orbital;
                    break;
                case 3:
                    this.gameView = GameView.ground;
                    break;
                default:
                    this.gameView = GameView.none;
                    Debug.LogError("Invalid game view");
                    break;
            }
        }

        public GameView gameView {
            get {
                return _gameView;
            }
            set {
                // Reassigning the current view does nothing, so objects are not toggled and the UI
                // is not told again.
                if (_gameView == value)
                    return;

                _gameView = value;
                switch (_gameView) {
                    case GameView.menu:
                        groundObject.SetActive(false);
                        orbital.gameObject.SetActive(true);
                        orbital.SetMenuView();
                        // Only the menu view resets the sun to its fixed menu angle.
                        gameTime.SetMainMenuTime();
                        this.infoBoxes.HideAll();
                        break;
                    case GameView.orbital:
                        groundObject.SetActive(false);
                        orbital.gameObject.SetActive(true);
                        orbital.SetOrbitalView();
                        this.infoBoxes.HideAll();
                        break;
                    case GameView.ground:
                        orbital.gameObject.SetActive(false);
                        groundObject.SetActive(true);
                        this.infoBoxes.HideAll();
                        break;
                }
                // Also runs for none, which touches no scene objects.
                UI.instance.SetView(_gameView);
            }
        }

        void Start() {
            gameView = GameView.menu;
            // The view is set before the components initialise, so the menu is already active
            // while their Init calls run.
            DoInitiations();
            if (isDemo)
                this.versionText.text = version + "demo";
            else
                this.versionText.text = version;
        }

        public void StartNewGame(int gameStyle) {
            SimManager.instance.StartSim((GameStyle)gameStyle);
            gameView = GameView.orbital;
            // Opens at the last entry of zoomLevels.
            this.orbitalCamera.zoomLevel = this.orbitalCamera.zoomLevels.Length - 1;
            // Marks the intro finished and writes settings immediately.
            Settings.instance.gameSettings.introFinished = true;
            Settings.instance.Save();
        }

        public void ShowStartScreen() {
            // Speed is paused while the view changes and Clear runs, then set back to normal for
            // the start screen.
            SimManager.instance.gameSpeed = SimManager.GameSpeed.pause;
            gameView = GameView.menu;
            Clear();
            UI.instance.mainMenu.gameObject.SetActive(false);
            UI.instance.startGame.SetActive(true);
            SimManager.instance.gameSpeed = SimManager.GameSpeed.normal;
        }

        void DoInitiations() {
            grid.Init();
            orbitalCamera.Init();
            groundPatch.Init();
            environs.Init();
            construction.Init();
            settingsMenu.Init();
            ground.enemySpawner.Init();
            help.Init();
            cutscenes.Init();
            selectedUnitMenu.Init();
        }

        public void Clear() {
            // Coroutines are stopped before each spawner is cleared, so none keeps running on
            // objects being removed.
            Ground.instance.buildingSpawner.StopAllCoroutines();
            Ground.instance.unitSpawner.StopAllCoroutines();
            Ground.instance.enemySpawner.StopAllCoroutines();
            Ground.instance.environs.StopAllCoroutines();

            Ground.instance.buildingSpawner.Clear();
            Ground.instance.unitSpawner.Clear();
            Ground.instance.enemySpawner.Clear();
            Ground.instance.environs.Clear();

            tech.Clear();
            SimManager.instance.Clear();
            SatView.instance.Clear();
            UI.instance.Clear();
            LongArrows.instance.Clear();
        }

        /// <summary>
        /// Returns the grid cell under the mouse for the current view, or null in the menu or with
        /// no view.
        /// </summary>
        public Point PointUnderMouse() {
            switch (gameView) {
                case GameView.none:
                case GameView.menu:
                    return null;
                case GameView.orbital:
                    return orbital.orbitalCamera.RaycastMouseToPoint();
                case GameView.ground:
                    return ground.groundCam.GetMousePoint();
            }
            return null;
        }
    }
}
