using System.Collections.Generic;
using SFB;

/// <summary>
/// The operating system's open and save file dialogs (StandaloneFileBrowser). Extensions are
/// given without the dot; "*" adds an "All files" choice. An empty string means the user
/// cancelled.
/// </summary>
public static class NativePanels
{
    public static string OpenFileDialog(params string[] extensions)
    {
        string[] paths = StandaloneFileBrowser.OpenFilePanel(string.Empty, string.Empty, GetFilters(extensions), false);
        return paths != null && paths.Length > 0 ? paths[0] : string.Empty;
    }

    public static string SaveFileDialog(string defaultName, string extension)
    {
        return StandaloneFileBrowser.SaveFilePanel(string.Empty, string.Empty, defaultName, extension) ?? string.Empty;
    }

    private static ExtensionFilter[] GetFilters(string[] extensions)
    {
        List<string> fileTypes = new List<string>();
        bool allFiles = false;
        foreach (string extension in extensions)
        {
            if (extension == "*")
                allFiles = true;
            else if (!fileTypes.Contains(extension))
                fileTypes.Add(extension);
        }

        List<ExtensionFilter> filters = new List<ExtensionFilter>();
        if (fileTypes.Count > 0)
            filters.Add(new ExtensionFilter(string.Join(", ", fileTypes), fileTypes.ToArray()));
        if (allFiles)
            filters.Add(new ExtensionFilter("All files", "*"));
        return filters.ToArray();
    }
}
