// Stand-in for the Unity engine's player loop: plain, runs the scripts, draws nothing.
// A host builds the scene (new GameObject, AddComponent), then calls Engine.Frame or Engine.Run;
// tests start each scene with Engine.Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine {
    public static class Engine {
        /// <summary>The fixed step of FixedUpdate, in scaled seconds.</summary>
        public const float fixedDeltaTime = 0.02f;

        /// <summary>At most this much time is caught up in FixedUpdate steps in one frame, as in the engine.</summary>
        public const float maximumDeltaTime = 1f / 3f;

        /// <summary>Frames run since the last Reset.</summary>
        public static int frameCount { get; private set; }

        internal static double time;
        static double fixedTime;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static int nextOrder;
        static readonly SynchronizationContext context = new LoggingContext();

        /// <summary>Runs one frame: Start, FixedUpdate, Update, coroutines, LateUpdate, OnGUI, then destroys.</summary>
        public static void Frame(float deltaTime = 1f / 60f) {
            SynchronizationContext.SetSynchronizationContext(context);
            frameCount++;
            time += deltaTime;
            Time.deltaTime = deltaTime;
            Time.timeSinceLevelLoadAsDouble = time;

            RunStarts();
            fixedTime = Math.Max(fixedTime, time - maximumDeltaTime);
            while (fixedTime + fixedDeltaTime <= time) {
                fixedTime += fixedDeltaTime;
                Time.deltaTime = fixedDeltaTime;
                CallAll(m => m.fixedUpdate);
                RunStarts();
            }
            Time.deltaTime = deltaTime;
            CallAll(m => m.update);
            foreach (Coroutine co in coroutines.ToArray()) {
                if (co.Ready) {
                    co.Step();
                }
            }
            coroutines.RemoveAll(co => co.done);
            CallAll(m => m.lateUpdate);
            // OnGUI runs exactly once per frame here, whereas Unity calls it once per GUI event,
            // so usually several times in a frame, such as for layout and for repaint.
            CallAll(m => m.onGUI);
            DestroyPending();
            Input.EndFrame();
        }

        /// <summary>Runs frames one after another.</summary>
        public static void Run(int frames, float deltaTime = 1f / 60f) {
            for (int i = 0; i < frames; i++) {
                Frame(deltaTime);
            }
        }

        /// <summary>Destroys every object (OnDisable, OnDestroy) and clears what the stand-in keeps.</summary>
        public static void Reset() {
            foreach (GameObject go in objects.ToArray()) {
                if (!go.destroyed && go.transform.parent_ == null) {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            nextOrder = 0;
            frameCount = 0;
            time = fixedTime = 0;
            Time.deltaTime = 0;
            Time.timeSinceLevelLoadAsDouble = 0;
            Debug.Clear();
            Application.Clear();
            Screen.Clear();
            QualitySettings.renderPipeline = null;
            QualitySettings.vSyncCount = 1;
            RenderSettings.ambientLight = default;
        }

        static void RunStarts() {
            while (pendingStart.Count > 0) {
                List<MonoBehaviour> batch = pendingStart;
                pendingStart = new List<MonoBehaviour>();
                batch.Sort((a, b) => a.order.CompareTo(b.order));
                foreach (MonoBehaviour mb in batch) {
                    if (mb.started || mb.destroyed || !mb.live) {
                        continue;
                    }
                    mb.started = true;
                    Call(mb, mb.magic.start);
                }
            }
        }

        static void CallAll(Func<Magic, MethodInfo> which) {
            foreach (MonoBehaviour mb in behaviours.ToArray()) {
                MethodInfo m = which(mb.magic);
                if (m != null && mb.started && mb.live && !mb.destroyed) {
                    Call(mb, m);
                }
            }
        }

        static void Call(MonoBehaviour mb, MethodInfo m) {
            if (m == null) {
                return;
            }
            try {
                object result = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null);
                // Any message method that returns an IEnumerator is started as a coroutine here,
                // whereas Unity allows this for Start but not for Awake or Update.
                if (result is IEnumerator routine) {
                    mb.StartCoroutine(routine);
                }
            } catch (Exception e) {
                Debug.LogError(e.ToString());
            }
        }

        internal static void Register(GameObject go) {
            objects.Add(go);
        }

        internal static void Register(MonoBehaviour mb) {
            mb.order = nextOrder++;
            mb.magic = Magic.Of(mb.GetType());
            behaviours.Add(mb);
        }

        /// <summary>Registers a copied hierarchy, parents before children.</summary>
        internal static void RegisterHierarchy(GameObject root) {
            var all = new List<GameObject>();
            root.CollectHierarchy(all);
            foreach (GameObject go in all) {
                Register(go);
                foreach (Component c in go.components) {
                    if (c is MonoBehaviour mb) {
                        Register(mb);
                    }
                }
            }
        }

        internal static void AddCoroutine(Coroutine co) {
            coroutines.Add(co);
        }

        /// <summary>Awake (once) and, when enabled, OnEnable; Start is queued for the next frame.</summary>
        internal static void Activate(MonoBehaviour mb) {
            if (mb.destroyed) {
                return;
            }
            if (!mb.awoken) {
                mb.awoken = true;
                Call(mb, mb.magic.awake);
            }
            if (mb.enabled && !mb.live && !mb.destroyed && mb.gameObject.activeInHierarchy) {
                mb.live = true;
                Call(mb, mb.magic.onEnable);
                if (!mb.started) {
                    pendingStart.Add(mb);
                }
            }
        }

        /// <summary>OnDisable if the script was on; an object going inactive also stops its coroutines.</summary>
        internal static void Deactivate(MonoBehaviour mb, bool objectInactive) {
            if (objectInactive) {
                mb.StopAllCoroutines();
            }
            if (mb.live) {
                mb.live = false;
                Call(mb, mb.magic.onDisable);
            }
        }

        internal static void ActivateHierarchy(GameObject root) {
            var all = new List<GameObject>();
            root.CollectHierarchy(all);
            ApplyActivation(all, new bool[all.Count]);
        }

        /// <summary>Calls Awake/OnEnable or OnDisable on the objects whose activeInHierarchy changed.</summary>
        internal static void ApplyActivation(List<GameObject> all, bool[] before) {
            for (int i = 0; i < all.Count; i++) {
                GameObject go = all[i];
                bool now = go.activeInHierarchy;
                if (now == before[i] || go.destroyed) {
                    continue;
                }
                foreach (Component c in go.components.ToArray()) {
                    if (c is MonoBehaviour mb) {
                        if (now && go.activeInHierarchy) {
                            Activate(mb);
                        } else if (!now) {
                            Deactivate(mb, true);
                        }
                    }
                }
            }
        }

        internal static void QueueDestroy(Object obj) {
            pendingDestroy.Add(obj);
        }

        static void DestroyPending() {
            while (pendingDestroy.Count > 0) {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object obj in batch) {
                    if (obj is GameObject go) {
                        DestroyNow(go);
                    } else if (obj is Component c) {
                        DestroyComponent(c);
                    } else {
                        obj.destroyed = true;
                    }
                }
            }
            objects.RemoveAll(go => go.destroyed);
            behaviours.RemoveAll(mb => mb.destroyed);
        }

        static void DestroyNow(GameObject root) {
            if (root.destroyed) {
                return;
            }
            var all = new List<GameObject>();
            root.CollectHierarchy(all);
            foreach (GameObject go in all) {
                foreach (Component c in go.components.ToArray()) {
                    if (c is MonoBehaviour mb) {
                        Deactivate(mb, true);
                    }
                }
            }
            foreach (GameObject go in all) {
                foreach (Component c in go.components.ToArray()) {
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) {
                        Call(mb, mb.magic.onDestroy);
                    }
                    c.destroyed = true;
                }
                go.destroyed = true;
            }
            root.transform.AttachTo(null);
        }

        static void DestroyComponent(Component c) {
            if (c.destroyed || c.gameObject == null) {
                return;
            }
            if (c is Transform) {
                Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (c is MonoBehaviour mb) {
                Deactivate(mb, true);
                if (mb.awoken) {
                    Call(mb, mb.magic.onDestroy);
                }
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }
    }

    /// <summary>The engine's message methods of one script type, found by name (any access, base types too).</summary>
    /// <summary>
    /// What the engine's own synchronization context does for the scripts' async methods: an
    /// exception that escapes an async void method is logged and the game goes on (without one it
    /// would end the process). Continuations run on the thread pool.
    /// </summary>
    sealed class LoggingContext : SynchronizationContext {
        /// <summary>
        /// Continuations run on a thread-pool thread in this stub, whereas Unity's own context
        /// queues them to run on the main thread during its player loop.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) {
            ThreadPool.QueueUserWorkItem(_ => {
                try {
                    d(state);
                } catch (Exception e) {
                    Debug.LogError(e);
                }
            });
        }

        public override SynchronizationContext CreateCopy() {
            return this;
        }
    }

    sealed class Magic {
        static readonly Dictionary<Type, Magic> cache = new Dictionary<Type, Magic>();

        /// <summary>
        /// Only these nine messages are ever called in this stub, whereas Unity also sends others,
        /// such as collision, trigger and OnApplicationQuit messages.
        /// </summary>
        internal MethodInfo awake, onEnable, start, update, lateUpdate, fixedUpdate, onDisable, onDestroy, onGUI;

        internal static Magic Of(Type type) {
            lock (cache) {
                if (!cache.TryGetValue(type, out Magic magic)) {
                    magic = new Magic {
                        awake = Find(type, "Awake"),
                        onEnable = Find(type, "OnEnable"),
                        start = Find(type, "Start"),
                        update = Find(type, "Update"),
                        lateUpdate = Find(type, "LateUpdate"),
                        fixedUpdate = Find(type, "FixedUpdate"),
                        onDisable = Find(type, "OnDisable"),
                        onDestroy = Find(type, "OnDestroy"),
                        onGUI = Find(type, "OnGUI"),
                    };
                    cache[type] = magic;
                }
                return magic;
            }
        }

        static MethodInfo Find(Type type, string name) {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null && !m.IsAbstract && !m.ContainsGenericParameters) {
                    return m;
                }
            }
            return null;
        }
    }
}
