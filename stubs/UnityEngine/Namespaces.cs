// Stand-in for the Unity engine's UnityEngine.AI and UnityEngine.Assertions.Must namespaces: the project
// only imports them, and a namespace exists in the compiled stand-in only with a type in it.
namespace UnityEngine.AI {
    public static class NamespacePlaceholder { }
}

namespace UnityEngine.Assertions.Must {
    public static class NamespacePlaceholder { }
}
