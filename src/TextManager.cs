using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The legacy string tables of the 3D menus and object functions. Each language is a text file in
/// Resources (strings_en, strings_fr, strings_sp, strings_it, strings_de) of "key=value" lines;
/// empty lines and lines starting with '#' are skipped, and "\n" in a value is a line break.
/// GetText returns the key itself when neither the loaded table nor the texts added at run time
/// hold it, so an already translated text or a catalogue name passes through unchanged.
/// </summary>
public static class TextManager
{
    private static readonly Dictionary<string, string> _texts = new Dictionary<string, string>();
    private static readonly Dictionary<string, string> _addedTexts = new Dictionary<string, string>();

    public static void LoadLanguage(string resName)
    {
        TextAsset table = Resources.Load<TextAsset>(resName);
        if (table == null)
        {
            Debug.LogWarning("[TextManager] No string table named " + resName);
            return;
        }

        _texts.Clear();
        foreach (string rawLine in table.text.Split('\n'))
        {
            string line = rawLine.Trim();
            if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                continue;

            int separator = line.IndexOf('=');
            if (separator <= 0)
                continue;

            string key = line.Substring(0, separator).Trim();
            _texts[key] = line.Substring(separator + 1).Trim().Replace("\\n", "\n");
        }
    }

    /// <summary>
    /// Texts computed at run time (the variant names of Function_itemSwapper); they stay through
    /// a later LoadLanguage.
    /// </summary>
    public static void AddText(string key, string value)
    {
        _addedTexts[key] = value;
    }

    public static string GetText(string key)
    {
        if (string.IsNullOrEmpty(key))
            return string.Empty;

        if (_texts.TryGetValue(key, out string text) || _addedTexts.TryGetValue(key, out text))
            return text;

        return key;
    }
}
