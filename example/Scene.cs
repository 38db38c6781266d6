using System;
using System.Collections.Generic;
using System.IO;
using Brinetor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Grid = Brinetor.Grid;
using Environment = Brinetor.Environment;
using Slider = Brinetor.Slider;

namespace Example
{
    /// <summary>
    /// The engine's part of starting the game: the scene that Unity would load (game objects, their
    /// scripts, and the data that lives on prefabs), then the player's clicks. Build makes a fresh
    /// scene each call (after Engine.Reset), so tests can call it again.
    /// </summary>
    public static partial class Scene
    {
        public static GameObject root;
        public static Transform prefabs;
        static Wiring wiring;

        // What tests and the program reach.
        public static GameManager gameManager;
        public static SimManager simManager;
        public static LoadSave loadSave;
        public static Settings settings;
        public static UI ui;
        public static StartGameSelection startGameSelection;
        public static StartGameMenu startGameMenu;
        public static NewGameIntroSkip newGameIntroSkip;
        public static MenuSaveGame menuSaveGame;
        public static MenuLoadGame menuLoadGame;
        public static TimeMenu timeMenu;
        public static Tech tech;

        /// <summary>Lines the stand-in's Debug.LogError printed are counted by the program.</summary>
        public static int frames;

        /// <summary>
        /// Creates every object of the scene, under a root that is inactive while it is put
        /// together, then wakes it (Awake, OnEnable) and runs the first frame (Start). The demo
        /// build's scene has GameManager.isDemo set; the full game's has not.
        /// </summary>
        public static void Build(bool demo = false)
        {
            Engine.Reset();
            frames = 0;
            // The host's mouse rests in the middle of the screen until a job moves it.
            Input.mousePosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);

            // The project's locales (Localization settings): English.
            var locales = UnityEngine.Localization.Settings.LocalizationSettings.AvailableLocales.Locales;
            if (locales.Count == 0)
            {
                locales.Add(new UnityEngine.Localization.Locale { Identifier = new UnityEngine.Localization.LocaleIdentifier("en"), LocaleName = "English" });
            }
            // The project's string table: English texts of the keys the code formats.
            if (strings == null)
            {
                strings = new UnityEngine.Localization.Tables.StringTable { LocaleIdentifier = new UnityEngine.Localization.LocaleIdentifier("en") };
                // Stats.Show: bugs killed (all, per type), giants killed (all, per type), hives, shots.
                Entry("TXT_stats", "Bugs killed: {0} (crawlers {1}, spitters {2}, bugmines {3})\nGiants killed: {4} (stompers {5}, floaters {6}, spiders {7})\n"
                    + "Hives destroyed: {8}\nArrows shot: {9}\nBullets shot: {10}\nGrenades shot: {11}");
                // Time played, units born and lost, vehicles made and lost, buildings built and lost, houses liberated.
                Entry("TXT_stats2", "Time played: {0}\nUnits born: {1}\nUnits lost: {2}\nVehicles made: {3}\nVehicles lost: {4}\n"
                    + "Buildings built: {5}\nBuildings lost: {6}\nHouses liberated: {7}");
                // The project's one table collection, which Localize.Translate reads.
                UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.AddTable(null, strings);
            }

            GameObject prefabHolder = new GameObject("Prefabs");
            prefabHolder.SetActive(false);
            prefabs = prefabHolder.transform;

            root = new GameObject("Scene");
            root.SetActive(false);
            wiring = new Wiring(prefabs);
            // Links the scripts make at run time: empty in the saved scene.
            wiring.Leave(typeof(BuildingObject), "infoBox");
            foreach (string f in new[] { "firstFloor", "secondFloor", "thirdFloor", "ruinedTent" }) wiring.Leave(typeof(HouseObject), f);
            // A unit model takes its gear from the equipment pools as the unit gets it, and the box
            // it carries from the material boxes.
            foreach (string f in new[] { "backpack", "weaponMelee", "weaponRanged" }) wiring.Leave(typeof(UnitObject), f);
            wiring.Leave(typeof(UnitObjectMove), "box");

            // Creation order is the order Start runs in. Data and managers whose Start sets an
            // instance come before GameManager, whose Start runs DoInitiations; Settings after it,
            // since its Start shows the settings menu that DoInitiations fills.
            BuildData(); Trace("BuildData();");
            BuildSystems(); Trace("BuildSystems();");
            BuildGrid(); Trace("BuildGrid();");
            BuildOrbital(); Trace("BuildOrbital();");
            BuildGround(); Trace("BuildGround();");
            BuildUI(); Trace("BuildUI();");
            BuildTech(); Trace("BuildTech();");
            BuildGameManager(); Trace("BuildGameManager();");
            gameManager.isDemo = demo;
            BuildSettings(); Trace("BuildSettings();");

            wiring.Fill(root); Trace("wiring.Fill(root);");
            wiring.Fill(prefabHolder); Trace("wiring.Fill(prefabHolder);");
            AfterWiring(); Trace("AfterWiring();");

            root.SetActive(true);
            Frame();
        }

        static UnityEngine.Localization.Tables.StringTable strings;

        static void Entry(string key, string text)
        {
            strings.AddEntry(strings.SharedData.AddKey(key).Id, text);
        }

        static void Trace(string step)
        {
            if (System.Environment.GetEnvironmentVariable("SCENE_TRACE") != null) Console.WriteLine("scene: " + step);
        }

        /// <summary>One frame of the stand-in's loop.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Engine.Frame(deltaTime);
            frames++;
        }

        // ---------------------------------------------------------------- helpers

        public static GameObject Go(string name, Transform parent, bool active = true)
        {
            GameObject go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            if (!active) go.SetActive(false);
            return go;
        }

        /// <summary>A new object holding one component; game scripts are shared with fields of their type.</summary>
        public static T Add<T>(string name, Transform parent, bool active = true) where T : Component
        {
            GameObject go = Go(name, parent, active);
            T c = go.AddComponent<T>();
            if (c is MonoBehaviour && typeof(T).Assembly == typeof(GameManager).Assembly) wiring.Share(c);
            return c;
        }

        /// <summary>Another component on an existing object, shared like Add.</summary>
        public static T On<T>(GameObject go) where T : Component
        {
            T c = go.AddComponent<T>();
            if (c is MonoBehaviour && typeof(T).Assembly == typeof(GameManager).Assembly) wiring.Share(c);
            return c;
        }

        /// <summary>A component on a new object that is not shared (one of several of its type).</summary>
        public static T One<T>(string name, Transform parent, bool active = true) where T : Component
        {
            GameObject go = Go(name, parent, active);
            return go.AddComponent<T>();
        }

        public static T[] Many<T>(int count, string name, Transform parent) where T : Component
        {
            T[] items = new T[count];
            for (int i = 0; i < count; i++) items[i] = One<T>(name + i, parent);
            return items;
        }

        public static GameObject[] Gos(int count, string name, Transform parent)
        {
            GameObject[] items = new GameObject[count];
            for (int i = 0; i < count; i++) items[i] = Go(name + i, parent);
            return items;
        }

        public static int Count<TEnum>() where TEnum : struct, Enum
        {
            return Enum.GetValues(typeof(TEnum)).Length;
        }

        /// <summary>A prefab (an object outside the live scene) holding the given components.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            GameObject go = Go(name, prefabs);
            bool poolable = Array.Exists(components, t => t != typeof(PoolableObject) && typeof(IPoolable).IsAssignableFrom(t));
            foreach (Type t in components)
            {
                // A script that is poolable itself answers the pool; PoolableObject is for the rest.
                if (t == typeof(PoolableObject) && poolable) continue;
                AddComponent(go, t);
            }
            return go;
        }

        /// <summary>A prefab that an ObjectPool can hand out (it carries an IPoolable).</summary>
        public static GameObject PoolablePrefab(string name)
        {
            return Prefab(name, typeof(PoolableObject));
        }

        public static ObjectPool Pool(string name, Transform parent, GameObject prefab)
        {
            ObjectPool pool = One<ObjectPool>(name, parent);
            pool.prefabs = new GameObject[] { prefab };
            return pool;
        }

        public static ObjectPool Pool(string name, Transform parent)
        {
            return Pool(name, parent, PoolablePrefab(name + "Item"));
        }

        /// <summary>AddComponent with a type known at run time.</summary>
        public static Component AddComponent(GameObject go, Type type)
        {
            return (Component)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(go, null);
        }

        public static Component GetComponent(GameObject go, Type type)
        {
            return (Component)typeof(GameObject).GetMethod("GetComponent", Type.EmptyTypes).MakeGenericMethod(type).Invoke(go, null);
        }

        public static Sprite Sprite() { return new Sprite(); }
        public static Sprite[] Sprites(int n) { Sprite[] s = new Sprite[n]; for (int i = 0; i < n; i++) s[i] = new Sprite(); return s; }
        public static Material[] Materials(int n) { Material[] s = new Material[n]; for (int i = 0; i < n; i++) s[i] = new Material(); return s; }
        public static Mesh[] Meshes(int n) { Mesh[] s = new Mesh[n]; for (int i = 0; i < n; i++) s[i] = new Mesh(); return s; }

        public static TextMeshProUGUI Text(string name, Transform parent)
        {
            return One<TextMeshProUGUI>(name, parent);
        }

        public static TextMeshProUGUI[] Texts(int n, string name, Transform parent)
        {
            return Many<TextMeshProUGUI>(n, name, parent);
        }
    }
}
