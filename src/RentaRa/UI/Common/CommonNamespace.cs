// The namespace RentaRa.UI.Common, imported by CanvasMainMenu, MainMenuManager; no type of it is used there.
namespace RentaRa.UI.Common
{
    internal static class CommonNamespace { }
}
