// Stand-in for the Unity engine's UnityEngine.Object: plain, runs the scripts, draws nothing.
namespace UnityEngine {
    public class Object {
        public string name { get; set; }

        public static void Destroy(Object obj) { }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return original; }
    }

    public class ScriptableObject : Object { }
}
