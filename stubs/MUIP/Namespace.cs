// Stand-in for Michsky.MUIP (Modern UI Pack): the project only imports the namespace (LicenseActivationPanel, RightMenuHolderMainMenu), so it holds no API.
namespace Michsky.MUIP
{
    // A namespace exists in an assembly only through a type; this one is not for use.
    internal static class NamespaceMarker
    {
    }
}
