// Engine stand-in: UnityEngine.Events (UnityEvent, UnityAction) with runtime listeners only. The
// events are not [Serializable] here, so Instantiate does not share one between clones: a clone
// gets the new empty event its constructor makes.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Calls = new List<Delegate>();
        internal void Add(Delegate call) { if (call != null) m_Calls.Add(call); }
        internal void Remove(Delegate call) { m_Calls.RemoveAll(c => c.Equals(call)); }
        internal Delegate[] Calls() { return m_Calls.ToArray(); }
        public void RemoveAllListeners() { m_Calls.Clear(); }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }
        public void Invoke() { foreach (Delegate d in Calls()) ((UnityAction)d)(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void Invoke(T0 arg0) { foreach (Delegate d in Calls()) ((UnityAction<T0>)d)(arg0); }
    }
}
