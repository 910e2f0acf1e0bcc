// The namespace Zalnorel.Events, imported by TubeSpot_PAF; no type of it is used there.
namespace Zalnorel.Events
{
    internal static class EventsNamespace { }
}
