// The namespace GARVILIA.OneshotCore, imported by PergolaStructureFrameUI; no type of it is used there.
namespace GARVILIA.OneshotCore
{
    internal static class OneshotCoreNamespace { }
}
