// The namespace OneShot.Utils, imported by SideMenu3D; no type of it is used there.
namespace OneShot.Utils
{
    internal static class UtilsNamespace { }
}
