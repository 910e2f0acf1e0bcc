// The namespace RentaRa.UI.Additional, imported by CanvasMainMenu, MainMenuManager; no type of it is used there.
namespace RentaRa.UI.Additional
{
    internal static class AdditionalNamespace { }
}
