// Stand-in for the Unity engine's static services (Time, Application, Input, Physics, Screen, Cursor,
// Debug, QualitySettings, RenderSettings): plain, runs the scripts, draws nothing. No devices: nothing is
// pressed but the keys a host holds (Input.heldKeys), the mouse rests at (0,0,0), and there are no colliders to hit.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Rendering;

namespace UnityEngine {
    public static class Time {
        /// <summary>The step of this frame (the fixed step inside FixedUpdate).</summary>
        public static float deltaTime { get; internal set; }

        public static float timeSinceLevelLoad => (float)timeSinceLevelLoadAsDouble;

        public static double timeSinceLevelLoadAsDouble { get; internal set; }
    }

    public static class Application {
        static string dataPathOverride;

        /// <summary>
        /// The game's Assets folder: "Assets" in the current folder, so its parent, where data/, save/ and
        /// Settings.cfg go, is the folder the program runs in. A host may set another (kept across Reset).
        /// </summary>
        public static string dataPath {
            get { return dataPathOverride ?? Path.Combine(Environment.CurrentDirectory, "Assets"); }
            set { dataPathOverride = value; }
        }

        public static bool isEditor => false;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>The last URL asked for; no browser opens.</summary>
        public static string lastOpenedURL { get; private set; }

        /// <summary>Set by Quit; the host decides what to do about it.</summary>
        public static bool quitRequested { get; private set; }

        public static void OpenURL(string url) {
            lastOpenedURL = url;
        }

        public static void Quit() {
            quitRequested = true;
        }

        internal static void Clear() {
            targetFrameRate = -1;
            lastOpenedURL = null;
            quitRequested = false;
        }
    }

    public static class Debug {
        static readonly List<string> errors_ = new List<string>();

        /// <summary>Every message logged with LogError since the last Reset (a test can assert none).</summary>
        public static IReadOnlyList<string> errors {
            get {
                lock (errors_) {
                    return errors_.ToArray();
                }
            }
        }

        public static void Log(object message) {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message) {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message) {
            lock (errors_) {
                errors_.Add(message?.ToString());
            }
            Console.Error.WriteLine("Error: " + message);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        internal static void Clear() {
            lock (errors_) {
                errors_.Clear();
            }
        }
    }

    public static class Input {
        /// <summary>Keys the host holds down (a test pressing one); none otherwise.</summary>
        public static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();

        public static bool anyKey => heldKeys.Count > 0;

        /// <summary>Where the host points the mouse, in screen pixels.</summary>
        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta => Vector2.zero;

        public static bool GetKey(KeyCode key) { return heldKeys.Contains(key); }

        /// <summary>Keys held at the end of the last frame: a key is down in the frame it is first held.</summary>
        static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();

        internal static void EndFrame() { heldLastFrame.Clear(); heldLastFrame.UnionWith(heldKeys); }

        public static bool GetKeyDown(KeyCode key) { return heldKeys.Contains(key) && !heldLastFrame.Contains(key); }

        public static bool GetKeyUp(KeyCode key) { return !heldKeys.Contains(key) && heldLastFrame.Contains(key); }

        /// <summary>Mouse buttons the host holds down; and those it presses or releases in this frame (it clears them after the frame).</summary>
        public static readonly HashSet<int> heldMouseButtons = new HashSet<int>();
        public static readonly HashSet<int> mouseButtonsDown = new HashSet<int>();
        public static readonly HashSet<int> mouseButtonsUp = new HashSet<int>();

        public static bool GetMouseButton(int button) { return heldMouseButtons.Contains(button); }

        public static bool GetMouseButtonDown(int button) { return mouseButtonsDown.Contains(button); }

        public static bool GetMouseButtonUp(int button) { return mouseButtonsUp.Contains(button); }
    }

    // The engine's key numbers.
    public enum KeyCode {
        Tab = 9, Escape = 27, Space = 32,
        Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        A = 97, C = 99, D = 100, E = 101, F = 102, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, W = 119,
        KeypadMinus = 269, KeypadPlus = 270,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }

    public static class Physics {
        const int DefaultRaycastLayers = -5;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
            hitInfo = default;
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
            hitInfo = default;
            return false;
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) {
            return new RaycastHit[0];
        }
    }

    public struct RaycastHit {
        Collider collider_;
        Vector3 point_;
        Vector2 textureCoord_;

        public Collider collider => collider_;

        public Vector3 point => point_;

        public Vector2 textureCoord => textureCoord_;

        public Transform transform => collider_ == null ? null : collider_.transform;
    }

    public struct LayerMask {
        int mask;

        public static implicit operator int(LayerMask mask) {
            return mask.mask;
        }
    }

    public struct Resolution {
        public int width { get; set; }

        public int height { get; set; }

        public override string ToString() {
            return width + " x " + height;
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, Windowed = 3 }

    public static class Screen {
        static int width_, height_;

        static Screen() {
            Clear();
        }

        public static int width => width_;

        public static int height => height_;

        public static bool fullScreen { get; set; }

        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };

        public static Resolution[] resolutions => new[] { currentResolution };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) {
            width_ = width;
            height_ = height;
            fullScreen = fullscreenMode != FullScreenMode.Windowed;
        }

        internal static void Clear() {
            width_ = 1920;
            height_ = 1080;
            fullScreen = true;
        }
    }

    public enum CursorMode { Auto = 0 }

    public static class Cursor {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class QualitySettings {
        public static RenderPipelineAsset renderPipeline { get; set; }

        public static int vSyncCount { get; set; } = 1;
    }

    public static class RenderSettings {
        public static Color ambientLight { get; set; }
    }
}
