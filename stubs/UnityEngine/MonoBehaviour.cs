// Stand-in for the Unity engine's MonoBehaviour and coroutines: plain, runs the scripts, draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class MonoBehaviour : Behaviour {
        // Where the script is in its lifecycle; Engine drives these.
        [NonSerialized] internal int order;
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool live;     // OnEnable called and no OnDisable since
        [NonSerialized] internal bool started;
        [NonSerialized] internal Magic magic;
        [NonSerialized] internal List<Coroutine> coroutines;

        /// <summary>
        /// Runs the routine at once up to its first yield, then on in each frame after Update. As in the
        /// engine, a script whose GameObject is inactive cannot start one.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) {
            if (routine == null) {
                throw new NullReferenceException("routine is null");
            }
            if (destroyed || !gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines ??= new List<Coroutine>();
            coroutines.Add(co);
            Engine.AddCoroutine(co);
            co.Step();
            return co;
        }

        public void StopAllCoroutines() {
            if (coroutines == null) {
                return;
            }
            foreach (Coroutine co in coroutines) {
                co.done = true;
            }
            coroutines.Clear();
        }

        public static void print(object message) {
            Debug.Log(message);
        }
    }

    public class YieldInstruction { }

    /// <summary>A running routine; yielding it waits until it ends.</summary>
    public sealed class Coroutine : YieldInstruction {
        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        internal int steppedFrame = -1;
        double resumeAt;
        Coroutine waitingFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
            this.owner = owner;
            this.routine = routine;
        }

        /// <summary>True when the routine waits no longer and has not moved yet this frame.</summary>
        internal bool Ready {
            get {
                if (done || steppedFrame == Engine.frameCount) {
                    return false;
                }
                if (waitingFor != null) {
                    return waitingFor.done;
                }
                return Engine.time >= resumeAt;
            }
        }

        internal void Step() {
            steppedFrame = Engine.frameCount;
            waitingFor = null;
            resumeAt = 0;
            bool more;
            try {
                more = routine.MoveNext();
            } catch (Exception e) {
                Debug.LogError(e.ToString());
                more = false;
            }
            if (!more) {
                Finish();
                return;
            }
            switch (routine.Current) {
                case WaitForSeconds wait:
                    resumeAt = Engine.time + wait.seconds;
                    break;
                case Coroutine inner:
                    waitingFor = inner;
                    break;
                case IEnumerator nested:
                    waitingFor = owner.StartCoroutine(nested);
                    if (waitingFor == null) {
                        Finish();
                    }
                    break;
            }
        }

        void Finish() {
            done = true;
            owner.coroutines?.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction { }
}
