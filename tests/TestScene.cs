using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The host's part in the tests: builds a scene's objects and sets their inspector fields, as Unity
/// would from the scene file, and gives the user's input.</summary>
public static class TestScene
{
    static int count;

    /// <summary>The repository's src/ folder, which plays Unity's Assets folder.</summary>
    public static readonly string Assets = FindAssets();

    static string FindAssets()
    {
        for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "Montage.sln"))) return Path.Combine(dir.FullName, "src");
        throw new DirectoryNotFoundException("Montage.sln");
    }

    /// <summary>This test's copy of the shipped data (Resources, StreamingAssets, appsettings.json): Application.dataPath.</summary>
    public static string DataPath => Environment.GetEnvironmentVariable("UNITY_DATA_PATH");

    /// <summary>A fresh engine with its own data folders; then the scene that build creates is loaded.</summary>
    public static void Load(Action build)
    {
        EngineHost.Reset();
        var root = Path.Combine(Path.GetTempPath(), "montage-tests", Guid.NewGuid().ToString("N"));
        var data = Path.Combine(root, "data");
        Copy(Path.Combine(Assets, "Resources"), Path.Combine(data, "Resources"));
        Copy(Path.Combine(Assets, "StreamingAssets"), Path.Combine(data, "StreamingAssets"));
        File.Copy(Path.Combine(Assets, "appsettings.json"), Path.Combine(data, "appsettings.json"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(root, "persistent"));
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", data);
        Reload(build);
    }

    static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        if (!Directory.Exists(from)) return;
        foreach (var dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(dir.Replace(from, to));
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            File.Copy(file, file.Replace(from, to));
    }

    /// <summary>Sets a value of this test's appsettings.json (e.g. "LicenceService.Url"); read by AppSettingsLoader's Awake.</summary>
    public static void SetSetting(string path, string value)
    {
        var file = Path.Combine(DataPath, "appsettings.json");
        var json = JObject.Parse(File.ReadAllText(file));
        var parts = path.Split('.');
        JObject node = json;
        for (int i = 0; i < parts.Length - 1; i++) node = (JObject)(node[parts[i]] ?? (node[parts[i]] = new JObject()));
        node[parts[parts.Length - 1]] = value;
        File.WriteAllText(file, json.ToString());
    }

    /// <summary>The local stand-in of the outside services, on a free port of 127.0.0.1; dispose it at the end.</summary>
    public static Server.HttpServer StartServer(out string baseUrl)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        baseUrl = "http://127.0.0.1:" + port;
        return new Server.HttpServer(port);
    }

    /// <summary>Loads another scene in the same engine, keeping the data folders.</summary>
    public static void Reload(Action build)
    {
        string name = "Test" + count++;
        EngineHost.RegisterScene(name, build);
        SceneManager.LoadScene(name);
        EngineHost.RunFrames(1);
    }

    /// <summary>Sets an inspector field, public or [SerializeField] private, declared here or in a base class.</summary>
    public static void Set(object target, string field, object value) => Program.Set(target, field, value);

    /// <summary>A screen-space canvas with an EventSystem.</summary>
    public static Transform Canvas()
    {
        new GameObject("EventSystem", typeof(EventSystem));
        return new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster)).transform;
    }

    /// <summary>A UI object under parent, centred at (x, y) from the parent's centre, of the given size.</summary>
    public static GameObject UI(string name, Transform parent, float x = 0, float y = 0, float width = 100, float height = 40, params Type[] components)
        => Program.UI(name, parent, x, y, width, height, components);

    /// <summary>A left click at the centre of a UI object, through the pointer, over two frames.</summary>
    public static void Click(GameObject target) => Program.Click(target);
}
