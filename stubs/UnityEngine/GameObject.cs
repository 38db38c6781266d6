// Stand-in for the Unity engine's GameObject: plain, runs the scripts, draws nothing.
namespace UnityEngine {
    public class GameObject : Object {
        public Transform transform { get; internal set; }
        public GameObject() : this("GameObject") { }
        public GameObject(string name) { this.name = name; }
    }
}
