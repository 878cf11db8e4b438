// Stand-in for Unity (UnityEngine.Events): lets the plug-in run here; not the engine. Events that store and invoke listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not carried over by Instantiate, as in Unity.
        [NonSerialized] private List<Delegate> m_calls = new List<Delegate>();

        private List<Delegate> Calls => m_calls ??= new List<Delegate>();
        protected void Add(Delegate call) => Calls.Add(call);
        protected Delegate[] Snapshot() => Calls.ToArray();

        public void RemoveAllListeners() => Calls.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void Invoke() { foreach (Delegate call in Snapshot()) ((UnityAction)call)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) { foreach (Delegate call in Snapshot()) ((UnityAction<T0>)call)(arg0); }
    }
}
