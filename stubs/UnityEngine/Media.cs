// Stand-in for the Unity engine (animation, video, asset bundles): only the types and members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        internal AnimationClip(string name, float length) { this.name = name; this.length = length; }
        public float length { get; }
    }

    /// <summary>The scene's controller asset is not read: a controller has the clips it was made with (none by default).</summary>
    public class RuntimeAnimatorController : Object
    {
        readonly AnimationClip[] clips;
        internal RuntimeAnimatorController(params AnimationClip[] clips) { this.clips = clips ?? new AnimationClip[0]; }
        public AnimationClip[] animationClips => (AnimationClip[])clips.Clone();
    }

    /// <summary>Plays nothing: it keeps the state it was asked to play.</summary>
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; } = new RuntimeAnimatorController();
        internal string playing;
        public void Play(string stateName) { playing = stateName; }
    }

    public class AnimationState
    {
        public bool enabled { get; set; }
        public float normalizedTime { get; set; }
    }

    /// <summary>Legacy animation: states are kept, nothing moves (a placeholder model has no clips, so no states).</summary>
    public class Animation : Behaviour, IEnumerable
    {
        internal readonly List<AnimationState> states = new List<AnimationState>();
        public bool isPlaying { get; private set; }
        public bool Play() { isPlaying = states.Count > 0; return isPlaying; }
        public void Stop() { isPlaying = false; }
        public IEnumerator GetEnumerator() => states.GetEnumerator();
    }

    /// <summary>
    /// An asset bundle is a folder of files. LoadAsset finds a file by its path in the folder, its file name or
    /// its name without extension (ignoring case): text files -> TextAsset, images -> Texture2D, anything asked
    /// as a Material -> a Material named after it; a model or prefab (GameObject) is the prefab the host registered
    /// under "<bundle name>/<asset name>", else a blank placeholder object.
    /// </summary>
    public class AssetBundle : Object
    {
        static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
        readonly string folder;
        readonly List<Object> loaded = new List<Object>();

        AssetBundle(string folder) { this.folder = folder; name = Path.GetFileName(folder); }

        public static AssetBundle LoadFromFile(string path) =>
            !string.IsNullOrEmpty(path) && Directory.Exists(path) ? new AssetBundle(Path.GetFullPath(path)) : null;

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
            request.SetDone();
            return request;
        }

        /// <summary>The bundle's files, as lower-case paths relative to the folder.</summary>
        public string[] GetAllAssetNames() =>
            Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(folder.Length).TrimStart('/', '\\').Replace('\\', '/').ToLowerInvariant())
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();

        string FindFile(string assetName)
        {
            string key = (assetName ?? "").Replace('\\', '/').Trim('/');
            string keyFile = Path.GetFileName(key);
            string match = null;
            foreach (var rel in Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(folder.Length).TrimStart('/', '\\').Replace('\\', '/')).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                if (string.Equals(rel, key, StringComparison.OrdinalIgnoreCase)) return Path.Combine(folder, rel);
                string file = Path.GetFileName(rel);
                if (match == null && (string.Equals(file, keyFile, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(file), keyFile, StringComparison.OrdinalIgnoreCase)))
                    match = Path.Combine(folder, rel);
            }
            return match;
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        public Object LoadAsset(string name, Type type)
        {
            string file = FindFile(name);
            string assetName = Path.GetFileNameWithoutExtension(name ?? "");
            Object asset = null;
            string ext = file != null ? Path.GetExtension(file).ToLowerInvariant() : "";
            if (file != null && imageExtensions.Contains(ext) && type.IsAssignableFrom(typeof(Texture2D)))
            {
                var tex = new Texture2D(2, 2);
                if (tex.LoadImage(File.ReadAllBytes(file))) { tex.name = assetName; asset = tex; }
            }
            else if (type == typeof(Material))
                asset = new Material(Shader.Find("Standard")) { name = assetName };
            else if (type == typeof(GameObject))
            {
                // A prefab the host registered as "<bundle name>/<asset name>" (EngineHost.RegisterAsset) is the asset itself.
                if (Resources.FindRegistered(this.name + "/" + assetName) is GameObject prefab) return prefab;
                asset = new GameObject(assetName);
            }
            else if (file != null && type.IsAssignableFrom(typeof(TextAsset)) && !imageExtensions.Contains(ext))
                asset = new TextAsset(File.ReadAllText(file)) { name = assetName };
            if (asset != null) loaded.Add(asset);
            return asset;
        }

        /// <summary>With true, the objects loaded from the bundle are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in loaded) if (o != null) DestroyImmediate(o);
            loaded.Clear();
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }
}

namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }

    public class VideoClip : Object { }

    /// <summary>Plays nothing: it keeps its source and state; Prepare reports completion on the next frame.</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;

        public VideoClip clip { get; set; }
        public string url { get; set; }
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public bool isLooping { get; set; }
        public RenderTexture targetTexture { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }

        bool HasSource => clip != null || (!string.IsNullOrEmpty(url) && (File.Exists(url) || url.Contains("://")));

        public void Prepare()
        {
            if (isPrepared || !HasSource) return;
            // A script on this object or a parent runs the wait; without one the player is ready at once.
            var runner = GetComponentInParent<MonoBehaviour>();
            if (runner != null && runner.isActiveAndEnabled) runner.StartCoroutine(PrepareNextFrame());
            else Prepared();
        }

        IEnumerator PrepareNextFrame()
        {
            yield return null;
            Prepared();
        }

        void Prepared()
        {
            if (isPrepared) return;
            isPrepared = true;
            prepareCompleted?.Invoke(this);
        }

        public void Play()
        {
            if (!HasSource) return;
            if (!isPrepared) Prepared();
            isPlaying = true;
        }

        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; isPrepared = false; }
    }
}
