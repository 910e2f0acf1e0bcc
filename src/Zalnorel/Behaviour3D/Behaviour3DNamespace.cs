// The namespace Zalnorel.Behaviour3D, imported by SurfaceDesignerUI; no type of it is used there.
namespace Zalnorel.Behaviour3D
{
    internal static class Behaviour3DNamespace { }
}
