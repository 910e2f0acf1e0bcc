// The namespace Zalnorel.Serialization, imported by TubeSpot_PAF, WindowBox_PAF; no type of it is used there.
namespace Zalnorel.Serialization
{
    internal static class SerializationNamespace { }
}
