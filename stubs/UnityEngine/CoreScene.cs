// Stand-in for the Unity engine (UnityEngine.SceneManagement): only the types and members the project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int index;
        readonly bool valid;
        internal Scene(int index) { this.index = index; valid = true; }

        /// <summary>False only for a default Scene: the stand-in keeps no prefab assets apart from scene objects.</summary>
        public bool IsValid() => valid;

        public string name => SceneManager.NameOf(index);
        public int buildIndex => index;
    }

    /// <summary>Loads the scenes the host registered: a load destroys the current scene's objects (not the
    /// DontDestroyOnLoad ones) and runs the scene's builder, at the start of the next frame.</summary>
    public class SceneManager
    {
        internal const int DontDestroyOnLoadIndex = -2;
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static readonly List<(int index, AsyncOperation op)> pending = new List<(int, AsyncOperation)>();
        static int active = -1;

        internal static int CurrentSceneIndex => active;

        internal static string NameOf(int index) => index >= 0 && index < scenes.Count ? scenes[index].name : "";

        internal static void Register(string name, Action build)
        {
            int i = scenes.FindIndex(s => s.name == name);
            if (i >= 0) scenes[i] = (name, build);
            else scenes.Add((name, build));
        }

        internal static void Clear()
        {
            scenes.Clear();
            pending.Clear();
            active = -1;
        }

        public static Scene GetActiveScene() => new Scene(active);

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);
        public static void LoadScene(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            int i = scenes.FindIndex(s => s.name == sceneName);
            if (i < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
                return null;
            }
            return LoadSceneAsync(i);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= scenes.Count)
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been registered.");
                return null;
            }
            var op = new AsyncOperation { currentProgress = 0.9f };
            pending.Add((sceneBuildIndex, op));
            return op;
        }

        /// <summary>Runs the queued loads whose activation is allowed, in order (frame loop).</summary>
        internal static void RunPendingLoads()
        {
            while (pending.Count > 0 && pending[0].op.allowSceneActivation)
            {
                var (index, op) = pending[0];
                pending.RemoveAt(0);
                Load(index);
                op.SetDone();
            }
        }

        static void Load(int index)
        {
            foreach (var go in GameObject.all.ToArray())
                if (!go.destroyed && (object)go.transform.parentT == null && go.sceneIndex != DontDestroyOnLoadIndex)
                    Object.DestroyNow(go);
            active = index;
            // As from a scene file: every object and field first, then Awake and OnEnable.
            EngineHost.deferMessages++;
            try { scenes[index].build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { EngineHost.deferMessages--; }
            foreach (var b in EngineHost.behaviours.ToArray()) b.RefreshState();
        }
    }
}
