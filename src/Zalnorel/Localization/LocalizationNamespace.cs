// The namespace Zalnorel.Localization, imported by SurfaceDesignerUI; no type of it is used there.
namespace Zalnorel.Localization
{
    internal static class LocalizationNamespace { }
}
