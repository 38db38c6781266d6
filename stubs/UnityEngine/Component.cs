// Stand-in for the Unity engine's Component and Behaviour: plain, runs the scripts, draws nothing.
namespace UnityEngine {
    public class Component : Object {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>() {
            return gameObject.GetComponentInParent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public bool CompareTag(string tag) {
            return gameObject.CompareTag(tag);
        }
    }

    public class Behaviour : Component {
        bool enabled_ = true;

        /// <summary>Turning a script off calls its OnDisable and stops its Update; on again, OnEnable.</summary>
        public bool enabled {
            get { return enabled_; }
            set {
                if (enabled_ == value) {
                    return;
                }
                enabled_ = value;
                if (this is MonoBehaviour mb && gameObject != null && !destroyed && gameObject.activeInHierarchy) {
                    if (value) {
                        Engine.Activate(mb);
                    } else {
                        Engine.Deactivate(mb, false);
                    }
                }
            }
        }
    }
}
