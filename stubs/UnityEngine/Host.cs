// Stand-in for the Unity engine (the host's frame loop): the few members the player and the tests drive it with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>Runs the engine stand-in: frames, scenes, input, reset.</summary>
    public static class EngineHost
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static int frame;
        internal static bool inFrame, inEndOfFrame;
        internal static int deferMessages;
        static readonly List<(Object target, float time)> destroyQueue = new List<(Object, float)>();
        static float fixedTimeLeft;
        static bool quitSent;

        /// <summary>The duration of one frame, in seconds (1/60 unless set).</summary>
        public static float FrameTime { get; set; } = 1f / 60f;

        const float FixedTime = 0.02f; // the step of FixedUpdate, Unity's default

        /// <summary>True once the application asked to quit (Application.Quit); RunFrames stops then.</summary>
        public static bool QuitRequested { get; private set; }

        internal static void RequestQuit() => QuitRequested = true;

        /// <summary>Runs n frames, or fewer if the application quits.</summary>
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n && !QuitRequested; i++) Frame();
            SendQuit();
        }

        /// <summary>Runs frames until the condition holds (checked before each frame) or maxFrames have run; returns the condition.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !QuitRequested; i++)
            {
                if (condition()) return true;
                Frame();
            }
            SendQuit();
            return condition();
        }

        /// <summary>Registers a scene: its build index is the order of registration; build creates its objects.</summary>
        public static void RegisterScene(string name, Action build) => SceneManager.Register(name, build);

        /// <summary>Moves the pointer (screen pixels, origin at the bottom left).</summary>
        public static void SetMousePosition(Vector2 position) => Input.SetMousePosition(new Vector3(position.x, position.y, 0f));

        /// <summary>Presses (true) or releases (false) a mouse button: 0 left, 1 right, 2 middle.</summary>
        public static void SetMouseButton(int button, bool pressed) => Input.SetMouseButton(button, pressed);

        /// <summary>Presses (true) or releases (false) a key.</summary>
        public static void SetKey(KeyCode key, bool pressed) => Input.SetKey(key, pressed);

        /// <summary>Turns the mouse wheel for the next frame.</summary>
        public static void SetScroll(Vector2 delta) => Input.SetScroll(delta);

        /// <summary>Registers an asset built in code (e.g. a prefab GameObject) under a Resources path (no extension), or a
        /// bundle's prefab under "<bundle folder name>/<asset name>".</summary>
        public static void RegisterAsset(string path, Object asset) => Resources.AddAsset(path, asset);

        /// <summary>Queues a click for the IMGUI buttons of the next frame (GUI pixels, origin at the top left).</summary>
        public static void ClickGUI(Vector2 guiPosition) => GUI.QueueClick(guiPosition);

        /// <summary>Destroys every object and clears the loop's state, for the next test.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.all.ToArray())
                if (!go.destroyed && (object)go.transform.parentT == null) Object.DestroyNow(go);
            GameObject.all.Clear();
            behaviours.Clear();
            Scheduler.Clear();
            destroyQueue.Clear();
            Object.ClearLoose();
            SceneManager.Clear();
            frame = 0;
            fixedTimeLeft = 0;
            inFrame = inEndOfFrame = false;
            deferMessages = 0;
            QuitRequested = quitSent = false;
        }

        /// <summary>As Unity's, the main thread's synchronization context: an await's continuation comes back
        /// to the frame loop and runs after Update.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> posted = new Queue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) { lock (posted) posted.Enqueue((d, state)); }

            internal void RunPosted()
            {
                int n;
                lock (posted) n = posted.Count;
                for (int i = 0; i < n; i++)
                {
                    (SendOrPostCallback d, object state) item;
                    lock (posted) item = posted.Dequeue();
                    try { item.Item1(item.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        static readonly MainThreadContext mainThread = new MainThreadContext();

        static void Frame()
        {
            frame++;
            inFrame = true;
            SynchronizationContext.SetSynchronizationContext(mainThread);
            try
            {
                Time.Advance(FrameTime);
                SceneManager.RunPendingLoads();
                RunStarts();
                fixedTimeLeft += FrameTime;
                while (fixedTimeLeft >= FixedTime)
                {
                    fixedTimeLeft -= FixedTime;
                    Broadcast("FixedUpdate");
                }
                Broadcast("Update");
                mainThread.RunPosted();
                Scheduler.RunInvokes();
                Scheduler.RunPass(false);
                Broadcast("LateUpdate");
                RunOnGUI();
                inEndOfFrame = true;
                Scheduler.RunPass(true);
                RunDestroyQueue();
                behaviours.RemoveAll(b => b.destroyed);
                Input.EndFrame();
            }
            finally { inFrame = inEndOfFrame = false; }
        }

        static void RunStarts()
        {
            for (int i = 0; i < behaviours.Count; i++)
            {
                var b = behaviours[i];
                if (b.started || b.destroyed || !b.enableSent) continue;
                b.started = true;
                if (Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
        }

        static void Broadcast(string message)
        {
            foreach (var b in behaviours.ToArray())
                if (b.started && b.enableSent && !b.destroyed && Method(b.GetType(), message) != null) Send(b, message);
        }

        static void RunOnGUI()
        {
            var calls = new List<Action>();
            foreach (var b in behaviours.ToArray())
                if (b.started && b.enableSent && !b.destroyed && Method(b.GetType(), "OnGUI") != null) calls.Add(() => Send(b, "OnGUI"));
            GUI.RunEvents(calls);
        }

        static void SendQuit()
        {
            if (!QuitRequested || quitSent) return;
            quitSent = true;
            foreach (var b in behaviours.ToArray()) if (!b.destroyed) Send(b, "OnApplicationQuit");
        }

        internal static void QueueDestroy(Object target, float delay)
        {
            destroyQueue.Add((target, Time.time + delay));
        }

        static void RunDestroyQueue()
        {
            float now = Time.time;
            var due = destroyQueue.FindAll(d => d.time <= now);
            destroyQueue.RemoveAll(d => d.time <= now);
            foreach (var d in due) Object.DestroyNow(d.target);
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>The message method of a script class, public or not, the most derived one.</summary>
        internal static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (candidate.Name == name && candidate.GetParameters().Length == 0 && !candidate.IsGenericMethodDefinition) { m = candidate; break; }
            methods[(type, name)] = m;
            return m;
        }

        /// <summary>Calls a message on a script if its class has it; an exception is logged, as Unity does.</summary>
        internal static object Send(MonoBehaviour target, string message)
        {
            var m = Method(target.GetType(), message);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return null;
        }

    }
}
