// Stand-in for StandaloneFileBrowser (namespace SFB): only the members the project calls.
namespace SFB
{
    // No dialog is shown: a dialog returns the paths the host set beforehand in NextPaths
    // (consumed by that dialog), or nothing (an empty array), as when the user cancels.
    public static class StandaloneFileBrowser
    {
        public static string[] NextPaths;

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
        {
            var paths = NextPaths ?? new string[0];
            NextPaths = null;
            if (!multiselect && paths.Length > 1) paths = new[] { paths[0] };
            return paths;
        }
    }
}
