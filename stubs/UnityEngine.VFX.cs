// Stand-in for the Unity engine's visual effects (UnityEngine.VFX): the effect keeps the values set on
// it and draws nothing.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        private readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        private readonly Dictionary<int, Vector3> vector3s = new Dictionary<int, Vector3>();

        public float playRate { get; set; } = 1;

        public void SetFloat(string name, float f) { floats[name] = f; }
        public void SetInt(int nameID, int i) { ints[nameID] = i; }
        public void SetVector3(int nameID, Vector3 v) { vector3s[nameID] = v; }
    }
}
