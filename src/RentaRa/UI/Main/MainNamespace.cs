// The namespace RentaRa.UI.Main, imported by SurfaceDesignerUI; no type of it is used there.
namespace RentaRa.UI.Main
{
    internal static class MainNamespace { }
}
