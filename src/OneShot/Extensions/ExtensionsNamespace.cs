// The namespace OneShot.Extensions, imported by ExplorerRenameModal, ExplorerSaveItem, SideMenuAtmosphere, SideMenuFile; no type of it is used there.
namespace OneShot.Extensions
{
    internal static class ExtensionsNamespace { }
}
