// Stand-in for the Unity engine's Component and Behaviour: plain, runs the scripts, draws nothing.
namespace UnityEngine {
    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;

        public T GetComponent<T>() { return default; }
        public T GetComponentInParent<T>() { return default; }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return new T[0]; }
        public bool CompareTag(string tag) { return false; }
    }

    public class Behaviour : Component {
        public bool enabled { get; set; } = true;
    }
}
