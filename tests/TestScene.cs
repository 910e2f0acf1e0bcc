using System;
using System.IO;
using System.Reflection;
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

    /// <summary>A fresh engine with its own data folders; then the scene that build creates is loaded.</summary>
    public static void Load(Action build)
    {
        EngineHost.Reset();
        var root = Path.Combine(Path.GetTempPath(), "montage-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(root, "persistent"));
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(root, "data"));
        Reload(build);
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
    public static void Set(object target, string field, object value)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f == null) continue;
            f.SetValue(target, value);
            return;
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>A screen-space canvas with an EventSystem.</summary>
    public static Transform Canvas()
    {
        new GameObject("EventSystem", typeof(EventSystem));
        return new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster)).transform;
    }

    /// <summary>A UI object under parent, centred at (x, y) from the parent's centre, of the given size.</summary>
    public static GameObject UI(string name, Transform parent, float x = 0, float y = 0, float width = 100, float height = 40, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(width, height);
        rt.anchoredPosition = new Vector2(x, y);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }

    /// <summary>A left click at the centre of a UI object, through the pointer, over two frames.</summary>
    public static void Click(GameObject target)
    {
        var corners = new Vector3[4];
        ((RectTransform)target.transform).GetWorldCorners(corners);
        EngineHost.SetMousePosition((Vector2)((corners[0] + corners[2]) * 0.5f));
        EngineHost.SetMouseButton(0, true);
        EngineHost.RunFrames(1);
        EngineHost.SetMouseButton(0, false);
        EngineHost.RunFrames(1);
    }
}
