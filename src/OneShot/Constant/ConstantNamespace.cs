// The namespace OneShot.Constant, imported by TutorialSequence; no type of it is used there.
namespace OneShot.Constant
{
    internal static class ConstantNamespace { }
}
