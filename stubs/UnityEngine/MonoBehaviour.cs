// Stand-in for the Unity engine's MonoBehaviour and coroutines: plain, runs the scripts, draws nothing.
using System.Collections;

namespace UnityEngine {
    public class MonoBehaviour : Behaviour {
        public Coroutine StartCoroutine(IEnumerator routine) { return new Coroutine(); }
        public void StopAllCoroutines() { }
        public static void print(object message) { System.Console.WriteLine(message); }
    }

    public class YieldInstruction { }
    public class Coroutine : YieldInstruction { }
    public class WaitForSeconds : YieldInstruction {
        public WaitForSeconds(float seconds) { }
    }
    public class AsyncOperation : YieldInstruction { }
}
