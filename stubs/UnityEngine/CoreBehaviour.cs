// Stand-in for the Unity engine (MonoBehaviour, coroutines, yield instructions): only the types and members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, enableSent, started;

        public static void print(object message) => Debug.Log(message);

        internal void Register()
        {
            EngineHost.behaviours.Add(this);
            RefreshState();
        }

        /// <summary>Sends Awake, OnEnable or OnDisable as the object's activity and the enabled flag now ask.</summary>
        internal void RefreshState()
        {
            if (destroyed || EngineHost.deferMessages > 0) return;
            bool active = gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                EngineHost.Send(this, "Awake");
                if (destroyed) return;
                active = gameObject.activeInHierarchy;
            }
            bool want = active && enabledFlag && awoken;
            if (want && !enableSent) { enableSent = true; EngineHost.Send(this, "OnEnable"); }
            else if (!want && enableSent) { enableSent = false; EngineHost.Send(this, "OnDisable"); }
            if (!active) Scheduler.StopAll(this);
        }

        internal void Teardown()
        {
            if (enableSent) { enableSent = false; EngineHost.Send(this, "OnDisable"); }
            if (awoken) EngineHost.Send(this, "OnDestroy");
            Scheduler.StopAll(this);
            Scheduler.CancelInvokes(this, null);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Scheduler.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines() => Scheduler.StopAll(this);

        public void Invoke(string methodName, float time) => Scheduler.AddInvoke(this, methodName, time, -1);
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float waitUntil;
        internal int resumeFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < until;
                if (!wait) until = -1;
                return wait;
            }
        }

        public override void Reset() => until = -1;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    /// <summary>An operation that finishes later; subclasses (web requests, resource requests) call SetDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal float currentProgress;

        public virtual bool isDone => done;
        public virtual float progress => isDone ? 1f : currentProgress;
        /// <summary>
        /// This value is only stored here, and isDone and progress ignore it; in Unity a scene load
        /// with this set to false stops at progress 0.9 and does not finish until it is set back to
        /// true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        internal void SetDone()
        {
            currentProgress = 1f;
            done = true;
        }
    }

    /// <summary>Runs the coroutines and the Invoke calls of the frame loop.</summary>
    internal static class Scheduler
    {
        static readonly List<Coroutine> running = new List<Coroutine>();
        static readonly List<InvokeCall> invokes = new List<InvokeCall>();

        class InvokeCall
        {
            public MonoBehaviour owner;
            public string method;
            public float due, repeat;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            running.Add(c);
            Step(c);
            return c;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in running) if (ReferenceEquals(c.owner, owner)) c.done = true;
        }

        internal static void Clear()
        {
            foreach (var c in running) c.done = true;
            running.Clear();
            invokes.Clear();
        }

        /// <summary>Advances the coroutine until its next wait, entering nested routines at once.</summary>
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction) && !HasWaitProperty(y))
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitingOn = y;
                // End-of-frame waits resume later in this frame if its end is still to come; the others next frame.
                bool endStillToCome = EngineHost.inFrame && !EngineHost.inEndOfFrame;
                c.resumeFrame = y is WaitForEndOfFrame && endStillToCome ? EngineHost.frame : EngineHost.frame + 1;
                if (y is WaitForSeconds w) c.waitUntil = Time.time + w.seconds;
                return;
            }
        }

        static bool HasWaitProperty(object y) => WaitProperty(y.GetType(), "keepWaiting") != null || WaitProperty(y.GetType(), "isDone") != null;

        static readonly Dictionary<(Type, string), PropertyInfo> waitProps = new Dictionary<(Type, string), PropertyInfo>();

        static PropertyInfo WaitProperty(Type t, string name)
        {
            if (!waitProps.TryGetValue((t, name), out var p))
            {
                p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
                if (p != null && p.PropertyType != typeof(bool)) p = null;
                waitProps[(t, name)] = p;
            }
            return p;
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            var y = c.waitingOn;
            if (y is WaitForEndOfFrame) return endOfFrame && EngineHost.frame >= c.resumeFrame;
            if (endOfFrame) return false;
            switch (y)
            {
                case null: return EngineHost.frame >= c.resumeFrame;
                case WaitForSeconds _: return EngineHost.frame >= c.resumeFrame && Time.time >= c.waitUntil;
                case Coroutine other: return other.done;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                case AsyncOperation op: return op.isDone;
            }
            // Any other yielded object with a public bool keepWaiting or isDone property is polled
            // by reflection here until it reports the wait over; Unity waits one frame for an
            // object it does not know.
            var keep = WaitProperty(y.GetType(), "keepWaiting");
            if (keep != null) return !(bool)keep.GetValue(y);
            var isDone = WaitProperty(y.GetType(), "isDone");
            if (isDone != null) return (bool)isDone.GetValue(y);
            return EngineHost.frame >= c.resumeFrame;
        }

        /// <summary>Resumes every coroutine whose wait is over (the end-of-frame ones in their own pass).</summary>
        internal static void RunPass(bool endOfFrame)
        {
            foreach (var c in running.ToArray())
            {
                if (c.done || c.owner.destroyed) { c.done = true; continue; }
                bool ready;
                try { ready = Ready(c, endOfFrame); }
                catch (Exception e) { Debug.LogException(e); c.done = true; continue; }
                if (ready) Step(c);
            }
            running.RemoveAll(c => c.done);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
            => invokes.Add(new InvokeCall { owner = owner, method = method, due = Time.time + time, repeat = repeat });

        internal static void CancelInvokes(MonoBehaviour owner, string method)
            => invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));

        internal static void RunInvokes()
        {
            foreach (var call in invokes.ToArray())
            {
                if (call.owner.destroyed) { invokes.Remove(call); continue; }
                if (Time.time < call.due || !invokes.Contains(call)) continue;
                if (call.repeat > 0) call.due += call.repeat;
                else invokes.Remove(call);
                EngineHost.Send(call.owner, call.method);
            }
        }
    }
}
