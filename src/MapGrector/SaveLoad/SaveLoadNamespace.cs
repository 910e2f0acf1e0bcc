// The namespace MapGrector.SaveLoad, imported by UserInfo (Vue imports its parent MapGrector); no type of either is used there.
namespace MapGrector.SaveLoad
{
    internal static class SaveLoadNamespace { }
}
