/*
 * Builds the scene in code: the sim and its systems, the grid, the orbital globe and its cameras,
 * the ground view, the whole UI, the tech tree with its objectives, the game manager and the
 * settings. The pieces go into Scene's static fields, which the flow methods such as NewGame,
 * Land, Save and Report then drive. Each Build method creates objects and cross-links them, and
 * later steps read fields that earlier ones set. BuildGround reads orbitalCamera; BuildUI reads
 * simManager, loadSave, ground and construction; BuildTech reads ui, simManager and orbitalCamera;
 * BuildGameManager and BuildSettings read nearly all of them. So BuildSystems, BuildGrid,
 * BuildOrbital, BuildGround, BuildUI, BuildTech, BuildGameManager and BuildSettings have to run in
 * that order. Buttons are SceneButtons that hold a click action bound to the menu script they
 * trigger, and the tech tree is a dictionary of one TechItem per tech type, linked into a graph
 * and then walked to mark the demo part.
 */
using System;
using System.Collections.Generic;
using Brinetor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Grid = Brinetor.Grid;
using Environment = Brinetor.Environment;
using Slider = Brinetor.Slider;
using Text = TMPro.TextMeshProUGUI;

namespace Example
{
    /// <summary>
    /// The scene's objects: managers, the globe and the ground, and the UI with the menus and panels
    /// that the scripts touch. Fields left unset here are filled with blanks by Wiring.
    /// </summary>
    public static partial class Scene
    {
        /// <summary>
        /// Set in BuildGrid and copied into GameManager by BuildGameManager, so BuildGrid has to
        /// run before it.
        /// </summary>
        public static Grid grid;
        /// <summary>
        /// Holds the earth sphere, the clouds and the menu camera object; BuildGameManager fetches
        /// the MenuCamera component from orbital.menuCamera.
        /// </summary>
        public static Orbital orbital;
        /// <summary>
        /// Created in BuildOrbital and read later by BuildGround (patch.orbitalCamera), BuildTech
        /// (techPanel) and BuildGameManager, so each of those needs BuildOrbital to have run first.
        /// </summary>
        public static OrbitalCamera orbitalCamera;
        /// <summary>
        /// BuildUI reads ground.groundCam.cam for the info boxes and the danger skulls, so the
        /// ground has to be built before the UI.
        /// </summary>
        public static Ground ground;
        /// <summary>
        /// The ground view's root. It is created off, and Construction is parented under it, so
        /// construction goes off and on together with this object.
        /// </summary>
        public static GameObject groundObject;
        /// <summary>
        /// PlayIntro keeps stepping frames only while this component is enabled, with maxFrames as
        /// the upper bound; BuildUI creates it disabled.
        /// </summary>
        public static Cutscenes cutscenes;
        public static Help help;
        public static Construction construction;
        /// <summary>
        /// Built in BuildUI, then linked to Settings in both directions by BuildSettings, which
        /// therefore has to come after BuildUI.
        /// </summary>
        public static SettingsMenu settingsMenu;
        public static GameObject skipIntroSelection;
        /// <summary>
        /// Each of these is made by Button with its click action in BuildUI. NewGame clicks
        /// newGameButton and skipIntroButton, runs a frame, then clicks a style button, a
        /// difficulty button and startButton, all through these fields.
        /// </summary>
        public static SceneButton newGameButton, skipIntroButton, replayIntroButton, freeGameButton, scenarioButton, startButton;
        /// <summary>
        /// Three buttons, where the index is the difficulty passed to SetDifficulty. NewGame
        /// indexes this array with its difficulty argument, so only 0, 1 and 2 are valid and 3
        /// would throw IndexOutOfRangeException.
        /// </summary>
        public static SceneButton[] difficultyButtons;
        /// <summary>
        /// Created off. The Start button hides it again after showing the landing site picker, and
        /// ObjectivesList and Construction both receive it as their startGame object.
        /// </summary>
        public static GameObject startGamePanel;

        /// <summary>
        /// Must run first: SimManager and LoadSave are read later by BuildUI (main menu, time menu)
        /// and BuildTech.
        /// </summary>
        static void BuildSystems()
        {
            Transform sys = Go("Systems", root.transform).transform;
            simManager = Add<SimManager>("SimManager", sys);
            // LoadSave sits on the SimManager's own object. The next two lines link each to the
            // other, so neither reference is left null for the other side.
            loadSave = On<LoadSave>(simManager.gameObject);
            simManager.loadSave = loadSave;
            loadSave.simManager = simManager;
            // Free games unlock every tech but these objectives.
            simManager.freeGameObjectives = new[] { Tech.TechType.killMother, Tech.TechType.destroyHive, Tech.TechType.detonateNuke };
            simManager.maxStepTime = 1;
            simManager.minStepTime = 0.3f;
            On<Autosave>(simManager.gameObject).autoSaveTimes = new float[] { 0, 300, 600, 900, 1800 };

            Sound sound = Add<Sound>("Sound", sys);
            sound.mixer = new UnityEngine.Audio.AudioMixer();
            GameObject effect = Prefab("SoundEffectPlayer", typeof(AudioSource));
            sound.soundEffectPrefab = effect;
            // One SoundEffect per SoundType. The loop index is also cast to the enum for the name
            // and soundType, so soundEffects[(int)type] holds the effect whose soundType is that
            // same type. This holds as long as the enum's values run 0, 1, 2 and so on without
            // gaps.
            int sounds = Count<Sound.SoundType>();
            sound.soundEffects = new SoundEffect[sounds];
            for (int i = 0; i < sounds; i++)
            {
                // The object name carries the enum name, e.g. index 0 gives "Sound " followed by
                // the first SoundType's name.
                SoundEffect se = One<SoundEffect>("Sound " + (Sound.SoundType)i, sound.transform);
                se.soundType = (Sound.SoundType)i;
                // Each effect gets exactly one clip and one player, so none of them has an empty
                // clip list.
                se.clips = new AudioClip[] { new AudioClip() };
                se.numOfPlayers = 1;
                sound.soundEffects[i] = se;
            }
            // The interface plays sounds 0 to 13 (PlayInterface).
            sound.interfaceSounds = Many<AudioSource>(14, "InterfaceSound", sound.transform);
            sound.audioClipSource = One<AudioSource>("AudioClipSource", sound.transform);

            // Music gets one normal and one slow track plus its own AudioSource on the same
            // object.
            Music music = Add<Music>("Music", sys);
            music.tracks = new[] { new AudioClip() };
            music.slowTracks = new[] { new AudioClip() };
            music.audioSource = On<AudioSource>(music.gameObject);
            music.enemyTilesForHavoc = 100;

            SFXManager sfx = Add<SFXManager>("SFXManager", sys);
            // Each SFX pool is built from a prefab that carries PoolableObject together with the
            // component that the effect runs on: Arrow, Bullet or BugmineJump.
            sfx.arrows = Pool("Arrows", sfx.transform, Prefab("Arrow", typeof(PoolableObject), typeof(Arrow)));
            sfx.bullets = Pool("Bullets", sfx.transform, Prefab("Bullet", typeof(PoolableObject), typeof(Bullet)));
            sfx.bugmineJumps = Pool("BugmineJumps", sfx.transform, Prefab("BugmineJump", typeof(PoolableObject), typeof(BugmineJump)));
            // Smoke over a damaged building or house: an effect whose rate the objects set.
            sfx.smokes = Pool("Smokes", sfx.transform, Prefab("Smoke", typeof(PoolableObject), typeof(UnityEngine.VFX.VisualEffect)));

            Add<SteamIntegration>("SteamIntegration", sys);
            Add<Helpers>("Helpers", sys);
            // The cursor array is sized to the number of CursorType values, with one slot per
            // cursor type.
            Add<GameCursor>("GameCursor", sys).cursors = new Texture2D[Count<GameCursor.CursorType>()];
            GameCursor gc = wiring.Shared<GameCursor>();
            // Every slot of the cursor array gets a 1 by 1 texture, so no cursor entry stays null.
            for (int i = 0; i < gc.cursors.Length; i++) gc.cursors[i] = new Texture2D(1, 1);
            Add<PopupManager>("PopupManager", sys);
            Add<GameTime>("GameTime", sys).mainMenuTime = new Vector3(30, 0, 0);
        }

        /// <summary>
        /// The grid's earth map texture takes its size from MapMaker's width and height. GridTools
        /// sits on the grid's object and points back at the grid.
        /// </summary>
        static void BuildGrid()
        {
            // biomesMaster is read here, so it has to be set before BuildGrid runs.
            grid = Add<Grid>("Grid", root.transform);
            grid.biomesMaster = biomesMaster;
            grid.earthMap = new Texture2D(MapMaker.Width, MapMaker.Height);
            grid.gridTools = On<GridTools>(grid.gameObject);
            grid.gridTools.grid = grid;
        }

        /// <summary>
        /// Builds the globe side: earth sphere, clouds, the menu camera with its environment, the
        /// orbital camera rig, the route arrows, the rally point objects, the satellite view pools
        /// and the indicators.
        /// </summary>
        static void BuildOrbital()
        {
            orbital = Add<Orbital>("Orbital", root.transform);
            Transform o = orbital.transform;
            orbital.earthSphere = Go("EarthSphere", o).transform;
            orbital.earthClouds = Add<EarthClouds>("EarthClouds", o);
            // The menu camera's environment is its own object, separate from the orbital camera's
            // environment made below.
            Environment menuEnv = One<Environment>("MenuEnvironment", o);
            GameObject menuCam = Go("MenuCamera", o);
            orbital.menuCamera = menuCam;
            MenuCamera mc = On<MenuCamera>(menuCam);
            // MenuCamera points at the same earth sphere transform as Orbital, so both act on one
            // sphere.
            mc.earthSphere = orbital.earthSphere;
            mc.environment = menuEnv;
            // The Camera component is added to the menu camera object after MenuCamera is wired to
            // it.
            On<Camera>(menuCam);

            // Made with false, the same argument that StartGameMenu gets; for that menu, the Start
            // button later calls SetActive(true).
            orbitalCamera = Add<OrbitalCamera>("OrbitalCamera", o, false);
            orbital.orbitalCamera = orbitalCamera;
            orbitalCamera.environment = One<Environment>("OrbitalEnvironment", orbitalCamera.transform);
            orbitalCamera.camTarget = Go("CamTarget", orbitalCamera.transform).transform;
            // The orbit camera hangs under camTarget, so it moves whenever the target moves.
            orbitalCamera.orbitCamera = One<Camera>("OrbitCamera", orbitalCamera.camTarget);
            // Five zoom levels, ascending from 2000 to 16000.
            orbitalCamera.zoomLevels = new float[] { 2000, 4000, 8000, 12000, 16000 };
            orbitalCamera.rotator = Go("Rotator", orbitalCamera.transform).transform;
            // Four rotator results, each placed further back along -z under the rotator.
            orbitalCamera.rotatorResult = new Transform[4];
            for (int i = 0; i < orbitalCamera.rotatorResult.Length; i++)
            {
                Transform t = Go("RotatorResult" + i, orbitalCamera.rotator).transform;
                // The distance grows by a tenth of 6378 per index: i = 0 gives z = -6378, i = 1
                // gives -7015.8, i = 2 gives -7653.6 and i = 3 gives -8291.4.
                t.localPosition = new Vector3(0, 0, -6378f * (1 + i * 0.1f));
                orbitalCamera.rotatorResult[i] = t;
            }
            orbitalCamera.polarSqeez = 160;
            orbitalCamera.polarSqeez2 = 160;
            orbitalCamera.edgeScroll = One<EdgeScroll>("EdgeScroll", orbitalCamera.transform);
            // Route arrows show in both views, so they live outside the globe (off in the ground view).
            orbitalCamera.longArrows = Add<LongArrows>("LongArrows", root.transform);
            // The long arrow pool is built from LongArrowPrefab, which wires the quad, the line
            // and the material box.
            orbitalCamera.longArrows.pool = Pool("LongArrowPool", orbitalCamera.longArrows.transform, LongArrowPrefab());
            // The rally point is picked in both views, so it lives outside the globe too.
            orbitalCamera.rallyPoint = Add<RallyPoint>("RallyPoint", root.transform);
            orbitalCamera.rallyPoint.orbitalCamera = orbitalCamera;
            // No rally point is being picked or shown as the scene is saved.
            orbitalCamera.rallyPoint.rallyMode = RallyPoint.RallyMode.off;
            // The rally lines come from a pool under the orbital object, with each line carrying
            // PoolableObject and RallyLine.
            Add<RallyPoints>("RallyPoints", o).pool = Pool("RallyLinePool", o, Prefab("RallyLine", typeof(PoolableObject), typeof(RallyLine)));
            SatView sat = Add<SatView>("SatView", o);
            // Four pools feed the satellite view, one each for units, buildings, enemies and bug
            // attacks.
            sat.unitPool = Pool("SatUnits", sat.transform, Prefab("SatUnit", typeof(SatUnit)));
            sat.buildingPool = Pool("SatBuildings", sat.transform, Prefab("SatBuilding", typeof(SatBuilding)));
            sat.enemyPool = Pool("SatEnemies", sat.transform, Prefab("SatEnemy", typeof(PoolableObject), typeof(EnemySatObject)));
            sat.bugAttackPool = Pool("SatBugAttacks", sat.transform, Prefab("SatBugAttack", typeof(PoolableObject), typeof(SatBugAttack)));
            // A chained assignment that evaluates right to left, so all six scales become
            // Vector3.one.
            sat.unitScale = sat.nukeScale = sat.buildingScale = sat.iconScale = sat.wallScale = sat.roadScale = Vector3.one;
            // Eight materials serve as the start game indicator icons.
            Add<StartGameIndicators>("StartGameIndicators", o).icons = Materials(8);
            Add<Indicators>("Indicators", o);
        }

        /// <summary>
        /// Needs orbitalCamera, which BuildOrbital sets and patch.orbitalCamera reads below.
        /// </summary>
        static void BuildGround()
        {
            // Ground (the script), the spawners and the scenery stay on; its view, with the
            // camera and the ground patch, is off in the menu as the scene is saved, and the
            // ground view turns it on.
            ground = Add<Ground>("Ground", root.transform);
            // The third argument false makes the ground view start switched off, as the comment
            // above describes. GameManager receives this object as groundObject.
            groundObject = Go("GroundView", ground.transform, false);
            Transform g = groundObject.transform;
            // The ground camera is built inside the ground view, so it only runs while that view
            // is on.
            GroundCamera gcam = Add<GroundCamera>("GroundCamera", g);
            ground.groundCam = gcam;
            // The camera hangs from its target: turned (yaw), rolled (tilt by zoom), looking down.
            gcam.camTarget = Go("CamTarget", gcam.transform).transform;
            gcam.turner = Go("Turner", gcam.camTarget).transform;
            gcam.roller = Go("Roller", gcam.turner).transform;
            gcam.cam = One<Camera>("Camera", gcam.roller);
            // A 90 degree turn about x points the camera's forward axis straight down; yaw and
            // tilt come only from the turner and roller above it.
            gcam.cam.transform.localRotation = Quaternion.Euler(90, 0, 0);
            gcam.reposDistance = 32;
            // Four zoom levels, each double the previous one: 5, 10, 20 and 40.
            gcam.zoomLevels = new float[] { 5, 10, 20, 40 };
            // maxTurn of 360 allows a full turn.
            gcam.maxTurn = 360;

            Patch patch = Add<Patch>("Patch", g);
            ground.patch = patch;
            // Half the real patch (128): the camera keeps half a patch from the map's top and
            // bottom rows, and the map's 128 rows would leave it none.
            patch.patchSize = 64;
            // Buildings, units and bugs show on the ground plane, 64 tiles each way from its origin.
            patch.leftRight = patch.up = patch.down = 64;
            patch.plane128MeshFilter = One<MeshFilter>("Plane128", patch.transform);
            // The ground plane: 128 by 128 vertices.
            patch.plane128MeshFilter.mesh = new Mesh();
            // 128 * 128 = 16384 vertices. A new Vector3 array is zero-filled, so every vertex
            // starts at the origin, and only the count is fixed here.
            patch.plane128MeshFilter.mesh.vertices = new Vector3[128 * 128];
            patch.environment = One<Environment>("GroundEnvironment", patch.transform);
            // Patch reads orbitalCamera, which is one reason BuildOrbital has to run before
            // BuildGround.
            patch.orbitalCamera = orbitalCamera;

            Transform gs = ground.transform;
            Environs environs = Add<Environs>("Environs", gs);
            ground.environs = environs;
            environs.environPatchPrefab = Prefab("EnvironPatch", typeof(EnvironPatch));
            // One environ patch is set for each of the four sides.
            environs.patchesLeft = environs.patchesRight = environs.patchesUp = environs.patchesDown = 1;

            ground.buildingSpawner = Add<BuildingSpawner>("BuildingSpawner", gs);
            ground.unitSpawner = Add<UnitSpawner>("UnitSpawner", gs);
            // The unit spawner's maximum batch count for showing meshes is set to 100.
            ground.unitSpawner.maxShowMeshBatchCount = 100;
            EnemySpawner es = Add<EnemySpawner>("EnemySpawner", gs);
            ground.enemySpawner = es;
            // The enemy spawner's arrays run parallel and are indexed by EnemyType. Count, mesh
            // and material each get one entry per kind, so a kind's index matches the same slot in
            // all three arrays.
            int kinds = Count<Horde.EnemyType>();
            es.count = new int[kinds];
            // Every kind gets a count of 100.
            for (int i = 0; i < kinds; i++) es.count[i] = 100;
            es.mesh = Meshes(kinds);
            es.material = Materials(kinds);
            es.bugScale = Vector3.one;
            // The mother is a separate prefab carrying MotherObject, outside the per-kind arrays.
            es.mother = Prefab("Mother", typeof(MotherObject));

            GroundMarks marks = Add<GroundMarks>("GroundMarks", gs);
            // A mark is a circle on the ground tinted by its renderer's material.
            marks.markPool = Pool("MarkPool", marks.transform, Prefab("Mark", typeof(PoolableObject), typeof(MeshRenderer)));
            // Select gets four selector objects under the ground.
            Add<Select>("Select", gs).selectors = Gos(4, "Selector", gs);
            // Construction works in the ground view only (it reads the sim each frame).
            construction = Add<Construction>("Construction", groundObject.transform);
            construction.ghostMaster = Go("Ghosts", construction.transform).transform;
            // Construction's green and red materials are two separate new materials.
            construction.greenMat = new Material();
            construction.redMat = new Material();
            Add<RoutePlanner>("RoutePlanner", gs);
        }

        /// <summary>
        /// Reads loadSave and simManager from BuildSystems and ground, construction and the ground
        /// camera from BuildGround, so both of those must have run first.
        /// </summary>
        static void BuildUI()
        {
            ui = Add<UI>("UI", root.transform);
            ui.uiCanvas = On<Canvas>(ui.gameObject);
            // The UI root gets a Canvas and a RectTransform on the same object.
            On<RectTransform>(ui.gameObject);
            Transform u = ui.transform;

            // Main menu: New game asks to skip the intro once the intro was played.
            MainMenu mainMenu = Add<MainMenu>("MainMenu", u);
            ui.mainMenu = mainMenu;
            mainMenu.loadSave = loadSave;
            // NewGameIntroSkip sits on the main menu's object, and every intro button below calls
            // one of its methods.
            newGameIntroSkip = On<NewGameIntroSkip>(mainMenu.gameObject);
            // The skip-intro choice starts off. Its two buttons are its children, so they show and
            // hide together with it.
            skipIntroSelection = Go("SkipIntroSelection", mainMenu.transform, false);
            newGameIntroSkip.skipIntroSelection = skipIntroSelection;
            // newGameButton calls NewGameClicked. SceneFlow's NewGame and PlayIntro set
            // introFinished in the settings before clicking it.
            newGameButton = Button("NewGame", mainMenu.transform, newGameIntroSkip.NewGameClicked);
            // skipIntroButton is a child of skipIntroSelection. NewGame clicks it right after
            // newGameButton, before the first frame.
            skipIntroButton = Button("SkipIntro", skipIntroSelection.transform, newGameIntroSkip.SkipIntroIntro);
            replayIntroButton = Button("ReplayIntro", skipIntroSelection.transform, newGameIntroSkip.ReplayIntro);

            // The new game panel: scenario or free game, difficulty, start.
            startGamePanel = Go("StartGame", u, false);
            ui.startGame = startGamePanel;
            startGameSelection = On<StartGameSelection>(startGamePanel);
            // The cities overlay button is shared between UI and StartGameSelection.
            CitiesOverlayButton cities = Add<CitiesOverlayButton>("CitiesOverlayButton", u);
            ui.citiesOverlayButton = cities;
            startGameSelection.citiesOverlayButton = cities;
            // The game style enum is cast to int because SetScenario takes an int. The scenario
            // and free game buttons differ only in that value.
            scenarioButton = Button("Scenario", startGamePanel.transform, () => startGameSelection.SetScenario((int)GameManager.GameStyle.scenario));
            freeGameButton = Button("FreeGame", startGamePanel.transform, () => startGameSelection.SetScenario((int)GameManager.GameStyle.freeGame));
            // Three difficulty buttons, numbered 0 to 2 both by name and by value.
            difficultyButtons = new SceneButton[3];
            for (int i = 0; i < 3; i++)
            {
                // The copy is needed because a lambda captures the loop variable itself. Without
                // d, every button would call SetDifficulty with the value i has after the loop,
                // which is 3.
                int d = i;
                difficultyButtons[i] = Button("Difficulty" + i, startGamePanel.transform, () => startGameSelection.SetDifficulty(d));
            }

            // Game UI, with the orbital and ground menus.
            // On as saved: their scripts start (ListsMenu, ConstructionMenu set their instance)
            // before GameManager's Start switches to the menu view, which hides them.
            GameObject gameUI = Go("GameUI", u);
            ui.gameUI = gameUI;
            // The orbital and ground menus sit under gameUI, so hiding gameUI hides both.
            ui.orbitalMenu = Go("OrbitalMenu", gameUI.transform);
            ui.groundMenu = Go("GroundMenu", gameUI.transform);

            // The landing site picker lives in the orbital menu; the start button shows it.
            startGameMenu = Add<StartGameMenu>("StartGameMenu", ui.orbitalMenu.transform, false);
            ui.startGameMenu = startGameMenu;
            // The landing site picker's arrays run parallel with five entries each: number texts,
            // images, thresholds, ideal maxima and landable minima.
            startGameMenu.nums = Texts(5, "Num", startGameMenu.transform);
            startGameMenu.imgs = Many<Image>(5, "Img", startGameMenu.transform);
            startGameMenu.threshholds = new int[5];
            // Read by index together with the next line: index 0 pairs an ideal maximum of 60 with
            // a landable minimum of 20, and index 4 pairs 10 with 0.
            startGameMenu.maxIdealValues = new float[] { 60, 30, 5, 60, 10 };
            startGameMenu.minLandableValues = new float[] { 20, 1, 40, 5, 0 };
            // Two search sizes of 20, one for the city search and one for the minimum start city
            // size, plus a wider searchSize of 60.
            startGameMenu.citySearchSize = 20;
            startGameMenu.minStartCitySize = 20;
            startGameMenu.searchSize = 60;
            // startButton is made last among the panel's buttons, after startGameMenu exists,
            // because its lambda uses that menu.
            startButton = Button("Start", startGamePanel.transform, () =>
            {
                // StartGame runs first, then the picker is shown and the panel is hidden, so
                // StartGame sees the panel still open. NewGame then runs a frame, and Land calls
                // startGameMenu.Land on the picker this makes visible.
                startGameSelection.StartGame();
                startGameMenu.gameObject.SetActive(true);
                startGamePanel.SetActive(false);
            });

            // The time menu gets three button images. SceneFlow's RunHours switches the speed to 3
            // and back to 1 through ClickTimeSpeed.
            timeMenu = Add<TimeMenu>("TimeMenu", gameUI.transform);
            timeMenu.buttons = Many<Image>(3, "TimeButton", timeMenu.transform);
            // SimManager receives the time menu; this only works because BuildSystems ran first.
            simManager.timeMenu = timeMenu;
            BuildListsMenu(gameUI.transform);
            ObjectivesList objectives = Add<ObjectivesList>("ObjectivesList", gameUI.transform);
            // The objectives list shows four lines, is marked as the main screen list and receives
            // the start game panel.
            objectives.lines = Many<ObjectiveListItem>(4, "ObjectiveLine", objectives.transform);
            objectives.isMainScreen = true;
            objectives.startGame = startGamePanel;
            InfoBoxes infoBoxes = Add<InfoBoxes>("InfoBoxes", gameUI.transform);
            // The info box pool is built from InfoBoxPrefab. The boxes use the ground camera,
            // which requires BuildGround to have run first.
            infoBoxes.pool = Pool("InfoBoxPool", infoBoxes.transform, InfoBoxPrefab());
            infoBoxes.groundCamera = ground.groundCam.cam;
            CursorInfo cursorInfo = Add<CursorInfo>("CursorInfo", gameUI.transform);
            // The cursor info has a material master with one material child that carries an Image.
            cursorInfo.matMaster = Go("Mats", cursorInfo.transform);
            cursorInfo.matPrefab = Go("Mat", cursorInfo.matMaster.transform);
            cursorInfo.matPrefab.AddComponent<Image>();
            // The construction menu lives in the ground menu. Its info panel gets a material line
            // prefab carrying MatItemMenu.
            ConstructionMenu constructionMenu = Add<ConstructionMenu>("ConstructionMenu", ui.groundMenu.transform);
            // The popup of a construction item: the building's info with a line per material it takes.
            constructionMenu.infoPanel = One<BuildingInfoPanel>("InfoPanel", constructionMenu.transform);
            constructionMenu.infoPanel.matPrefab = Prefab("ConstrMat", typeof(MatItemMenu));
            // Five sub-categories are placed in the ground menu. The category bar below takes its
            // size from this array.
            construction.subCategories = Gos(5, "SubCategory", ui.groundMenu.transform);
            construction.productionFilter = Go("ProductionFilter", ui.groundMenu.transform);
            construction.constructItemPrefab = Prefab("ConstructItem", typeof(ConstructItem));
            construction.productionFilterItemPrefab = Prefab("ConstrFilterMatItem", typeof(ConstrFilterMatItem));
            construction.categories = Go("Categories", ui.groundMenu.transform);
            // The category bar: its buttons open one sub-category each, with a new-tech icon and star.
            ConstructionCategories categories = On<ConstructionCategories>(construction.categories);
            // One SwitchActive per sub-category, so the bar and the sub-category array both have
            // five entries.
            categories.categories = new SwitchActive[construction.subCategories.Length];
            for (int i = 0; i < categories.categories.Length; i++)
            {
                // The SwitchActive is added to the sub-category object itself, so switching it
                // refers to that object.
                categories.categories[i] = construction.subCategories[i].AddComponent<SwitchActive>();
                // The index is cast straight to ConstructionCategory, so sub-category i stands for
                // the i-th enum value, for i from 0 to 4.
                categories.categories[i].category = (Construction.ConstructionCategory)i;
            }
            // Five icons and five new-stars, one pair per category at the same index.
            categories.categoryIcons = Gos(5, "CategoryIcon", construction.categories.transform);
            categories.newStars = Gos(5, "NewStar", construction.categories.transform);
            // Nothing is built while the new game panel is open.
            construction.startGame = startGamePanel;
            // The selected unit, building, resource and enemy menus all start off in the ground
            // menu.
            SelectedUnitMenu unitMenu = Add<SelectedUnitMenu>("SelectedUnitMenu", ui.groundMenu.transform, false);
            unitMenu.iconPrefab = Prefab("UnitIcon", typeof(UnitIcon));
            BuildUnitPanel(unitMenu);
            // The building menu is created and immediately passed to BuildBuildingPanel, with no
            // static field kept.
            BuildBuildingPanel(Add<SelectedBuildingMenu>("SelectedBuildingMenu", ui.groundMenu.transform, false));
            Add<SelectedResourceMenu>("SelectedResourceMenu", ui.groundMenu.transform, false);
            Add<SelectedEnemyMenu>("SelectedEnemyMenu", ui.groundMenu.transform, false);
            // MouseOverUI receives gameUI as allUI.
            Add<MouseOverUI>("MouseOverUI", u).allUI = gameUI;
            Add<Overlays>("Overlays", u);
            Add<RoutesOverlayButton>("RoutesOverlayButton", gameUI.transform);
            // Danger skulls at the screen's edge point at bug attacks off screen.
            Danger danger = Add<Danger>("Danger", ui.groundMenu.transform);
            danger.mainCamera = ground.groundCam.cam;
            danger.skulls = Many<RectTransform>(4, "Skull", danger.transform);
            // Each of the four skulls gets an Image on its own object.
            foreach (RectTransform skull in danger.skulls) skull.gameObject.AddComponent<Image>();
            // Control hints for the view and what is selected.
            ControlsHints hints = Add<ControlsHints>("ControlsHints", gameUI.transform);
            hints.content = Go("Hints", hints.transform);
            // Four hint objects, one per list: hint[0] for the orbital view, hint[1] for the
            // ground, hint[2] for the ground with a selection and hint[3] for construction.
            GameObject[] hint = Gos(4, "Hint", hints.content.transform);
            hints.orbitals = new List<GameObject> { hint[0] };
            hints.grounds = new List<GameObject> { hint[1] };
            hints.groundsSelected = new List<GameObject> { hint[2] };
            hints.construction = new List<GameObject> { hint[3] };

            // Windows that pause the game while open.
            ui.gameMenu = Go("GameMenu", u, false);
            // Escape in a running game, when no panel took it, opens the game menu.
            Add<EscToGameMenu>("EscToGameMenu", gameUI.transform).gameMenu = ui.gameMenu;
            // The game menu's feedback box: a message, Send.
            Add<Feedback>("Feedback", ui.gameMenu.transform);
            // DebugInfo and Cheats start off and are stored as GameObjects in UI.
            ui.debugInfo = Add<DebugInfo>("DebugInfo", u, false).gameObject;
            ui.cheats = Add<Cheats>("Cheats", u, false).gameObject;
            // The Cheats component is reached through wiring.Shared<Cheats>(), because the line
            // above keeps only its GameObject.
            Cheats cheats = wiring.Shared<Cheats>();
            cheats.instaBuild = One<Toggle>("InstaBuild", cheats.transform);
            // Spawn bugs adds these at the screen centre: crawlers, spitters, bugmines.
            cheats.spawnAmounts = new float[] { 20, 5, 2 };
            // The load and save menus both start off and share one line prefab carrying
            // SaveGameItem.
            menuLoadGame = Add<MenuLoadGame>("LoadMenu", u, false);
            // SceneFlow's Load searches the SaveGameItems under menuLoadGame.master for one whose
            // text equals the save name, and First throws if there is none.
            menuLoadGame.linePrefab = Prefab("SaveGameLine", typeof(SaveGameItem));
            ui.loadMenu = menuLoadGame.gameObject;
            menuSaveGame = Add<MenuSaveGame>("SaveMenu", u, false);
            menuSaveGame.linePrefab = menuLoadGame.linePrefab;
            // Save writes the name into this input field before calling NewSave, so the field has
            // to exist.
            menuSaveGame.inputField = One<TMP_InputField>("InputField", menuSaveGame.transform);
            ui.saveMenu = menuSaveGame.gameObject;
            settingsMenu = Add<SettingsMenu>("SettingsMenu", u, false);
            settingsMenu.resolutions = One<ListSelection>("Resolutions", settingsMenu.transform);
            settingsMenu.languages = One<ListSelection>("Languages", settingsMenu.transform);
            // The settings Volume gets a new profile holding a ColorAdjustments override.
            settingsMenu.volume = One<UnityEngine.Rendering.Volume>("Volume", settingsMenu.transform);
            settingsMenu.volume.sharedProfile = new UnityEngine.Rendering.VolumeProfile();
            settingsMenu.volume.sharedProfile.Add<UnityEngine.Rendering.Universal.ColorAdjustments>();
            // BuildSettingsMenu runs after the Volume and the two lists exist.
            BuildSettingsMenu();
            ui.settingsMenu = settingsMenu.gameObject;
            help = Add<Help>("HelpMenu", u, false);
            ui.helpMenu = help.gameObject;
            help.helpItemPrefab = Go("HelpItem", help.transform);
            help.helpItemPrefab.AddComponent<HelpItem>();
            // Two help entries, start and construction; only the construction entry carries a
            // video clip.
            help.helpEntries = new[]
            {
                new Help.HelpEntry { name = "start", header = "help_start", text1 = "help_start_1", text2 = "help_start_2" },
                new Help.HelpEntry { name = "construction", header = "help_construction", text1 = "help_construction_1", text2 = "help_construction_2", videoClip = new UnityEngine.Video.VideoClip() },
            };
            ui.objectiveNotice = Go("ObjectiveNotice", u, false);
            ui.objectiveNoticeText = Text("ObjectiveNoticeText", ui.objectiveNotice.transform);
            // The five windows that pause the game.
            ui.menusPausingGame = new[] { ui.gameMenu, ui.loadMenu, ui.saveMenu, ui.settingsMenu, ui.helpMenu };
            // The same five windows plus the objective notice.
            ui.menusToClear = new[] { ui.gameMenu, ui.loadMenu, ui.saveMenu, ui.settingsMenu, ui.helpMenu, ui.objectiveNotice };

            cutscenes = Add<Cutscenes>("Cutscenes", u);
            // Created disabled. PlayIntro loops only while cutscenes.enabled is true, so if
            // nothing enables it, PlayIntro runs just its one final frame.
            cutscenes.enabled = false;
            cutscenes.panel = Go("CutscenePanel", cutscenes.transform, false);
            cutscenes.startGameMenu = startGameMenu;
            // Five cutscenes, where the array index is the number that ObjectivePlayCutscene's
            // intValue selects: 1 for the intro win and escape, 2 for the intro defeat and 4 for
            // the mother's defeat.
            cutscenes.cutscenes = new[]
            {
                Cutscene("cutscene0", Brinetor.Cutscenes.Cutscene.AfterAction.loadIntroMission, "cutscene0_text0", "cutscene0_text1"),
                // Objectives play "cutscene" + their number (ObjectivePlayCutscene).
                Cutscene("cutscene1", Brinetor.Cutscenes.Cutscene.AfterAction.startGame, "cutscene1_text0"),
                Cutscene("cutscene2", Brinetor.Cutscenes.Cutscene.AfterAction.gameOver, "cutscene2_text0"),
                Cutscene("cutscene3", Brinetor.Cutscenes.Cutscene.AfterAction.gameFinished, "cutscene3_text0"),
                Cutscene("cutscene4", Brinetor.Cutscenes.Cutscene.AfterAction.anotherCutscene, "cutscene4_text0"),
            };
            // The mother's end runs on into the game finished one.
            cutscenes.cutscenes[4].anotherCutsceneName = "cutscene3";
            // The intro's end is told with a voice over.
            cutscenes.cutscenes[1].audio = new AudioClip();
            // The game finished screen, with the stats, shown by the last cutscene.
            cutscenes.gameFinished = Go("GameFinished", u, false);
            // Stats is a child of the game finished screen, with two texts.
            Stats stats = Add<Stats>("Stats", cutscenes.gameFinished.transform);
            stats.text = Text("StatsText", stats.transform);
            stats.text2 = Text("StatsText2", stats.transform);

            CityPlans plans = Add<CityPlans>("CityPlans", u);
            // The plan line prefab starts off. A CityPlanLine is built on it with a header, an
            // image row, a selected marker and a popup.
            plans.planLinePrefab = Go("PlanLine", plans.transform, false);
            CityPlanLine line = plans.planLinePrefab.AddComponent<CityPlanLine>();
            line.header = Text("Header", line.transform);
            // One building of the plan: its icon, a name, four worker pips, the worker total.
            line.imgPrefab = Go("Img", line.transform, false);
            line.imgPrefab.AddComponent<Image>();
            Text("Name", line.imgPrefab.transform);
            // Pip1 to Pip4: the loop runs i = 1 to 4 inclusive.
            for (int i = 1; i <= 4; i++) Go("Pip" + i, line.imgPrefab.transform);
            Text("Workers", line.imgPrefab.transform);
            line.selectedImg = Go("Selected", line.transform);
            line.popup = One<RectTransform>("Popup", line.transform);
            // A building's anchor comes before it: the hall founds a well only near a marketplace.
            plans.plans = new[]
            {
                Plan(plans, "plan_basic", Building.Type.smallCamp, Building.Type.lumberCamp, Building.Type.marketplace, Building.Type.well),
                Plan(plans, "plan_defence", Building.Type.smallCamp, Building.Type.palisadeTower, Building.Type.archery, Building.Type.fittingStation),
            };
        }

        /// <summary>
        /// Builds the lists menu inside the given parent, which BuildUI passes as gameUI.
        /// </summary>
        static void BuildListsMenu(Transform parent)
        {
            ListsMenu lists = Add<ListsMenu>("ListsMenu", parent);
            // Lists every Unit.Type in the order Enum.GetValues returns them, which is sorted by
            // numeric value.
            lists.orderInList = new List<Unit.Type>((Unit.Type[])Enum.GetValues(typeof(Unit.Type)));
            lists.scrollable = Go("Scrollable", lists.transform).transform;
            // The list as laid out: a header per building category, then eight trailing rows.
            lists.buildCategories = Gos(5, "BuildCategory", lists.scrollable);
            // Five flags, one per build category header, all shown.
            lists.showCategories = new[] { true, true, true, true, true };
            Gos(8, "Trailing", lists.scrollable);
            // Five plus/minus texts match the five build categories. The group images, numbers and
            // popups run parallel, four of each.
            lists.buildCategoryPlusMinus = Texts(5, "PlusMinus", lists.transform);
            lists.groupImgs = Many<Image>(4, "GroupImg", lists.transform);
            lists.groupNums = Texts(4, "GroupNum", lists.transform);
            lists.groupPopups = Many<MenuPopup>(4, "GroupPopup", lists.transform);

            // A unit row: total, on screen and idle counts, then the icon with its popup.
            lists.unitItemPrefab = Prefab("UnitListItem", typeof(UnitListItem));
            for (int i = 0; i < 3; i++) Text("Count" + i, lists.unitItemPrefab.transform);
            GameObject icon = Go("Icon", lists.unitItemPrefab.transform);
            icon.AddComponent<Image>();
            icon.AddComponent<MenuPopup>();
            // A building or material row: total and on screen counts, then the icon.
            lists.itemPrefab = Prefab("ListItem", typeof(ListItem));
            Text("Count", lists.itemPrefab.transform);
            Text("OnScreen", lists.itemPrefab.transform).gameObject.AddComponent<MenuPopup>();
            icon = Go("Icon", lists.itemPrefab.transform);
            icon.AddComponent<Image>();
            icon.AddComponent<MenuPopup>();
        }

        /// <summary>
        /// A route arrow turns as a whole along its route (its line); its first child is the quad
        /// whose material it stretches. Its box holds an icon per material, the prefab's first.
        /// </summary>
        static GameObject LongArrowPrefab()
        {
            // Adds the quad, the line and the box to a prefab that already carries LongArrow.
            GameObject go = Prefab("LongArrow", typeof(LongArrow));
            LongArrow arrow = go.GetComponent<LongArrow>();
            arrow.quad = One<MeshRenderer>("Quad", go.transform).transform;
            // The line is the prefab's own transform, so turning the line turns the whole arrow.
            arrow.line = go.transform;
            arrow.box = One<Image>("Box", go.transform);
            // The box's material prefab is a child of the box and carries an Image.
            arrow.boxMatPrefab = Go("BoxMat", arrow.box.transform);
            arrow.boxMatPrefab.AddComponent<Image>();
            return go;
        }

        /// <summary>
        /// Builds the pooled info box: a RectTransform root, a material row with a number, a line,
        /// eight workers, eight bags and an icon.
        /// </summary>
        static GameObject InfoBoxPrefab()
        {
            GameObject go = Prefab("InfoBox", typeof(PoolableObject));
            // The RectTransform is added first so that InfoBox can cache it on the next lines.
            go.AddComponent<RectTransform>();
            InfoBox box = go.AddComponent<InfoBox>();
            box.rectTransform = go.GetComponent<RectTransform>();
            box.matMaster = Go("Mats", go.transform);
            box.matPrefab = Go("Mat", box.matMaster.transform);
            box.matPrefab.AddComponent<Image>();
            Text("Num", box.matPrefab.transform);
            box.line = One<RectTransform>("Line", go.transform);
            // Eight workers and eight bags, matching the eight flags in each of the two arrays
            // below.
            box.workers = Many<Image>(8, "Worker", go.transform);
            box.bags = Gos(8, "Bag", go.transform);
            // Which worker icons and bags are shown, as the prefab is saved: all.
            box.activeWorkers = new[] { true, true, true, true, true, true, true, true };
            box.activeBags = new[] { true, true, true, true, true, true, true, true };
            box.icon = One<Image>("Icon", go.transform);
            // The box's images let the mouse through to the ground (MouseOverUI skips the tag).
            foreach (Image image in go.GetComponentsInChildren<Image>(true)) image.gameObject.tag = "InfoBox";
            return go;
        }

        static Brinetor.Cutscenes.Cutscene Cutscene(string name, Brinetor.Cutscenes.Cutscene.AfterAction after, params string[] texts)
        {
            // Every cutscene starts with no follow-on name and duration 0; the texts are the
            // params array exactly as passed.
            return new Brinetor.Cutscenes.Cutscene { name = name, afterAction = after, texts = texts, image = Sprite(), anotherCutsceneName = "", duration = 0 };
        }

        static CityPlan Plan(CityPlans plans, string name, params Building.Type[] order)
        {
            CityPlan plan = One<CityPlan>(name, plans.transform);
            plan.planName = name;
            plan.planOrder = order;
            // The index is the name's position in this fixed pair: "plan_basic" gives 0,
            // "plan_defence" gives 1, and any other name gives -1.
            plan.planIndex = Array.IndexOf(new[] { "plan_basic", "plan_defence" }, name);
            return plan;
        }

        /// <summary>
        /// Public, so other parts can make buttons too; it returns the SceneButton that holds the
        /// action.
        /// </summary>
        public static SceneButton Button(string name, Transform parent, System.Action onClick)
        {
            SceneButton b = One<SceneButton>(name, parent);
            // The action is stored as given. The flow methods trigger it with Click on the
            // returned button.
            b.onClick = onClick;
            return b;
        }

        /// <summary>
        /// Needs ui, simManager and orbitalCamera, and so must run after BuildUI. It builds one
        /// TechItem per tech type and then links them in TechTree.
        /// </summary>
        static void BuildTech()
        {
            Dictionary<Tech.TechType, TechItem> items = new Dictionary<Tech.TechType, TechItem>();
            // The tech board sits under the UI with a masking object. The tech items are placed
            // under an origin inside that mask.
            Transform board = Go("TechBoard", ui.transform, true).transform;
            ui.techBoard = board.gameObject;
            GameObject maskGo = Go("TechMask", board);
            maskGo.AddComponent<Mask>();
            Transform mask = maskGo.transform;
            Transform origin = Go("TechOrigin", mask).transform;
            // tech is set before TechTree runs, because the demo walk there reads
            // tech.fullGameLockedBehind.
            tech = Add<Tech>("Tech", root.transform);
            tech.techOrigin = origin;
            tech.simManager = simManager;
            // The demo ends at demoCompleted; the full game goes on behind ironAge.
            tech.fullGameLockedBehind = Tech.TechType.ironAge;
            // TechBoardMovement sits on the board object itself.
            tech.techBoard = On<TechBoardMovement>(board.gameObject);
            // The tech panel opens with its button; closed as saved.
            tech.techPanel = Go("TechPanel", board, false);
            orbitalCamera.techPanel = tech.techPanel;
            // Every TechType value gets an item, so TechTree can index the dictionary with any
            // type without missing a key.
            foreach (Tech.TechType type in Enum.GetValues(typeof(Tech.TechType)))
            {
                TechItem item = One<TechItem>("Tech " + type, origin);
                item.type = type;
                item.techName = type.ToString();
                // True for every type whose name starts with "intro", e.g. introGetToBase and
                // introEscapeCutscene.
                item.isIntro = type.ToString().StartsWith("intro");
                // Starts empty, so a tech that TechTree never links leads nowhere instead of
                // holding null.
                item.nextTechs = new Tech.TechType[0];
                item.plugMaster = One<RectTransform>("PlugMaster", item.transform);
                item.plugPrefab = Go("Plug", item.plugMaster);
                // Each plug prefab has three parts, each with a RectTransform and an Image.
                for (int p = 0; p < 3; p++)
                {
                    GameObject part = Go("PlugPart" + p, item.plugPrefab.transform);
                    part.AddComponent<RectTransform>();
                    part.AddComponent<Image>();
                }
                // The objective component is added to the item's own object before the item goes
                // into the dictionary.
                Objective(item);
                items[type] = item;
            }
            // Linking waits until the dictionary holds every type, so any Link can name any tech.
            TechTree(items);
        }

        /// <summary>
        /// The tree. Scenario games: the tech tree opens the first objectives (the landed people
        /// already make the population one, which opens the hidden game over); two lumber camps
        /// open the next one and the hidden giant events. Each age opens once enough objectives
        /// are done, up to the space age; with a hive destroyed it opens the attack on the mother,
        /// whose fall is the game's end. The intro runs its scripted events one after another.
        /// Hidden items unlock by themselves and show in no list.
        /// </summary>
        static void TechTree(Dictionary<Tech.TechType, TechItem> items)
        {
            // Link assigns rather than appends: calling it twice for the same tech would replace
            // that tech's first list.
            void Link(Tech.TechType from, params Tech.TechType[] to) { items[from].nextTechs = to; }
            // The wood age.
            Link(Tech.TechType.techTree, Tech.TechType.population20, Tech.TechType.smallCamp, Tech.TechType.lumberCamp);
            Link(Tech.TechType.population20, Tech.TechType.gameOver);
            Link(Tech.TechType.smallCamp, Tech.TechType.roads, Tech.TechType.well, Tech.TechType.constructioncamp);
            Link(Tech.TechType.roads, Tech.TechType.bridges);
            Link(Tech.TechType.well, Tech.TechType.marketplace);
            Link(Tech.TechType.marketplace, Tech.TechType.rallyPoint, Tech.TechType.liberateHouse);
            Link(Tech.TechType.rallyPoint, Tech.TechType.chainRallyPoint);
            Link(Tech.TechType.liberateHouse, Tech.TechType.thirdFloor, Tech.TechType.expand);
            Link(Tech.TechType.lumberCamp, Tech.TechType.hireWorker, Tech.TechType.spawnStomper, Tech.TechType.carpentersShop);
            Link(Tech.TechType.spawnStomper, Tech.TechType.defeatStomper);
            Link(Tech.TechType.carpentersShop, Tech.TechType.backpackUnits, Tech.TechType.meleeUnits);
            Link(Tech.TechType.hireWorker, Tech.TechType.enterStoneAge);
            // The stone age, where the demo ends.
            Link(Tech.TechType.enterStoneAge, Tech.TechType.rags, Tech.TechType.archery, Tech.TechType.lumberyard, Tech.TechType.fittingStation, Tech.TechType.palisade,
                Tech.TechType.barbedwire, Tech.TechType.militaryStoneAge, Tech.TechType.cart, Tech.TechType.shipyard, Tech.TechType.mine, Tech.TechType.agriculture,
                Tech.TechType.demoCompleted, Tech.TechType.ironAge);
            Link(Tech.TechType.rags, Tech.TechType.medicine);
            Link(Tech.TechType.medicine, Tech.TechType.firstAidStation);
            Link(Tech.TechType.archery, Tech.TechType.archers);
            Link(Tech.TechType.lumberyard, Tech.TechType.arrows);
            Link(Tech.TechType.palisade, Tech.TechType.palisadeTower);
            Link(Tech.TechType.barbedwire, Tech.TechType.archersOnBarbedWires);
            Link(Tech.TechType.militaryStoneAge, Tech.TechType.offensiveStoneAge);
            Link(Tech.TechType.cart, Tech.TechType.cartUnits, Tech.TechType.depot);
            Link(Tech.TechType.cartUnits, Tech.TechType.cartWithQuiver, Tech.TechType.cartWithBandage);
            Link(Tech.TechType.depot, Tech.TechType.longRoute);
            Link(Tech.TechType.shipyard, Tech.TechType.raft);
            Link(Tech.TechType.raft, Tech.TechType.passengersOverSea);
            // The iron age and on.
            Link(Tech.TechType.ironAge, Tech.TechType.junkyard, Tech.TechType.mediumStorage, Tech.TechType.vetrans, Tech.TechType.wastePlant, Tech.TechType.armory,
                Tech.TechType.garage, Tech.TechType.ports, Tech.TechType.cartsInStorage, Tech.TechType.concreteWalls, Tech.TechType.expandContinent, Tech.TechType.plasticAge);
            Link(Tech.TechType.armory, Tech.TechType.veteranArmor, Tech.TechType.warhammer);
            Link(Tech.TechType.garage, Tech.TechType.trucks);
            Link(Tech.TechType.trucks, Tech.TechType.armedTruck, Tech.TechType.trucksInStorage);
            Link(Tech.TechType.ports, Tech.TechType.barges, Tech.TechType.navalRoutes);
            Link(Tech.TechType.barges, Tech.TechType.truckOnBarge);
            Link(Tech.TechType.plasticAge, Tech.TechType.largeStorage, Tech.TechType.plasticScrap, Tech.TechType.elites, Tech.TechType.advancedArmory,
                Tech.TechType.ammoFactory, Tech.TechType.tanks, Tech.TechType.destroyHive, Tech.TechType.electronicAge);
            Link(Tech.TechType.advancedArmory, Tech.TechType.rifles, Tech.TechType.eliteArmor);
            Link(Tech.TechType.ammoFactory, Tech.TechType.explosives);
            Link(Tech.TechType.electronicAge, Tech.TechType.electronicScrap, Tech.TechType.shockBatons, Tech.TechType.granadeLaunchers, Tech.TechType.hangar,
                Tech.TechType.ultimateWarrior, Tech.TechType.nuclearAge);
            Link(Tech.TechType.hangar, Tech.TechType.zeppelins, Tech.TechType.airfield);
            Link(Tech.TechType.zeppelins, Tech.TechType.tanksOnZeppelins);
            Link(Tech.TechType.nuclearAge, Tech.TechType.radar, Tech.TechType.silo, Tech.TechType.ballista, Tech.TechType.machinegun, Tech.TechType.cannon,
                Tech.TechType.catapult, Tech.TechType.cityHall, Tech.TechType.firingRange, Tech.TechType.repairStation, Tech.TechType.employmentOffice,
                Tech.TechType.nukeOnTruck, Tech.TechType.spaceAge);
            Link(Tech.TechType.nukeOnTruck, Tech.TechType.detonateNuke);
            Link(Tech.TechType.spaceAge, Tech.TechType.launchPad, Tech.TechType.spaceShuttleRamp, Tech.TechType.killMother);
            // killMother now has two parents, spaceAge and destroyHive. Each parent lists it, and
            // Link only changes the from side, so both lists stay intact.
            Link(Tech.TechType.destroyHive, Tech.TechType.killMother);
            Link(Tech.TechType.killMother, Tech.TechType.cutsceneMotherDefeat);
            // The intro: the base, the first attack, the giant and the ambush; the giant's fall wins
            // it, or, once the ambush is cleared, a second attack breaches the walls and the first
            // recruit escapes.
            Link(Tech.TechType.introGetToBase, Tech.TechType.introAttackCrawlers1, Tech.TechType.introDefeat);
            Link(Tech.TechType.introAttackCrawlers1, Tech.TechType.introWait0);
            Link(Tech.TechType.introWait0, Tech.TechType.introSpawnGiant);
            Link(Tech.TechType.introSpawnGiant, Tech.TechType.introAmbushOnRoad);
            Link(Tech.TechType.introAmbushOnRoad, Tech.TechType.introWin, Tech.TechType.introAmbushOnRoadKill);
            Link(Tech.TechType.introWin, Tech.TechType.introWinCutscene);
            Link(Tech.TechType.introAmbushOnRoadKill, Tech.TechType.introWaitForSecondAttack);
            Link(Tech.TechType.introWaitForSecondAttack, Tech.TechType.introAttackCrawlers2);
            Link(Tech.TechType.introAttackCrawlers2, Tech.TechType.introWallsBreached);
            Link(Tech.TechType.introWallsBreached, Tech.TechType.introEscape);
            Link(Tech.TechType.introEscape, Tech.TechType.introEscapeCutscene);
            Link(Tech.TechType.introDefeat, Tech.TechType.introDefeatCutscene);
            // Twelve techs are marked hidden, including gameOver, which population20 opens.
            foreach (Tech.TechType t in new[] { Tech.TechType.spawnStomper, Tech.TechType.defeatStomper, Tech.TechType.cutsceneMotherDefeat,
                Tech.TechType.introAttackCrawlers1, Tech.TechType.introSpawnGiant, Tech.TechType.introAmbushOnRoad, Tech.TechType.introDefeat,
                Tech.TechType.introWinCutscene, Tech.TechType.introDefeatCutscene, Tech.TechType.gameOver, Tech.TechType.introAttackCrawlers2,
                Tech.TechType.introEscapeCutscene })
            {
                items[t].hidden = true;
            }
            // The demo: the tree short of the age the full game goes on behind.
            List<Tech.TechType> demo = new List<Tech.TechType> { Tech.TechType.none, Tech.TechType.techTree };
            // demo.Count is read on every pass, so techs appended during the loop are walked too,
            // breadth first. Starting at 1 skips none's links.
            for (int i = 1; i < demo.Count; i++)
            {
                foreach (Tech.TechType t in items[demo[i]].nextTechs)
                {
                    // The check stops the walk at ironAge, so every tech reached only through it
                    // stays out, e.g. junkyard, plasticAge and killMother. Intro techs, which
                    // techTree does not reach, stay out too. Contains keeps a tech reached twice
                    // from being added twice, so the loop ends.
                    if (t != tech.fullGameLockedBehind && !demo.Contains(t)) demo.Add(t);
                }
            }
            // Every tech collected above, including none and techTree, gets isDemo set.
            foreach (Tech.TechType t in demo)
            {
                items[t].isDemo = true;
            }
        }

        /// <summary>Each tech that is an objective carries the objective script that scores it.</summary>
        static void Objective(TechItem item)
        {
            GameObject go = item.gameObject;
            // Techs without a case get no objective component. Several cases share one scorer and
            // take its material or unit type from the tech's name.
            switch (item.type)
            {
                case Tech.TechType.introWait0:
                case Tech.TechType.introWaitForSecondAttack:
                    // Both intro waits get a floatValue of 60.
                    go.AddComponent<ObjectiveWait>().floatValue = 60; break;
                case Tech.TechType.population20:
                    go.AddComponent<ObjectiveNumOfUnits>().intValue = 20; break;
                case Tech.TechType.hireWorker:
                    go.AddComponent<ObjectiveHireWorker>(); break;
                case Tech.TechType.lumberCamp:
                    // The lumber camp objective counts two camps that are either under
                    // construction or open.
                    ObjectiveBuildBuildings camps = go.AddComponent<ObjectiveBuildBuildings>();
                    camps.buildingType = Building.Type.lumberCamp;
                    camps.intValue = 2;
                    camps.statuses = new List<Building.Status> { Building.Status.construction, Building.Status.open };
                    break;
                case Tech.TechType.liberateHouse:
                    go.AddComponent<ObjectiveLiberateHouses>().intValue = 1; break;
                case Tech.TechType.destroyHive:
                    go.AddComponent<ObjectiveDestroyHive>().intValue = 1; break;
                case Tech.TechType.killMother:
                    go.AddComponent<ObjectiveAttackMother>(); break;
                case Tech.TechType.detonateNuke:
                    go.AddComponent<ObjectiveDetonateNuke>(); break;
                case Tech.TechType.gameOver:
                    // dontAutocomplete is set only for the scenario's gameOver. The intro defeat
                    // below adds the same component without it.
                    go.AddComponent<ObjectiveGameOver>().dontAutocomplete = true; break;
                case Tech.TechType.spawnStomper:
                    // Placed as explained in Objective with a Point: pointX = City.x - 24 and
                    // pointZ = City.y + 12.
                    Objective<ObjectiveSpawnGiant>(go, (int)Giant.Type.stomper, 5, MapMaker.City + new Point(-24, 12)); break;
                case Tech.TechType.defeatStomper:
                    go.AddComponent<ObjectiveDefeatAllGiants>(); break;
                case Tech.TechType.thirdFloor:
                    go.AddComponent<ObjectiveThirdFloor>(); break;
                // A marketplace sends its people to a rally point, then on through a fitting
                // station, then along a chain of two.
                case Tech.TechType.rallyPoint:
                    go.AddComponent<ObjectiveRallyPointMarketplace>(); break;
                case Tech.TechType.fittingStation:
                    go.AddComponent<ObjectiveRallyPointMarketplaceToFitting>(); break;
                case Tech.TechType.chainRallyPoint:
                    // Two rally points in a chain.
                    go.AddComponent<ObjectiveRallyPoints>().intValue = 2; break;
                case Tech.TechType.longRoute:
                    go.AddComponent<ObjectiveNumOfLongRoutes>().intValue = 1; break;
                case Tech.TechType.navalRoutes:
                    // Uses the typed return of Objective<T> to set the building type on the same
                    // line.
                    Objective<ObjectiveNumOfLongRoutesFromBuildingType>(go, 1).buildingType = Building.Type.port; break;
                // Each age opens once enough objectives (and techs) are done.
                case Tech.TechType.enterStoneAge:
                case Tech.TechType.ironAge:
                case Tech.TechType.plasticAge:
                case Tech.TechType.electronicAge:
                case Tech.TechType.nuclearAge:
                case Tech.TechType.spaceAge:
                    // IndexOf always finds the type, because these case labels are exactly the six
                    // entries of the array.
                    int age = Array.IndexOf(new[] { Tech.TechType.enterStoneAge, Tech.TechType.ironAge, Tech.TechType.plasticAge, Tech.TechType.electronicAge, Tech.TechType.nuclearAge, Tech.TechType.spaceAge }, item.type);
                    // Required objective counts by age: stone age 10, iron 30, plastic 45,
                    // electronic 55, nuclear 62, space 72. For example, nuclearAge has index 4 and
                    // needs 62.
                    Objective<ObjectiveNumOfObjectives>(go, new[] { 10, 30, 45, 55, 62, 72 }[age]); break;
                // People: haulers with backpacks at work, a number of each kind and of each weapon,
                // the armour of their rank, and the ultimate warrior in elite armour with both guns
                // (a melee weapon would drop them, Unit.AddEquipment).
                case Tech.TechType.backpackUnits:
                    Objective<ObjectiveHaulers>(go, 4).matType = Mats.Type.backpack; break;
                case Tech.TechType.vetrans:
                    Objective<ObjectiveNumOfUnitsOfType>(go, 5).unitType = Unit.Type.veteran; break;
                case Tech.TechType.elites:
                    Objective<ObjectiveNumOfUnitsOfType>(go, 3).unitType = Unit.Type.elite; break;
                case Tech.TechType.meleeUnits:
                    Objective<ObjectiveNumOfEquipedUnits>(go, 5).matType = Mats.Type.woodenBat; break;
                case Tech.TechType.archers:
                    Objective<ObjectiveNumOfEquipedUnits>(go, 5).matType = Mats.Type.bow; break;
                case Tech.TechType.warhammer:
                case Tech.TechType.rifles:
                case Tech.TechType.shockBatons:
                case Tech.TechType.granadeLaunchers:
                    // The material is the tech's name with trailing s characters removed: rifles
                    // gives rifle, shockBatons gives shockBaton, and warhammer stays warhammer.
                    // Enum.Parse throws ArgumentException if no Mats.Type has that name, and
                    // TrimEnd removes every trailing s, not just one.
                    Objective<ObjectiveNumOfEquipedUnits>(go, 5).matType = (Mats.Type)Enum.Parse(typeof(Mats.Type), item.type.ToString().TrimEnd('s')); break;
                case Tech.TechType.veteranArmor:
                case Tech.TechType.eliteArmor:
                    // Veterans need 5 units in veteranArmor; elites need 3 in eliteArmor.
                    ObjectiveNumOfEquipedUnitsOfType armed = Objective<ObjectiveNumOfEquipedUnitsOfType>(go, item.type == Tech.TechType.veteranArmor ? 5 : 3);
                    armed.unitType = item.type == Tech.TechType.veteranArmor ? Unit.Type.veteran : Unit.Type.elite;
                    armed.matType = item.type == Tech.TechType.veteranArmor ? Mats.Type.veteranArmor : Mats.Type.eliteArmor;
                    break;
                case Tech.TechType.ultimateWarrior:
                    // One unit carrying all three items at once.
                    Objective<ObjectiveNumOfMultiEquipedUnits>(go, 1).equipment = new[] { Mats.Type.eliteArmor, Mats.Type.rifle, Mats.Type.granadeLauncher }; break;
                case Tech.TechType.militaryStoneAge:
                    Objective<ObjectiveMilitaryStrength>(go, 200); break;
                case Tech.TechType.offensiveStoneAge:
                    go.AddComponent<ObjectiveBugsKilled>().floatValue = 100; break;
                case Tech.TechType.employmentOffice:
                    Objective<ObjectiveNumOfWorkers>(go, 40); break;
                case Tech.TechType.agriculture:
                    Objective<ObjectiveNumOfWorkersInBuildingType>(go, 4).buildingType = Building.Type.farm; break;
                // Stores: quivers and scrap in stock, carts and trucks at work in depots.
                case Tech.TechType.arrows:
                    Objective<ObjectiveNumOfMats>(go, 20).matType = Mats.Type.quiver; break;
                case Tech.TechType.plasticScrap:
                case Tech.TechType.electronicScrap:
                case Tech.TechType.explosives:
                    // These names are used exactly as they are, with nothing trimmed, e.g.
                    // plasticScrap gives Mats.Type.plasticScrap.
                    Objective<ObjectiveNumOfMats>(go, 20).matType = (Mats.Type)Enum.Parse(typeof(Mats.Type), item.type.ToString()); break;
                case Tech.TechType.cartsInStorage:
                case Tech.TechType.trucksInStorage:
                    // Two workers in depots, carts for cartsInStorage and trucks for
                    // trucksInStorage.
                    ObjectiveNumOfWorkersOfTypeInBuildingType haul = Objective<ObjectiveNumOfWorkersOfTypeInBuildingType>(go, 2);
                    haul.buildingType = Building.Type.depot;
                    haul.unitType = item.type == Tech.TechType.cartsInStorage ? Unit.Type.cart : Unit.Type.truck;
                    break;
                case Tech.TechType.concreteWalls:
                    ObjectiveBuildBuildingsMultipleTypes walls = Objective<ObjectiveBuildBuildingsMultipleTypes>(go, 20);
                    // Twenty buildings in total across the three concrete types, counted only once
                    // open.
                    walls.buildingTypes = new List<Building.Type> { Building.Type.concreteWall, Building.Type.concreteGate, Building.Type.concreteTower };
                    walls.statuses = new List<Building.Status> { Building.Status.open };
                    break;
                case Tech.TechType.expand:
                    // Territory sizes of 30 for expand and 80 for expandContinent.
                    go.AddComponent<ObjectiveTeritorySize>().floatValue = 30; break;
                case Tech.TechType.expandContinent:
                    go.AddComponent<ObjectiveTeritorySize>().floatValue = 80; break;
                // Vehicles: one of each kind, driven carts, carts with supplies (one following the
                // troops, free of work), armed crews, and vehicles carried by others.
                case Tech.TechType.cart:
                case Tech.TechType.raft:
                case Tech.TechType.trucks:
                case Tech.TechType.barges:
                case Tech.TechType.tanks:
                case Tech.TechType.zeppelins:
                    // Trailing s characters are removed to get the unit type: trucks gives truck,
                    // zeppelins gives zeppelin, and cart and raft stay as they are. Enum.Parse
                    // throws if Unit.Type has no such name.
                    Objective<ObjectiveNumOfUnitsOfType>(go, 1).unitType = (Unit.Type)Enum.Parse(typeof(Unit.Type), item.type.ToString().TrimEnd('s')); break;
                case Tech.TechType.cartUnits:
                    Objective<ObjectiveNumOfVehiclesDrivers>(go, 2).unitType = Unit.Type.cart; break;
                case Tech.TechType.cartWithQuiver:
                case Tech.TechType.cartWithBandage:
                    // The quiver uses ObjectiveVehicleWithSupply and the bandage uses
                    // ObjectiveUnemployedVehicleWithSupply; both are held as TechObjective so the
                    // shared fields can be set once.
                    TechObjective supply = item.type == Tech.TechType.cartWithQuiver ? go.AddComponent<ObjectiveVehicleWithSupply>() : go.AddComponent<ObjectiveUnemployedVehicleWithSupply>();
                    supply.unitType = Unit.Type.cart;
                    supply.matType = item.type == Tech.TechType.cartWithQuiver ? Mats.Type.quiver : Mats.Type.bandage;
                    break;
                case Tech.TechType.passengersOverSea:
                    Objective<ObjectiveNumOfCrewinVehicle>(go, 4).unitType = Unit.Type.raft; break;
                case Tech.TechType.armedTruck:
                    go.AddComponent<ObjectiveRangedUnitsInVehicle>().unitType = Unit.Type.truck; break;
                case Tech.TechType.truckOnBarge:
                case Tech.TechType.tanksOnZeppelins:
                case Tech.TechType.nukeOnTruck:
                    ObjectiveNumOfCrewOfTypeInVehicleOfType carried = Objective<ObjectiveNumOfCrewOfTypeInVehicleOfType>(go, 1);
                    // The carrier and the carried, by tech: truckOnBarge is a barge carrying a
                    // truck, tanksOnZeppelins a zeppelin carrying a tank, and nukeOnTruck a truck
                    // carrying a nuke.
                    carried.unitType = item.type == Tech.TechType.truckOnBarge ? Unit.Type.barge : item.type == Tech.TechType.tanksOnZeppelins ? Unit.Type.zeppelin : Unit.Type.truck;
                    carried.crewType = item.type == Tech.TechType.truckOnBarge ? Unit.Type.truck : item.type == Tech.TechType.tanksOnZeppelins ? Unit.Type.tank : Unit.Type.nuke;
                    break;
                // The intro's scripted events, around the map's city.
                case Tech.TechType.introGetToBase:
                    // intValue 1 and floatValue 4 at City + (16, 0), the same point that
                    // introAttackCrawlers2 and introWallsBreached use.
                    Objective<ObjectiveNumOfUnitsAroundPoint>(go, 1, 4, MapMaker.City + new Point(16, 0)); break;
                case Tech.TechType.introAttackCrawlers1:
                    // Both values are 0; the only setting is the point, City + (12, 8).
                    Objective<ObjectiveBugAttack>(go, 0, 0, MapMaker.City + new Point(12, 8)); break;
                case Tech.TechType.introSpawnGiant:
                    Objective<ObjectiveSpawnGiant>(go, (int)Giant.Type.stomper, 5, MapMaker.City + new Point(-14, 6)); break;
                case Tech.TechType.introAmbushOnRoad:
                    // The crawler enum value goes in as intValue, with 10 at City + (10, -10), the
                    // point introAmbushOnRoadKill checks later.
                    Objective<ObjectiveSpawnBugs>(go, (int)Horde.EnemyType.crawler, 10, MapMaker.City + new Point(10, -10)); break;
                case Tech.TechType.introWin:
                    go.AddComponent<ObjectiveDefeatAllGiants>(); break;
                case Tech.TechType.introAmbushOnRoadKill:
                    // intValue 4 and floatValue 0.5 at the ambush point.
                    Objective<ObjectiveKillEnemies>(go, 4, 0.5f, MapMaker.City + new Point(10, -10)); break;
                case Tech.TechType.introAttackCrawlers2:
                    Objective<ObjectiveBugAttack>(go, 0, 0, MapMaker.City + new Point(16, 0)); break;
                case Tech.TechType.introWallsBreached:
                    // intValue 4 and floatValue 0 at the same point as introGetToBase.
                    Objective<ObjectiveEnemyAtPos>(go, 4, 0, MapMaker.City + new Point(16, 0)); break;
                // The first recruit of the intro's save (id 61, after the 60 housekeepers) gets away.
                case Tech.TechType.introEscape:
                    Objective<ObjectiveUnitIDatPos>(go, 61, 3, MapMaker.City + new Point(0, -20)); break;
                case Tech.TechType.introEscapeCutscene:
                    // introWinCutscene also plays cutscene 1, whose after-action is startGame.
                    go.AddComponent<ObjectivePlayCutscene>().intValue = 1; break;
                case Tech.TechType.introDefeat:
                    go.AddComponent<ObjectiveGameOver>(); break;
                case Tech.TechType.introWinCutscene:
                    go.AddComponent<ObjectivePlayCutscene>().intValue = 1; break;
                case Tech.TechType.introDefeatCutscene:
                    // Cutscene 2 ends in gameOver; cutscene 4 hands on to cutscene3.
                    go.AddComponent<ObjectivePlayCutscene>().intValue = 2; break;
                case Tech.TechType.cutsceneMotherDefeat:
                    go.AddComponent<ObjectivePlayCutscene>().intValue = 4; break;
            }
        }

        /// <summary>
        /// Adds T and sets intValue. The typed return lets callers set T's own fields on the same
        /// line.
        /// </summary>
        static T Objective<T>(GameObject go, int intValue) where T : TechObjective
        {
            T o = go.AddComponent<T>();
            o.intValue = intValue;
            return o;
        }

        /// <summary>
        /// Adds T through the two-argument overload, then sets floatValue and the point.
        /// </summary>
        static void Objective<T>(GameObject go, int intValue, float floatValue, Point point) where T : TechObjective
        {
            T o = Objective<T>(go, intValue);
            o.floatValue = floatValue;
            o.pointX = point.x;
            // Point's y goes into pointZ, so the map's second axis is the ground's z. For example,
            // City + (16, 0) stores pointX = City.x + 16 and pointZ = City.y.
            o.pointZ = point.y;
        }

        /// <summary>
        /// Copies references built by all the earlier steps, BuildGrid through BuildTech included,
        /// so it has to run after them.
        /// </summary>
        static void BuildGameManager()
        {
            gameManager = Add<GameManager>("GameManager", root.transform);
            gameManager.version = "example";
            gameManager.grid = grid;
            gameManager.orbital = orbital;
            // orbital.menuCamera is a GameObject; GetComponent fetches the MenuCamera that
            // BuildOrbital added to it.
            gameManager.menuCamera = orbital.menuCamera.GetComponent<MenuCamera>();
            gameManager.orbitalCamera = orbitalCamera;
            gameManager.ground = ground;
            gameManager.groundObject = groundObject;
            gameManager.groundPatch = ground.patch;
            gameManager.environs = ground.environs;
            gameManager.groundCamera = ground.groundCam;
            gameManager.construction = construction;
            gameManager.settingsMenu = settingsMenu;
            // The selected unit menu, cheats, info boxes and game time are fetched with
            // wiring.Shared<T>() because their Build code keeps them only in locals.
            gameManager.selectedUnitMenu = wiring.Shared<SelectedUnitMenu>();
            gameManager.tech = tech;
            gameManager.cheats = wiring.Shared<Cheats>();
            gameManager.help = help;
            gameManager.cutscenes = cutscenes;
            gameManager.infoBoxes = wiring.Shared<InfoBoxes>();
            gameManager.gameTime = wiring.Shared<GameTime>();
            // The version text is created under the UI root here, not in BuildUI.
            gameManager.versionText = Text("Version", ui.transform);
        }

        /// <summary>
        /// Needs settingsMenu from BuildUI.
        /// </summary>
        static void BuildSettings()
        {
            settings = Add<Settings>("Settings", root.transform);
            settings.settingsMenu = settingsMenu;
            // A two-way link: Settings knows its menu, and the menu knows its Settings.
            settingsMenu.settings = settings;
            // Three render pipeline assets, one for each graphic level index 0 to 2.
            settings.graphicLevels = new UnityEngine.Rendering.RenderPipelineAsset[3];
            for (int i = 0; i < 3; i++) settings.graphicLevels[i] = new UnityEngine.Rendering.RenderPipelineAsset();
        }

        /// <summary>Values that only make sense once every field holds something.</summary>
        static void AfterWiring()
        {
            OnlyStoresShowBoxes();
            SatUnitLooks();
        }
    }
}
