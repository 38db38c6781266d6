using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// What a saved scene gives every script before Awake: each serialized field holds something.
    /// Arrays and lists come empty, strings empty, [Serializable] classes new, and each reference to
    /// an object or asset points at a blank one (an empty GameObject, a component on one, an empty
    /// Mesh, Material, Sprite, clip ...). References to a scene singleton (a script type with a
    /// static 'instance', or one registered with Share) point at that one. Fields the scene set
    /// itself are left as they are.
    /// </summary>
    public class Wiring
    {
        readonly Dictionary<Type, Component> shared = new Dictionary<Type, Component>();
        readonly HashSet<object> filled = new HashSet<object>(ReferenceEqualityComparer.Instance);
        readonly Queue<Component> pending = new Queue<Component>();
        readonly Transform prefabs;

        readonly HashSet<string> left = new HashSet<string>();

        /// <summary>This field stays empty: the script sets it at run time.</summary>
        public void Leave(Type type, string field)
        {
            left.Add(type.FullName + "." + field);
        }

        public Wiring(Transform prefabs)
        {
            this.prefabs = prefabs;
        }

        /// <summary>Fields of this type get this object instead of a blank one.</summary>
        public void Share(Component component)
        {
            shared[component.GetType()] = component;
        }

        public T Shared<T>() where T : Component
        {
            return shared.TryGetValue(typeof(T), out Component c) ? (T)c : null;
        }

        /// <summary>Fills the scripts on root and under it, and the blanks made on the way.</summary>
        public void Fill(GameObject root)
        {
            foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                pending.Enqueue(mb);
            }
            while (pending.Count > 0)
            {
                Component c = pending.Dequeue();
                if (filled.Add(c))
                {
                    FillObject(c, c.transform, 0);
                }
            }
        }

        static bool IsGameScript(Type t)
        {
            return t.Assembly == typeof(Brinetor.GameManager).Assembly;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    yield return f;
                }
            }
        }

        void FillObject(object obj, Transform owner, int depth)
        {
            if (!IsGameScript(obj.GetType())) return;
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                object value = f.GetValue(obj);
                if (value != null && !(value is UnityEngine.Object uo && uo == null)) continue;
                if (left.Contains(f.DeclaringType.FullName + "." + f.Name) || left.Contains(obj.GetType().FullName + "." + f.Name)) continue;
                object blank = Blank(f.FieldType, f.Name, owner, depth);
                if (blank != null) f.SetValue(obj, blank);
            }
        }

        object Blank(Type type, string name, Transform owner, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type == typeof(GameObject))
            {
                bool isPrefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
                GameObject go = new GameObject(name);
                go.transform.SetParent(isPrefab ? prefabs : owner, false);
                return go;
            }
            if (type == typeof(Transform))
            {
                GameObject go = new GameObject(name);
                go.transform.SetParent(owner, false);
                return go.transform;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                if (shared.TryGetValue(type, out Component s)) return s;
                // A script on this object or above it stands for itself (and ends cycles of blanks);
                // a rect is a UI part of its own, like a GameObject field.
                for (Transform t = owner; t != null && type != typeof(RectTransform); t = t.parent)
                {
                    Component up = Scene.GetComponent(t.gameObject, type);
                    if (up != null) return up;
                }
                bool singleton = type.GetField("instance", BindingFlags.Public | BindingFlags.Static) != null;
                GameObject go = new GameObject(name);
                go.transform.SetParent(owner, false);
                Component c = type == typeof(RectTransform) ? go.AddComponent<RectTransform>() : Scene.AddComponent(go, type);
                if (type == typeof(Brinetor.ObjectPool))
                {
                    ((Brinetor.ObjectPool)c).prefabs = new GameObject[] { Scene.PoolablePrefab(name + "Item") };
                }
                if (singleton) shared[type] = c;
                if (c is MonoBehaviour) pending.Enqueue(c);
                return c;
            }
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                                if (type.GetConstructor(Type.EmptyTypes) == null) return null;
                return Activator.CreateInstance(type);
            }
            // Plain [Serializable] classes are created, as the engine's serializer does.
            if (depth < 4 && type.IsClass && !type.IsAbstract && type.IsSerializable && IsGameScript(type)
                && type != typeof(Brinetor.Point) && type != typeof(Brinetor.AreaPoint)
                && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object o = Activator.CreateInstance(type);
                FillObject(o, owner, depth + 1);
                return o;
            }
            if (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }
    }
}
