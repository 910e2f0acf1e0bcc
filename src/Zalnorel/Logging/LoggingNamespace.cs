// The namespace Zalnorel.Logging, imported by SurfaceDesignerUI; no type of it is used there.
namespace Zalnorel.Logging
{
    internal static class LoggingNamespace { }
}
