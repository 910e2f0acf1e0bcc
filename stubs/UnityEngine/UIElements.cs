// Stand-in for the Unity engine (UnityEngine.UIElements): the project only imports the namespace.
namespace UnityEngine.UIElements
{
    internal static class NamespaceMarker { }
}
