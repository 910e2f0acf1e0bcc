// The namespace Zalnorel.CR, imported by PergolaLightingPeripheral, PergolaLightingStripLed; no type of it is used there.
namespace Zalnorel.CR
{
    internal static class CoroutinesNamespace { }
}
