// Stand-in for the Unity engine (engine services): only the types and members the project calls.
// Settings: the paths come from environment variables the host may set, else from defaults under the
// current directory:
//   Application.dataPath            UNITY_DATA_PATH             else <current directory>/Data
//   Application.persistentDataPath  UNITY_PERSISTENT_DATA_PATH  else <current directory>/PersistentData
//   Application.streamingAssetsPath UNITY_STREAMING_ASSETS_PATH else <dataPath>/StreamingAssets
//   Application.version             UNITY_APP_VERSION           else 3.0.5 (the version the code names)
//   Application.identifier          UNITY_APP_IDENTIFIER        else com.DefaultCompany.Montage
//   Caching.GetCacheAt(0).path      <persistentDataPath>/UnityCache
// They are read on each access, so a host may change them between runs. PlayerPrefs live in
// <persistentDataPath>/PlayerPrefs.json. Debug prints to stdout with a level prefix.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get; private set; }

        /// <summary>Called by the frame loop once a frame.</summary>
        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            frameCount++;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Write("[LOG] ", message);
        public static void LogWarning(object message) => Write("[WARNING] ", message);
        public static void LogError(object message) => Write("[ERROR] ", message);
        public static void LogFormat(string format, params object[] args) => Write("[LOG] ", string.Format(format, args));
        public static void LogException(Exception exception) => Write("[EXCEPTION] ", exception);

        static void Write(string prefix, object message) => Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13
    }

    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static class Application
    {
        static string Setting(string variable, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        static string FullPath(string path) => Path.GetFullPath(path).Replace('\\', '/').TrimEnd('/');

        public static string dataPath => FullPath(Setting("UNITY_DATA_PATH", Path.Combine(Environment.CurrentDirectory, "Data")));

        public static string streamingAssetsPath => FullPath(Setting("UNITY_STREAMING_ASSETS_PATH", dataPath + "/StreamingAssets"));

        public static string persistentDataPath
        {
            get
            {
                string path = FullPath(Setting("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Environment.CurrentDirectory, "PersistentData")));
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string version => Setting("UNITY_APP_VERSION", "3.0.5");
        public static string identifier => Setting("UNITY_APP_IDENTIFIER", "com.DefaultCompany.Montage");

        public static RuntimePlatform platform
        {
            get
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT) return RuntimePlatform.WindowsPlayer;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || Directory.Exists("/System/Library/CoreServices")) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>Handlers may refuse a quit by returning false.</summary>
        public static event Func<bool> wantsToQuit;

        /// <summary>Plain: the address is recorded and printed, nothing is opened.</summary>
        public static void OpenURL(string url)
        {
            openedUrls.Add(url);
            Console.Out.WriteLine("[OPENURL] " + url);
        }
        internal static readonly List<string> openedUrls = new List<string>();

        static readonly HashSet<UserAuthorization> authorizations = new HashSet<UserAuthorization>();
        public static bool HasUserAuthorization(UserAuthorization mode) => authorizations.Contains(mode);

        /// <summary>Plain: the request is granted at once.</summary>
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode)
        {
            authorizations.Add(mode);
            var operation = new AsyncOperation();
            operation.SetDone();
            return operation;
        }

        /// <summary>Quits at the end of the frame unless a wantsToQuit handler refuses.</summary>
        public static void Quit()
        {
            if (ConfirmQuit()) EngineHost.RequestQuit();
        }

        /// <summary>Asks the wantsToQuit handlers; true when none refuses (PlayerPrefs are then saved, as Unity does on quit).</summary>
        internal static bool ConfirmQuit()
        {
            if (wantsToQuit != null)
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                    if (!handler()) return false;
            PlayerPrefs.Save();
            return true;
        }
    }

    /// <summary>Typed key/value store kept in &lt;persistentDataPath&gt;/PlayerPrefs.json, loaded on first use; Save writes it.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                string file = FilePath;
                if (values != null && loadedFrom == file) return values;
                values = new Dictionary<string, object>();
                loadedFrom = file;
                if (File.Exists(file))
                    foreach (JProperty p in JObject.Parse(File.ReadAllText(file)).Properties())
                    {
                        if (p.Value.Type == JTokenType.Integer) values[p.Name] = p.Value.Value<int>();
                        else if (p.Value.Type == JTokenType.Float) values[p.Name] = p.Value.Value<float>();
                        else values[p.Name] = p.Value.Value<string>();
                    }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void Save()
        {
            if (values == null) return;
            var json = new JObject();
            foreach (var pair in values) json[pair.Key] = JToken.FromObject(pair.Value);
            File.WriteAllText(loadedFrom, json.ToString(Formatting.Indented));
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>A whole number from min (inclusive) to max (exclusive); min when they are equal.</summary>
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            return min < max ? random.Next(min, max) : random.Next(max + 1, min + 1);
        }
    }

    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }
    public enum ShadowResolution { Low = 0, Medium = 1, High = 2, VeryHigh = 3 }

    /// <summary>Plain: the values are kept (the defaults of Unity's "Ultra" level); nothing is rendered.</summary>
    public static class QualitySettings
    {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.VeryHigh;
        public static int antiAliasing { get; set; } = 2;
        public static int vSyncCount { get; set; } = 1;
    }

    /// <summary>Read from the machine where easy. No gyroscope on a desktop, unless the host plays a device that has one (UNITY_SUPPORTS_GYROSCOPE=1).</summary>
    public static class SystemInfo
    {
        public static bool supportsGyroscope => Environment.GetEnvironmentVariable("UNITY_SUPPORTS_GYROSCOPE") == "1";

        public static string processorType
        {
            get
            {
                string id = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER");
                if (!string.IsNullOrEmpty(id)) return id;
                if (File.Exists("/proc/cpuinfo"))
                {
                    string line = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name", StringComparison.Ordinal));
                    if (line != null) return line.Substring(line.IndexOf(':') + 1).Trim();
                }
                return RuntimeInformation.ProcessArchitecture.ToString();
            }
        }

        public static string deviceModel
        {
            get
            {
                string product = ReadFirstLine("/sys/class/dmi/id/product_name"), vendor = ReadFirstLine("/sys/class/dmi/id/sys_vendor");
                if (product == null) return Environment.MachineName;
                return vendor == null ? product : product + " (" + vendor + ")";
            }
        }

        static string ReadFirstLine(string path)
        {
            try { return File.Exists(path) ? File.ReadLines(path).FirstOrDefault()?.Trim() : null; }
            catch (Exception) { return null; }
        }
    }

    /// <summary>The asset-bundle cache: one folder under persistentDataPath.</summary>
    public static class Caching
    {
        public static Cache GetCacheAt(int cacheIndex)
        {
            if (cacheIndex != 0) throw new ArgumentException("Invalid cache index " + cacheIndex);
            string path = Application.persistentDataPath + "/UnityCache";
            Directory.CreateDirectory(path);
            return new Cache(path);
        }
    }

    public struct Cache
    {
        internal Cache(string path) { this.path = path; }
        public string path { get; }
    }

    /// <summary>Whether SendMessage/BroadcastMessage (GameObject) needs a receiver.</summary>
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }
}

namespace Unity.Jobs.LowLevel.Unsafe
{
    public static class JobsUtility
    {
        public static int JobWorkerCount => Math.Max(1, Environment.ProcessorCount - 1);
    }
}
