// Stand-in for the Unity engine's UnityEngine.Object, ScriptableObject and Instantiate/Destroy:
// plain, runs the scripts, draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        string name_;

        /// <summary>A component's name is its GameObject's, as in the engine.</summary>
        public string name {
            get { return this is Component c && c.gameObject != null ? c.gameObject.name_ : name_; }
            set {
                if (this is Component c && c.gameObject != null) {
                    c.gameObject.name_ = value;
                } else {
                    name_ = value;
                }
            }
        }

        // Set by Destroy (the object goes at the end of the frame) and once it is gone.
        [NonSerialized] internal bool destroyQueued;
        [NonSerialized] internal bool destroyed;

        /// <summary>Destroys a GameObject (with its children) or a component at the end of the frame.</summary>
        public static void Destroy(Object obj) {
            if (obj == null || obj.destroyQueued || obj.destroyed) {
                return;
            }
            obj.destroyQueued = true;
            Engine.QueueDestroy(obj);
        }

        /// <summary>
        /// Copies a GameObject (or the GameObject of a component) with its components and children under
        /// parent; returns the copy (or the copy's matching component).
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            if (original == null) {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) {
                // Assets (meshes, materials, scriptable objects): a field-for-field copy.
                Object copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                copy.destroyQueued = copy.destroyed = false;
                return (T)copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = Cloner.CloneHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            clone.transform.AttachTo(parent);
            Engine.RegisterHierarchy(clone);
            if (clone.activeInHierarchy) {
                Engine.ActivateHierarchy(clone);
            }
            return (T)map[original];
        }

        public override string ToString() {
            return name + " (" + GetType().FullName + ")";
        }
    }

    public class ScriptableObject : Object { }

    /// <summary>
    /// The copy behind Instantiate. The project's scripts are copied as the engine's serializer would:
    /// a new instance (field initializers run) takes the serialized fields of the original (public or
    /// [SerializeField], not [NonSerialized], of a serializable type); arrays and lists are copied, and
    /// references to objects of the copied hierarchy point to their copies. Other class instances are
    /// shared, not deep-copied as the engine would. The stand-in's own component types copy all their
    /// fields but the [NonSerialized] ones.
    /// </summary>
    static class Cloner {
        static readonly Assembly engineAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map) {
            var objects = new List<GameObject>();
            source.CollectHierarchy(objects);
            foreach (GameObject go in objects) {
                var copy = new GameObject(go.name, false);
                map[go] = copy;
                foreach (Component c in go.components) {
                    map[c] = (Component)Activator.CreateInstance(c.GetType(), true);
                }
            }
            foreach (GameObject go in objects) {
                var copy = (GameObject)map[go];
                copy.activeSelf = go.activeSelf;
                copy.tag = go.tag;
                foreach (Component c in go.components) {
                    var cc = (Component)map[c];
                    CopyFields(c, cc, map);
                    copy.components.Add(cc);
                }
                copy.transform = (Transform)map[go.transform];
            }
            foreach (GameObject go in objects) {
                var t = (Transform)map[go.transform];
                t.parent_ = go == source ? null : (Transform)map[go.transform.parent_];
                t.children = new List<Transform>();
                foreach (Transform child in go.transform.children) {
                    t.children.Add((Transform)map[child]);
                }
            }
            return (GameObject)map[source];
        }

        static FieldInfo[] Fields(Type type) {
            lock (fieldCache) {
                if (!fieldCache.TryGetValue(type, out FieldInfo[] fields)) {
                    var list = new List<FieldInfo>();
                    for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                            if (f.IsNotSerialized || f.IsInitOnly) {
                                continue;
                            }
                            bool engineField = t.Assembly == engineAssembly;
                            if (!engineField && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) {
                                continue;
                            }
                            if (!engineField && !Serializable(f.FieldType)) {
                                continue;
                            }
                            list.Add(f);
                        }
                    }
                    fields = list.ToArray();
                    fieldCache[type] = fields;
                }
                return fields;
            }
        }

        static bool Serializable(Type t) {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) {
                return true;
            }
            if (t.IsArray) {
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                return Serializable(t.GetGenericArguments()[0]);
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface) {
                return false;
            }
            return t.Assembly == engineAssembly || t.IsSerializable && !t.IsGenericType;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map) {
            foreach (FieldInfo f in Fields(from.GetType())) {
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map) {
            if (value == null) {
                return null;
            }
            if (value is Object obj) {
                return map.TryGetValue(obj, out object copy) ? copy : obj;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) {
                return value;
            }
            if (value is Array array) {
                var copy = (Array)array.Clone();
                Type element = t.GetElementType();
                if (element.IsValueType || element == typeof(string)) {
                    return copy;
                }
                for (int i = 0; i < copy.Length; i++) {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                var list = (IList)value;
                var copy = (IList)Activator.CreateInstance(t, list.Count);
                foreach (object item in list) {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            return value;
        }
    }
}
