// Stand-in for the Unity engine (Resources, TextAsset): only the types and members the project calls.
// Resources.Load reads the files of every folder named "Resources" under Application.dataPath, and of
// any folder the host adds (AddFolder); paths are without extension and compared ignoring case, as in
// Unity. Text files -> TextAsset; images -> Texture2D (LoadImage), or a Sprite of the whole image;
// .shader -> Shader.Find(the name the file declares, else the file's name); .mat -> a Material named
// after the file, on the "Standard" shader (Unity's material format is not read); .ttf/.otf -> Font. Objects the host registers
// (AddAsset, e.g. a prefab GameObject built in code) are found by their path too. A missing asset -> null.
// A loaded asset is kept and returned again; UnloadUnusedAssets lets go of those nothing references.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }

        public byte[] bytes => (byte[])data.Clone();

        /// <summary>The bytes as UTF-8 (a byte-order mark is skipped).</summary>
        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }

        public override string ToString() => text;
    }

    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".json", ".csv", ".xml", ".bytes", ".html", ".htm", ".yaml", ".yml", ".fnt", ".md" };
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".bmp", ".psd", ".gif" };
        static readonly string[] fontExtensions = { ".ttf", ".otf" };

        static readonly object gate = new object();
        static readonly List<string> addedFolders = new List<string>();
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Object> kept = new Dictionary<string, Object>();
        static readonly Dictionary<string, WeakReference> loaded = new Dictionary<string, WeakReference>();
        static string rootsOf;
        static List<string> dataRoots = new List<string>();

        /// <summary>Host: adds a folder whose files are resources (it plays the part of a "Resources" folder).</summary>
        internal static void AddFolder(string folder)
        {
            lock (gate) addedFolders.Add(Path.GetFullPath(folder));
        }

        /// <summary>Host: registers an object under a resources path (no extension).</summary>
        internal static void AddAsset(string path, Object asset)
        {
            lock (gate) registered[Normalize(path)] = asset;
        }

        /// <summary>The object the host registered under path, or null.</summary>
        internal static Object FindRegistered(string path)
        {
            lock (gate) return registered.TryGetValue(Normalize(path), out Object asset) && asset != null ? asset : null;
        }

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            lock (gate)
            {
                string key = Normalize(path);
                if (registered.TryGetValue(key, out Object asset) && asset != null && systemTypeInstance.IsInstanceOfType(asset)) return asset;
                foreach (string root in Roots())
                {
                    string folder = FindFolder(root, Path.GetDirectoryName(key));
                    if (folder == null) continue;
                    string name = Path.GetFileName(key);
                    foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
                        if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
                        {
                            Object found = LoadFile(file, systemTypeInstance);
                            if (found != null) return found;
                        }
                }
                return null;
            }
        }

        /// <summary>Every asset of the type in the folder at path (its subfolders included), or the asset at path.</summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            lock (gate)
            {
                string key = Normalize(path);
                var found = new List<Object>();
                foreach (string root in Roots())
                {
                    string folder = FindFolder(root, key);
                    if (folder == null) continue;
                    foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                    {
                        Object asset = LoadFile(file, systemTypeInstance);
                        if (asset != null) found.Add(asset);
                    }
                }
                foreach (var pair in registered)
                    if ((key.Length == 0 || pair.Key.StartsWith(key + "/", StringComparison.OrdinalIgnoreCase)) && pair.Value != null && systemTypeInstance.IsInstanceOfType(pair.Value))
                        found.Add(pair.Value);
                if (found.Count == 0 && Load(path, systemTypeInstance) is Object single) found.Add(single);
                return found.ToArray();
            }
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        /// <summary>Lets go of the loaded assets; those still referenced are returned again by the next Load.</summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            lock (gate) kept.Clear();
            var operation = new AsyncOperation();
            operation.SetDone();
            return operation;
        }

        /// <summary>Every live object of the type: scene objects, loaded assets and other objects still referenced.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.LiveObjects().OfType<T>().ToArray();

        static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        static IEnumerable<string> Roots()
        {
            string dataPath = Application.dataPath;
            if (rootsOf != dataPath)
            {
                rootsOf = dataPath;
                dataRoots = Directory.Exists(dataPath)
                    ? Directory.GetDirectories(dataPath, "*", SearchOption.AllDirectories)
                        .Where(d => string.Equals(Path.GetFileName(d), "Resources", StringComparison.OrdinalIgnoreCase))
                        .OrderBy(d => d, StringComparer.Ordinal).ToList()
                    : new List<string>();
            }
            return addedFolders.Concat(dataRoots).ToArray();
        }

        /// <summary>The folder at relative path under root, each part matched ignoring case; null if none.</summary>
        static string FindFolder(string root, string relative)
        {
            string folder = root;
            if (!Directory.Exists(folder)) return null;
            foreach (string part in (relative ?? "").Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                folder = Directory.GetDirectories(folder).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (folder == null) return null;
            }
            return folder;
        }

        /// <summary>The asset of the asked type that the file gives, loaded once and kept; null when the file gives no such asset.</summary>
        static Object LoadFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Type kind;
            if (textExtensions.Contains(ext) && type.IsAssignableFrom(typeof(TextAsset))) kind = typeof(TextAsset);
            else if (imageExtensions.Contains(ext) && type.IsAssignableFrom(typeof(Texture2D))) kind = typeof(Texture2D);
            else if (imageExtensions.Contains(ext) && type.IsAssignableFrom(typeof(Sprite))) kind = typeof(Sprite);
            else if (ext == ".shader" && type.IsAssignableFrom(typeof(Shader))) kind = typeof(Shader);
            else if (ext == ".mat" && type.IsAssignableFrom(typeof(Material))) kind = typeof(Material);
            else if (fontExtensions.Contains(ext) && type.IsAssignableFrom(typeof(Font))) kind = typeof(Font);
            else return null;

            string key = kind.Name + "|" + Path.GetFullPath(file);
            if (kept.TryGetValue(key, out Object asset) && asset != null) return asset;
            if (loaded.TryGetValue(key, out WeakReference weak) && weak.Target is Object alive && alive != null) asset = alive;
            else asset = Read(file, kind);
            if (asset == null) return null;
            kept[key] = asset;
            loaded[key] = new WeakReference(asset);
            return asset;
        }

        static Object Read(string file, Type kind)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (kind == typeof(TextAsset)) return new TextAsset(File.ReadAllBytes(file)) { name = name };
            if (kind == typeof(Shader))
            {
                Match declared = Regex.Match(File.ReadAllText(file), "^\\s*Shader\\s+\"([^\"]+)\"", RegexOptions.Multiline);
                return Shader.Find(declared.Success ? declared.Groups[1].Value : name);
            }
            if (kind == typeof(Font)) return new Font(name);
            if (kind == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
            if (kind == typeof(Sprite))
            {
                var texture = (Texture2D)LoadFile(file, typeof(Texture2D));
                if (texture == null) return null;
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
            var image = new Texture2D(2, 2) { name = name };
            if (image.LoadImage(File.ReadAllBytes(file))) return image;
            Debug.LogError("Resources: could not read the image " + file);
            return null;
        }
    }
}
