// Stand-in for the Unity engine (Localization package): only the types and members the project calls.
// String tables are plain JSON files, one per table and locale:
//   <Application.streamingAssetsPath>/Localization/<TableName>/<localeCode>.json = {"key": "text", ...}
// The available locales are the locale codes found there (file names, ordinal order); the selected
// locale is the first of them until the project sets another. Text is returned as written (no smart format).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) { Code = code; }
        public string Code { get; }
        public static implicit operator LocaleIdentifier(string code) => new LocaleIdentifier(code);
        public override string ToString() => Code;
    }

    public class Locale
    {
        internal Locale(string code) { Identifier = new LocaleIdentifier(code); }
        public LocaleIdentifier Identifier { get; }
        public override string ToString() => Identifier.Code;
    }

    public class LocalizedStringTable
    {
        public LocalizedStringTable(TableReference tableReference) { TableReference = tableReference; }
        public TableReference TableReference { get; }

        /// <summary>The table in the selected locale, or null when it has no data file.</summary>
        public StringTable GetTable() => LocalizationSettings.LoadTable(TableReference.TableCollectionName, LocalizationSettings.SelectedLocale);

        public override string ToString() => TableReference.ToString();
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        public TableReference(string tableCollectionName) { TableCollectionName = tableCollectionName; }
        public string TableCollectionName { get; }
        public static implicit operator TableReference(string tableCollectionName) => new TableReference(tableCollectionName);
        public override string ToString() => $"TableReference({TableCollectionName})";
    }

    public class StringTable
    {
        readonly Dictionary<string, StringTableEntry> _entries = new Dictionary<string, StringTableEntry>();

        internal StringTable(string tableCollectionName, LocaleIdentifier localeIdentifier, Dictionary<string, string> texts)
        {
            TableCollectionName = tableCollectionName;
            LocaleIdentifier = localeIdentifier;
            foreach (var pair in texts) _entries[pair.Key] = new StringTableEntry(pair.Key, pair.Value);
        }

        internal string TableCollectionName { get; }
        internal LocaleIdentifier LocaleIdentifier { get; }

        /// <summary>The entry for key, or null when the table has none.</summary>
        public StringTableEntry GetEntry(string key) => key != null && _entries.TryGetValue(key, out var entry) ? entry : null;
    }

    public class StringTableEntry
    {
        internal StringTableEntry(string key, string value) { Key = key; Value = value; }
        public string Key { get; }
        public string Value { get; }
        public string LocalizedValue => Value;
    }
}

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        static string _scannedFolder;
        static Locale _selected;
        static readonly LocalesProvider _locales = new LocalesProvider();
        static readonly Dictionary<string, StringTable> _tables = new Dictionary<string, StringTable>();

        public static LocalesProvider AvailableLocales { get { Scan(); return _locales; } }
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();

        public static Locale SelectedLocale
        {
            get { Scan(); return _selected ?? _locales.Locales.FirstOrDefault(); }
            set { Scan(); _selected = value; }
        }

        static string Folder => Path.Combine(Application.streamingAssetsPath, "Localization");

        // Lists the locale codes of the data folder again whenever the folder changes.
        static void Scan()
        {
            string folder = Folder;
            if (folder == _scannedFolder) return;
            _scannedFolder = folder;
            _tables.Clear();
            _selected = null;
            _locales.Locales.Clear();
            if (!Directory.Exists(folder)) return;
            var codes = Directory.GetDirectories(folder)
                .SelectMany(dir => Directory.GetFiles(dir, "*.json"))
                .Select(Path.GetFileNameWithoutExtension)
                .Distinct()
                .OrderBy(code => code, StringComparer.Ordinal);
            foreach (var code in codes) _locales.Locales.Add(new Locale(code));
        }

        internal static StringTable LoadTable(string tableName, Locale locale)
        {
            Scan();
            if (string.IsNullOrEmpty(tableName) || locale == null) return null;
            string code = locale.Identifier.Code;
            string cacheKey = tableName + "/" + code;
            if (_tables.TryGetValue(cacheKey, out var table)) return table;
            string file = Path.Combine(_scannedFolder, tableName, code + ".json");
            if (File.Exists(file))
            {
                var texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) ?? new Dictionary<string, string>();
                table = new StringTable(tableName, locale.Identifier, texts);
            }
            _tables[cacheKey] = table;
            return table;
        }
    }

    public class LocalesProvider
    {
        internal List<Locale> Locales { get; } = new List<Locale>();

        /// <summary>The available locale with this code, or null.</summary>
        public Locale GetLocale(LocaleIdentifier id) => Locales.FirstOrDefault(l => l.Identifier.Code == id.Code);
    }

    public class LocalizedStringDatabase
    {
        /// <summary>The entry's text in the selected locale, or Unity's missing-translation message.</summary>
        public string GetLocalizedString(TableReference tableReference, string key)
        {
            var table = LocalizationSettings.LoadTable(tableReference.TableCollectionName, LocalizationSettings.SelectedLocale);
            var entry = table?.GetEntry(key);
            return entry != null ? entry.LocalizedValue : $"No translation found for '{key}' in {tableReference.TableCollectionName}";
        }
    }
}

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    // Nothing of this namespace is called: it exists for the project's using directive.
    internal static class NamespaceAnchor { }
}
