// The namespace Zalnorel.Location, imported by SurfaceDesignerUI; no type of it is used there.
namespace Zalnorel.Location
{
    internal static class LocationNamespace { }
}
