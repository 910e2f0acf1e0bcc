// The namespace Zalnorel.Utils, imported by PergolaDesigner, TubeSpot_PAF, WindowBox_PAF; no type of it is used there.
namespace Zalnorel.Utils
{
    internal static class UtilsNamespace { }
}
