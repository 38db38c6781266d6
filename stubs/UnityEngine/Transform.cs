// Stand-in for the Unity engine's Transform and RectTransform: plain, runs the scripts, draws nothing.
namespace UnityEngine {
    public class Transform : Component { }
    public class RectTransform : Transform { }
}
