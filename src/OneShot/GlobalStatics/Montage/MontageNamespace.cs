// The namespace OneShot.GlobalStatics.Montage, imported by SideMenu3D; no type of it is used there.
namespace OneShot.GlobalStatics.Montage
{
    internal static class MontageNamespace { }
}
