// The namespace Zalnorel.Managers, imported by CanvasMontage, GameManager, ObjInstanciation; no type of it is used there.
namespace Zalnorel.Managers
{
    internal static class ManagersNamespace { }
}
