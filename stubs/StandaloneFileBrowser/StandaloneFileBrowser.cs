// Stand-in for StandaloneFileBrowser (namespace SFB): only the members the project calls.
namespace SFB
{
    // No dialog is shown: a dialog returns the paths the host set beforehand in NextPaths
    // (consumed by that dialog), or nothing (an empty array), as when the user cancels.
    public static class StandaloneFileBrowser
    {
        public static string[] NextPaths;

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect) => TakePaths(multiselect);

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect) => TakePaths(multiselect);

        /// <summary>The path the host set, or an empty string (cancel).</summary>
        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            var paths = TakePaths(false);
            return paths.Length > 0 ? paths[0] : string.Empty;
        }

        static string[] TakePaths(bool multiselect)
        {
            var paths = NextPaths ?? new string[0];
            NextPaths = null;
            if (!multiselect && paths.Length > 1) paths = new[] { paths[0] };
            return paths;
        }
    }

    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }
}
