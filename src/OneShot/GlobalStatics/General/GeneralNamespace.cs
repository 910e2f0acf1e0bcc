// The namespace OneShot.GlobalStatics.General, imported by SideMenu3D; no type of it is used there.
namespace OneShot.GlobalStatics.General
{
    internal static class GeneralNamespace { }
}
