// Engine stand-in: UnityEngine.GameObject with its components, activation (Awake/OnEnable/
// OnDisable through the hierarchy), tags, layers, scenes, finders and messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        bool m_ActiveSelf = true;
        internal Scene m_Scene;
        /// <summary>True while Instantiate is still building the clone: no messages yet.</summary>
        internal bool m_Building;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool building)
        {
            this.name = name;
            m_Building = building || StandIn.PrefabMode;
            m_Scene = StandIn.PrefabMode ? Scene.Assets : StandIn.SceneForNewObjects;
            m_Transform = new Transform();
            m_Transform.Attach(this);
            m_Components.Add(m_Transform);
            StandIn.Register(this);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is accepted as a layer here, whereas Unity reports an error for a value outside
        /// 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, which throws when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }
        public Scene scene { get { return transform.root.gameObject.m_Scene; } }
        internal void MoveToScene(Scene s) { m_Scene = s; }

        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf || m_Building) return false;
                Transform p = m_Transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            // A destroyed object ignores SetActive silently here, whereas Unity throws
            // MissingReferenceException for a call on a destroyed GameObject.
            if (m_ActiveSelf == value || m_Destroyed) return;
            m_ActiveSelf = value;
            Lifecycle.Refresh(this);
        }

        internal void SetActiveSilently(bool value) { m_ActiveSelf = value; }

        /// <summary>Ends Instantiate's building phase and sends Awake/OnEnable to the clone.</summary>
        internal void ActivateNew()
        {
            if (StandIn.PrefabMode) return;
            foreach (Transform t in m_Transform.SelfAndDescendants()) t.gameObject.m_Building = false;
            Lifecycle.Refresh(this);
        }

        // ---- components ----
        public Component AddComponent(Type componentType)
        {
            foreach (var req in componentType.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>())
                foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && GetComponent(r) == null) AddComponent(r);
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(Transform)) return m_Transform;
                return m_Transform.ReplaceWith((Transform)Activator.CreateInstance(componentType, true));
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(c);
            Lifecycle.ComponentAdded(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        internal void AttachComponent(Component c)
        {
            c.Attach(this);
            m_Components.Add(c);
            if (c is MonoBehaviour mb) StandIn.RegisterBehaviour(mb);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public T[] GetComponents<T>() { return Comps(typeof(T)).Cast<T>().ToArray(); }
        internal IEnumerable<Component> Comps(Type type) { return m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToList(); }

        public Component GetComponentInChildren(Type type, bool includeInactive) { return InChildren(type, includeInactive).FirstOrDefault(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        internal IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            foreach (Transform t in m_Transform.SelfAndDescendants())
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                list.AddRange(t.gameObject.Comps(type));
            }
            return list;
        }

        public Component GetComponentInParent(Type type, bool includeInactive) { return InParent(type, includeInactive).FirstOrDefault(); }
        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
        internal IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                list.AddRange(t.gameObject.Comps(type));
            }
            return list;
        }

        // ---- messages ----
        public void SendMessage(string methodName) { Messages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { Messages.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { Messages.Send(this, methodName, null, false, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Messages.Send(this, methodName, value, true, options); }
        public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { SendMessageUpwards(methodName, value, true, options); }
        void SendMessageUpwards(string methodName, object value, bool hasValue, SendMessageOptions options)
        {
            bool any = false;
            for (Transform t = m_Transform; t != null; t = t.parent)
                any |= Messages.Send(t.gameObject, methodName, value, hasValue, SendMessageOptions.DontRequireReceiver);
            if (!any && options == SendMessageOptions.RequireReceiver) Messages.NoReceiver(this, methodName);
        }
        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, true, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, false, options); }
        void BroadcastMessage(string methodName, object value, bool hasValue, SendMessageOptions options)
        {
            bool any = false;
            foreach (Transform t in m_Transform.SelfAndDescendants())
                if (t.gameObject.activeInHierarchy)
                    any |= Messages.Send(t.gameObject, methodName, value, hasValue, SendMessageOptions.DontRequireReceiver);
            if (!any && options == SendMessageOptions.RequireReceiver) Messages.NoReceiver(this, methodName);
        }

        // ---- finders ----
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject root in StandIn.LiveGameObjects())
                {
                    if (root.transform.parent != null || root.name != first || !root.activeInHierarchy) continue;
                    if (slash < 0) return root;
                    Transform t = root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return StandIn.LiveGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        /// <summary>
        /// A tag that is not defined finds nothing here and gives null, unlike Unity, which throws
        /// for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { return StandIn.LiveGameObjects().FirstOrDefault(g => g.m_Tag == tag && g.activeInHierarchy); }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Transform parent = m_Transform.parent;
            Lifecycle.DestroyHierarchy(this);
            if (parent != null) parent.RemoveChild(m_Transform);
        }
    }

}
