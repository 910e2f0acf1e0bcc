/*
 * Extension helpers used across the UI: a localized lookup that falls back to the key, string
 * cleanup and joining, transform child searches, and a default thumbnail for missing textures.
 */
using System.Collections.Generic;
using System.Linq;
using RentaRa.Managers;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace RentaRa.UI
{
    public static class Extensions
    {
        /// <summary>
        /// Returns the key itself when the table cannot be loaded. When the entry is missing, it
        /// tries the string database. Otherwise it returns the entry's localized value.
        /// </summary>
        public static string TryGetLocalizedValue(this LocalizedStringTable stringTable, string key)
        {
            var table = stringTable.GetTable();
            if (table == null)
            {
                Debug.LogError($"{nameof(TryGetLocalizedValue)}: Table is null for {stringTable}");
                return key;
            }

            var entry = table.GetEntry(key);
            if (entry == null)
            {
                Debug.LogError($"{nameof(TryGetLocalizedValue)}: Entry is null for '{key}' in table '{stringTable}' ");
                var localisedStringTable = LocalizationSettings.StringDatabase.GetLocalizedString(stringTable.TableReference, key);
                if (localisedStringTable != null)
                    return localisedStringTable;
                return key;
            }
            return entry.LocalizedValue;
        }

        public static string FilterSpecialCharacters(this string input)
        {
            char[] forbiddenChars = { '<', '>', ':', ';', '"', '/', '\\', '|', '?', '*', '+', '_', ')', '(', '*', '&', '^', '%', '$', '#', '@', '!', '~', '{', '}', '[', ']' };
            // Drops every listed character and keeps all others, such as letters, digits, spaces,
            // dots and dashes; for example, "A(b)_c!" becomes "Abc".
            return new string(input.Where(c => !forbiddenChars.Contains(c)).ToArray());
        }

        /// <summary>
        /// Returns the sibling just after target, or null when target has no parent or is the last
        /// child.
        /// </summary>
        public static Transform GetNextChild(this Transform target)
        {
            Transform parent = target.parent;

            if (parent == null)
                return null;

            int currentIndex = target.GetSiblingIndex();

            if (currentIndex + 1 < parent.childCount)
                return parent.GetChild(currentIndex + 1);

            return null;
        }

        /// <summary>
        /// Each item is followed by a newline, so a and b give a, newline, b, newline; a null or
        /// empty array gives an empty string.
        /// </summary>
        public static string GetOneString(this string[] array)
        {
            if (array == null)
                return "";

            string data = "";
            foreach (string s in array)
                data = data + s + "\n";

            return data;
        }

        public static string GetOneString(this List<string> array)
        {
            if (array == null)
                return "";

            var data = "";
            foreach (string s in array)
                data = data + s + "\n";

            return data;
        }

        /// <summary>
        /// Returns the thumbnails/noThumbs texture from Resources in place of a null texture.
        /// </summary>
        public static Texture2D CheckTextureIsNull(this Texture2D texture)
        {
            if (texture == null)
                return Resources.Load("thumbnails/noThumbs", typeof(Texture2D)) as Texture2D;
            else
                return texture;
        }

        /// <summary>
        /// Searches depth-first through all descendants but not the parent itself; each match is
        /// listed before any matches inside it.
        /// </summary>
        public static List<Transform> GetChildrenWithName(this Transform parent, string name)
        {
            var list = new List<Transform>();

            foreach (Transform child in parent)
            {
                if (child.name == name)
                {
                    list.Add(child);
                }
                list.AddRange(GetChildrenWithName(child, name));
            }

            return list;
        }

        public static string RemoveEmptyLinesFromString(this string text)
        {
            // Both CR and LF split lines, and whitespace-only lines are dropped too; for example,
            // a, CR LF, CR LF, two spaces, LF, b becomes a, LF, b.
            var lines = text.Split(new[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
            return string.Join("\n", lines.Where(line => !string.IsNullOrWhiteSpace(line)));
        }
    }


}
