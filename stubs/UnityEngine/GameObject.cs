// Stand-in for the Unity engine's GameObject: plain, runs the scripts, draws nothing.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    /// <summary>
    /// Only Cube exists in this stub, whereas Unity's enum also has Sphere, Capsule, Cylinder,
    /// Plane and Quad, with Cube at the same value 3.
    /// </summary>
    public enum PrimitiveType { Cube = 3 }

    public class GameObject : Object {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] Transform transform_;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        /// <summary>Named components are added after the Transform; a RectTransform among them replaces it.</summary>
        public GameObject(string name, params Type[] components) : this(name, true) {
            foreach (Type type in components) {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool withTransform) {
            this.name = name;
            if (withTransform) {
                var t = new Transform();
                t.gameObject = this;
                transform_ = t;
                components.Add(t);
                Engine.Register(this);
            }
        }

        public Transform transform {
            get { return transform_; }
            internal set { transform_ = value; }
        }

        public GameObject gameObject => this;

        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get; internal set; } = true;

        [NonSerialized] bool activeInHierarchy_ = true;

        public bool activeInHierarchy => activeInHierarchy_;

        /// <summary>Recomputes activeInHierarchy for this object and its descendants.</summary>
        internal void RefreshActive() {
            Transform parent = transform_?.parent_;
            activeInHierarchy_ = activeSelf && (parent == null || parent.gameObject.activeInHierarchy_);
            if (transform_ != null) {
                foreach (Transform child in transform_.children) {
                    child.gameObject.RefreshActive();
                }
            }
        }

        public bool CompareTag(string tag) {
            return this.tag == tag;
        }

        public void SetActive(bool value) {
            if (activeSelf == value) {
                return;
            }
            var objects = new List<GameObject>();
            CollectHierarchy(objects);
            var before = new bool[objects.Count];
            for (int i = 0; i < objects.Count; i++) {
                before[i] = objects[i].activeInHierarchy;
            }
            activeSelf = value;
            RefreshActive();
            Engine.ApplyActivation(objects, before);
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type) {
            if (typeof(Transform).IsAssignableFrom(type)) {
                if (type == typeof(RectTransform) && !(transform_ is RectTransform)) {
                    // The engine swaps a plain Transform for a RectTransform, keeping place and children.
                    var rt = new RectTransform();
                    rt.gameObject = this;
                    rt.TakeOver(transform_);
                    components[components.IndexOf(transform_)] = rt;
                    transform_ = rt;
                    return rt;
                }
                return transform_;
            }
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true)) {
                if (GetComponent(require.type) == null) {
                    AddComponent(require.type);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) {
                Engine.Register(mb);
                if (activeInHierarchy) {
                    Engine.Activate(mb);
                }
            }
            return c;
        }

        internal Component GetComponent(Type type) {
            foreach (Component c in components) {
                if (type.IsInstanceOfType(c) && !c.destroyed) {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>() {
            foreach (Component c in components) {
                if (c is T t && !c.destroyed) {
                    return t;
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            var found = new List<T>();
            CollectComponents(found, includeInactive, activeInHierarchy);
            return found.ToArray();
        }

        void CollectComponents<T>(List<T> found, bool includeInactive, bool active) {
            if (!active && !includeInactive) {
                return;
            }
            foreach (Component c in components) {
                if (c is T t && !c.destroyed) {
                    found.Add(t);
                }
            }
            foreach (Transform child in transform_.children) {
                GameObject go = child.gameObject;
                go.CollectComponents(found, includeInactive, active && go.activeSelf);
            }
        }

        internal T GetComponentInParent<T>() {
            for (Transform t = transform_; t != null; t = t.parent_) {
                if (t.gameObject.activeInHierarchy || t == transform_) {
                    T found = t.gameObject.GetComponent<T>();
                    if (found != null) {
                        return found;
                    }
                }
            }
            return default;
        }

        /// <summary>This object and every descendant, parents before their children.</summary>
        internal void CollectHierarchy(List<GameObject> into) {
            into.Add(this);
            foreach (Transform child in transform_.children) {
                child.gameObject.CollectHierarchy(into);
            }
        }

        /// <summary>A cube with a mesh, a renderer and a box collider, as the engine makes it.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type) {
            // The mesh is a new, empty Mesh in this stub, whereas Unity assigns its built-in cube
            // mesh and a default material.
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().mesh = new Mesh();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            return go;
        }
    }
}
