// Stand-in for the Unity engine (UnityEngine.Events): only the types and members the project calls.
// Real: listeners added at run time are kept and called in order by Invoke (there are no editor-set
// persistent listeners). A listener's exception reaches the caller, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();

        internal void Add(Delegate d) { if (d != null) listeners.Add(d); }
        internal void Remove(Delegate d) => listeners.RemoveAll(x => x.Equals(d));

        public void RemoveAllListeners() => listeners.Clear();

        /// <summary>Calls each listener in order (those added during the call wait for the next one).</summary>
        internal void Call(Action<Delegate> call)
        {
            foreach (var d in listeners.ToArray()) call(d);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() => Call(d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) => Call(d => ((UnityAction<T0>)d)(arg0));
    }
}
