// Stand-in for the Unity engine's audio and animation components: keeps the values set on them,
// plays nothing.
using System.Collections.Generic;

namespace UnityEngine {
    public class AudioClip : Object { }

    /// <summary>Play marks the source playing until Stop or Pause; no sound is made.</summary>
    public class AudioSource : Behaviour {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = true; }
    }

    public class AnimationState {
        public float speed { get; set; } = 1f;
    }

    /// <summary>Play records the clip's name; clips take no time here, so isPlaying stays false.</summary>
    public class Animation : Behaviour {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        internal string lastPlayed;

        public bool isPlaying => false;

        public AnimationState this[string name] {
            get {
                if (!states.TryGetValue(name, out AnimationState state)) {
                    state = new AnimationState();
                    states[name] = state;
                }
                return state;
            }
        }

        public bool Play(string animation) {
            lastPlayed = animation;
            return true;
        }
    }

    public class Animator : Behaviour {
        readonly Dictionary<string, int> integers = new Dictionary<string, int>();

        public float speed { get; set; } = 1f;

        public void SetInteger(string name, int value) { integers[name] = value; }
    }
}
