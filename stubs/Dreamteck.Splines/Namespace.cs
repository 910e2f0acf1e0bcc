// Stand-in for Dreamteck.Splines: the project only imports the namespace (PdfInnerRect), so it holds no API.
namespace Dreamteck.Splines
{
    // A namespace exists in an assembly only through a type; this one is not for use.
    internal static class NamespaceMarker
    {
    }
}
