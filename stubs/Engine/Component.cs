// Engine stand-in: UnityEngine.Component, Behaviour and MonoBehaviour: the component model, the
// script messages' state (awake, enabled, started), coroutines and Invoke.
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_LiveSent;
        internal virtual void Attach(GameObject go) { m_GameObject = go; }

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject?.m_Transform; } }
        public override string name { get { return m_GameObject != null ? m_GameObject.name : base.name; } set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }

        public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
        public void SendMessageUpwards(string methodName) { m_GameObject.SendMessageUpwards(methodName); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessageUpwards(methodName, value, options); }
        public void BroadcastMessage(string methodName) { m_GameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { m_GameObject.BroadcastMessage(methodName, parameter); }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            // Destroying a Transform destroys its whole object in this stub, unlike Unity, which
            // refuses to destroy a Transform and logs an error.
            if (this is Transform) { m_GameObject.DestroyNow(); return; }
            Lifecycle.DestroyComponent(this);
        }

        // Engine components (colliders, renderers, ...) hear of their activation here.
        internal virtual void OnEngineEnable() { }
        internal virtual void OnEngineDisable() { }
        /// <summary>True while the component takes part in the world: its object is active and,
        /// for a behaviour, it is enabled.</summary>
        internal virtual bool IsLive { get { return m_GameObject != null && !m_Destroyed && m_GameObject.activeInHierarchy; } }

        /// <summary>The own enabled flag of behaviours, colliders and renderers.</summary>
        internal bool m_Enabled = true;
        internal void SetEnabled(bool value)
        {
            if (m_Enabled == value) return;
            m_Enabled = value;
            Lifecycle.RefreshComponent(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Awoken;
        public bool enabled { get { return m_Enabled; } set { SetEnabled(value); } }
        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && !m_Destroyed; } }
        internal override bool IsLive { get { return isActiveAndEnabled; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }
        public void StopAllCoroutines() { Coroutines.StopAll(this); }

        public void Invoke(string methodName, float time) { Timers.Add(this, methodName, time, -1); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Timers.Add(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Timers.Cancel(this, null); }
        public void CancelInvoke(string methodName) { Timers.Cancel(this, methodName); }
    }
}
