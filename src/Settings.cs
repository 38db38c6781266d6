/*
 * Holds the player's options and answers input queries. Awake gathers the selectable screen
 * resolutions, Start loads GameSettings from an XML file or builds defaults and then has the
 * settings menu show, apply and localize them, and Save writes the same object back. The static
 * helpers report which mouse buttons or keys are down; ShiftPressed instead reads a flag that
 * Update refreshes each frame, so it depends on instance having been set in Awake. GameSettings
 * also offers string-keyed access to its properties through reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

namespace Brinetor
{
    public class Settings : MonoBehaviour
    {
        public GameSettings gameSettings;

        /// <summary>
        /// The three lists are parallel: entry i of X, Y and the label string describe the same
        /// resolution.
        /// </summary>
        public List<int> resPointListX = new List<int>();
        public List<int> resPointListY = new List<int>();
        public List<string> resStringList = new List<string>();

        public static Settings instance;

        public SettingsMenu settingsMenu;

        public RenderPipelineAsset[] graphicLevels; //filled in Editor

        private bool _shiftPressed;

        private void Awake()
        {
            instance = this;

            foreach (Resolution res in Screen.resolutions)
            {
                // Only widths of at least 1024 are offered, and the Contains check keeps just the
                // first resolution seen for each width; if 1920x1080 comes before 1920x1200, only
                // 1920x1080 is listed.
                if (res.width >= 1024)
                {
                    if (!resPointListX.Contains(res.width))
                    {
                        resPointListX.Add(res.width);
                        resPointListY.Add(res.height);

                        resStringList.Add(res.width.ToString() + " X " + res.height.ToString());
                    }
                }
            }
        }

        private void Start()
        {
            // Load runs first so gameSettings holds the file's values or the defaults before the
            // menu calls run.
            Load();
            settingsMenu.Show();
            settingsMenu.Apply();
            settingsMenu.LanguageChanged();
        }

        public void Save()
        {
            // serializer
            XmlSerializer serializer = new XmlSerializer(typeof(GameSettings));
            // The file name is appended directly to SettingsPath(), so that path must end with a
            // separator. FileMode.Create overwrites any earlier file, and XmlSerializer writes
            // public fields as well as read/write properties, so introFinished is saved too.
            using (FileStream stream = new FileStream(PathsAndDirs.SettingsPath() + "Settings.cfg", FileMode.Create))
            {
                serializer.Serialize(stream, gameSettings);
                stream.Close();
            }
        }

        public void Load()
        {
            string path = PathsAndDirs.SettingsPath() + "Settings.cfg";
            if (File.Exists(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GameSettings));
                using (FileStream stream = new FileStream(path, FileMode.Open))
                {
                    // XmlSerializer runs the GameSettings constructor first, so members missing
                    // from an older file keep their defaults. Malformed XML throws out of Load,
                    // and the as cast yields null if the result is not a GameSettings.
                    gameSettings = serializer.Deserialize(stream) as GameSettings;
                    stream.Close();
                }
            }
            else
            {
                // No file yet, as on first launch: start from the constructor's defaults. Nothing
                // is written until Save is called.
                gameSettings = new GameSettings();
            }
        }

        //ret true if keys for moving ground camera are just pressed
        public static bool MouseMoveKeyDown()
        {
            // In Unity's numbering, button 2 is the middle mouse button; Left Alt works as an
            // alternative to it.
            if (Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.LeftAlt) || Input.GetKeyDown(KeyCode.LeftAlt))
            {
                return true;
            }
            else
                return false;
        }

        public static bool MouseMoveKeyUp()
        {
            // True only on the frame the middle button or Left Alt is released.
            if (Input.GetMouseButtonUp(2) || Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.LeftAlt))
            {
                return true;
            }
            else
                return false;
        }

        public static bool MouseMoveKeyPressed()
        {
            // True on every frame either input is held, from the Down frame through to the Up
            // frame.
            if (Input.GetMouseButton(2) || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.LeftAlt))
            {
                return true;
            }
            else
                return false;
        }

        public static bool MouseCommandKeyDown()
        {
            // The right mouse button (1) is the command button; the Up and Pressed variants follow
            // the same down, up and held pattern.
            return Input.GetMouseButtonDown(1);
        }

        public static bool MouseCommandKeyUp()
        {
            return Input.GetMouseButtonUp(1);
        }

        public static bool MouseCommandKeyPressed()
        {
            return Input.GetMouseButton(1);
        }

        public static bool MouseSelectKeyDown()
        {
            // The left mouse button (0) is the select button.
            return Input.GetMouseButtonDown(0);
        }

        public static bool MouseSelectKeyUp()
        {
            return Input.GetMouseButtonUp(0);
        }

        public static bool MouseSelectKeyPressed()
        {
            return Input.GetMouseButton(0);
        }


        private void Update()
        {
            // Cached once per frame so ShiftPressed need not query Input; either Shift key counts.
            _shiftPressed = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        }

        public static bool ShiftPressed()
        {
            // Returns the value from this component's latest Update, so scripts that run before
            // Settings in a frame see the previous frame's state. It throws if no Settings has run
            // Awake.
            return instance._shiftPressed;
        }

        [System.Serializable]
        public class GameSettings
        {
            public float groundZoomSpeed { get; set; }
            public float groundTurnSpeed { get; set; }
            public bool invertZoom { get; set; }
            public bool zoomToCursor { get; set; }
            public float WSADspeed { get; set; }

            public bool showControlsHint { get; set; }

            public KeyCode keyUp { get; set; }
            public KeyCode keyDown { get; set; }
            public KeyCode keyLeft { get; set; }
            public KeyCode keyRight { get; set; }
            public KeyCode keyPause { get; set; }
            public KeyCode keySpeedUp { get; set; }
            public KeyCode keySpeedDown { get; set; }
            public KeyCode keyRotateLeft { get; set; }
            public KeyCode keyRotateRight { get; set; }

            public KeyCode keyInfoBoxes { get; set; }
            public KeyCode keyRoutes { get; set; }
            public KeyCode keyHealthbars { get; set; }
            public KeyCode keyTech { get; set; }
            public KeyCode keyCities { get; set; }
            public KeyCode keyWounded { get; set; }
            public KeyCode keyNonMilitary { get; set; }
            public KeyCode keyMilitary { get; set; }
            public KeyCode keyMelee { get; set; }
            public KeyCode keyRanged { get; set; }
            public KeyCode keyNoAmmo { get; set; }
            public KeyCode keyNoSupplies { get; set; }

            public float masterVolume { get; set; }
            public float musicVolume { get; set; }
            public float soundEffectVolume { get; set; }

            public int fullscreenX { get; set; }
            public int graphicsDetail { get; set; }
            public int screenResolutionX { get; set; }
            public int screenResolutionY { get; set; }
            public bool vsync { get; set; }

            public int language { get; set; }
            public int difficulty { get; set; }
            /// <summary>
            /// A public field rather than a property: it is still serialized, but the string
            /// indexer cannot reach it because GetProperty finds only properties.
            /// </summary>
            public bool introFinished;
            public float brightness { get; set; }
            public int autosave { get; set; }

            public bool edgeScroll { get; set; }
            public float zoomSpeed { get; set; }
            public KeyCode keyNoPassengers { get; set; }


            public GameSettings()
            {
                //defaults
                groundZoomSpeed = 5;
                groundTurnSpeed = 360;
                invertZoom = false;
                zoomToCursor = true;
                WSADspeed = 1;
                showControlsHint = true;

                keyUp = KeyCode.W;
                keyDown = KeyCode.S;
                keyLeft = KeyCode.A;
                keyRight = KeyCode.D;
                keyPause = KeyCode.Space;
                keySpeedUp = KeyCode.KeypadPlus;
                keySpeedDown = KeyCode.KeypadMinus;
                keyRotateLeft = KeyCode.Q;
                keyRotateRight = KeyCode.E;

                keyInfoBoxes = KeyCode.R;
                keyRoutes = KeyCode.F;
                keyHealthbars = KeyCode.U;
                keyTech = KeyCode.T;
                keyCities = KeyCode.C;
                keyWounded = KeyCode.F1;
                keyNonMilitary = KeyCode.F2;
                keyMilitary = KeyCode.F3;
                keyMelee = KeyCode.F4;
                keyRanged = KeyCode.F5;
                keyNoAmmo = KeyCode.F6;
                keyNoSupplies = KeyCode.F7;
                keyNoPassengers = KeyCode.F8;

                masterVolume = 0;
                musicVolume = -10;
                soundEffectVolume = 0;

                fullscreenX = 0;
                graphicsDetail = 1;

                //IMPORTANT : this is Editor resolution, on first run players window is not yet in fullscreen
                //this is why we start from it
                screenResolutionX = Screen.width;
                screenResolutionY = Screen.height;
                vsync = true;

                language = 0;
                difficulty = 1;

                brightness = 0;
                autosave = 2;
                edgeScroll = true;
                introFinished = false;
                zoomSpeed = 20f;
            }

            /// <summary>
            /// Looks a property up by its exact, case-sensitive name; for example, this["vsync"]
            /// returns a boxed bool. An unknown name prints a message, then returns null on get or
            /// does nothing on set. A value of the wrong type, such as an int for vsync, makes
            /// SetValue throw.
            /// </summary>
            public object this[string propertyName]
            {
                get
                {
                    if (this.GetType().GetProperty(propertyName) == null)
                    {
                        MonoBehaviour.print("No such property setting name " + propertyName);
                        return null;
                    }
                    return this.GetType().GetProperty(propertyName).GetValue(this, null);
                }
                set
                {
                    if (this.GetType().GetProperty(propertyName) == null)
                    {
                        MonoBehaviour.print("No such property setting name " + propertyName);
                        return;
                    }
                    this.GetType().GetProperty(propertyName).SetValue(this, value, null);
                }
            }
        }
    }
}
