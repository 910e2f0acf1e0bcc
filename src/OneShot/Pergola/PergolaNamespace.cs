// The namespace OneShot.Pergola, imported by PergolaStructureFeetUI; no type of it is used there.
namespace OneShot.Pergola
{
    internal static class PergolaNamespace { }
}
