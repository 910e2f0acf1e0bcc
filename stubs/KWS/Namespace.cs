// Stand-in for KWS (KWS Water System): the project only imports the namespace (FreeFormShape), so it holds no API.
namespace KWS
{
    // A namespace exists in an assembly only through a type; this one is not for use.
    internal static class NamespaceMarker
    {
    }
}
