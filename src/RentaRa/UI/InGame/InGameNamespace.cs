// The namespace RentaRa.UI.InGame, imported by MainMenuManager; no type of it is used there.
namespace RentaRa.UI.InGame
{
    internal static class InGameNamespace { }
}
