// Engine stand-in: the script messages. Activation (Awake, OnEnable, OnDisable), destruction
// (OnDisable, OnDestroy), messages by name through reflection (private methods too) and the
// cloning of a hierarchy for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        public static void Refresh(GameObject go)
        {
            foreach (Transform t in go.transform.SelfAndDescendants())
                foreach (Component c in t.gameObject.m_Components.ToArray())
                    RefreshComponent(c);
        }

        public static void ComponentAdded(Component c)
        {
            if (!c.m_GameObject.m_Building) RefreshComponent(c);
        }

        public static void RefreshComponent(Component c)
        {
            if (c.m_Destroyed || c.m_GameObject == null || c.m_GameObject.m_Building) return;
            bool active = c.m_GameObject.activeInHierarchy;
            var b = c as Behaviour;
            if (b != null && active && !b.m_Awoken)
            {
                b.m_Awoken = true;
                if (b is MonoBehaviour) Messages.Call(b, "Awake");
                if (c.m_Destroyed) return;
                active = c.m_GameObject.activeInHierarchy;
            }
            bool live = c.IsLive;
            if (live && !c.m_LiveSent)
            {
                c.m_LiveSent = true;
                c.OnEngineEnable();
                if (c is MonoBehaviour) Messages.Call(c, "OnEnable");
            }
            else if (!live && c.m_LiveSent)
            {
                c.m_LiveSent = false;
                if (c is MonoBehaviour) Messages.Call(c, "OnDisable");
                c.OnEngineDisable();
            }
            if (!active && c is MonoBehaviour mb) Coroutines.StopAll(mb);
        }

        public static void DestroyHierarchy(GameObject go)
        {
            List<Transform> all = go.transform.SelfAndDescendants().ToList();
            foreach (Transform t in all)
                foreach (Component c in t.gameObject.m_Components.ToArray())
                    SendDisable(c);
            foreach (Transform t in all)
                foreach (Component c in t.gameObject.m_Components.ToArray())
                    SendDestroy(c);
            foreach (Transform t in all)
            {
                t.gameObject.m_Destroyed = true;
                StandIn.Forget(t.gameObject);
            }
        }

        public static void DestroyComponent(Component c)
        {
            SendDisable(c);
            SendDestroy(c);
            c.m_GameObject.m_Components.Remove(c);
        }

        static void SendDisable(Component c)
        {
            if (c.m_Destroyed || !c.m_LiveSent) return;
            c.m_LiveSent = false;
            if (c is MonoBehaviour) Messages.Call(c, "OnDisable");
            c.OnEngineDisable();
        }

        static void SendDestroy(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.m_Awoken) Messages.Call(c, "OnDestroy");
                Coroutines.StopAll(mb);
                Timers.Cancel(mb, null);
            }
            c.m_Destroyed = true;
            StandIn.Forget(c);
        }
    }

    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Methods = new Dictionary<(Type, string), MethodInfo[]>();

        public static MethodInfo[] Find(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out MethodInfo[] found)) return found;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod));
            found = list.ToArray();
            s_Methods[(type, name)] = found;
            return found;
        }

        static MethodInfo Pick(MethodInfo[] methods, object value, bool hasValue)
        {
            if (hasValue)
                foreach (MethodInfo m in methods)
                {
                    var ps = m.GetParameters();
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
                }
            foreach (MethodInfo m in methods) if (m.GetParameters().Length == 0) return m;
            if (!hasValue)
                foreach (MethodInfo m in methods)
                {
                    var ps = m.GetParameters();
                    if (ps[0].HasDefaultValue) return m;
                }
            return null;
        }

        /// <summary>Sends a message to one script, as the engine does: an IEnumerator result runs
        /// as a coroutine. Returns whether the script has the method.</summary>
        public static bool Call(Object target, string name, object value = null, bool hasValue = false)
        {
            MethodInfo m = Pick(Find(target.GetType(), name), value, hasValue);
            if (m == null) return false;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { hasValue ? value : m.GetParameters()[0].DefaultValue };
            object r;
            try { r = m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return true; }
            if (r is IEnumerator routine && target is MonoBehaviour mb) Coroutines.Start(mb, routine);
            return true;
        }

        public static bool Send(GameObject go, string name, object value, bool hasValue, SendMessageOptions options)
        {
            bool any = false;
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour && !c.m_Destroyed)
                    any |= Call(c, name, value, hasValue);
            if (!any && options == SendMessageOptions.RequireReceiver) NoReceiver(go, name);
            return any;
        }

        public static void NoReceiver(Object o, string name)
        {
            Debug.LogError("SendMessage " + name + " has no receiver!");
        }
    }

    /// <summary>Instantiate's copy of a hierarchy: new objects and components whose serialized
    /// fields are copied, with references into the hierarchy pointed at the copies.</summary>
    internal static class Cloner
    {
        public static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var pairs = new List<(Component, Component)>();
            GameObject clone = CloneObject(source, null, map, pairs);
            Transform st = source.transform;
            clone.transform.localScale = st.localScale;
            clone.transform.position = st.position;
            clone.transform.rotation = st.rotation;
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            foreach (var (from, to) in pairs) to.OnCloned(from);
            return clone;
        }

        static GameObject CloneObject(GameObject source, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name, true);
            go.tag = source.tag;
            go.layer = source.layer;
            go.isStatic = source.isStatic;
            go.hideFlags = source.hideFlags;
            if (!source.activeSelf) go.SetActiveSilently(false);
            map[source] = go;
            Transform st = source.transform;
            if (st.GetType() != typeof(Transform)) go.transform.ReplaceWith((Transform)Activator.CreateInstance(st.GetType(), true));
            Transform t = go.transform;
            map[st] = t;
            pairs.Add((st, t));
            if (parent != null) t.SetParentRaw(parent);
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(copy);
                copy.m_Enabled = c.m_Enabled;
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in st.Children())
                CloneObject(child.gameObject, t, map, pairs);
            return go;
        }

        static readonly HashSet<Type> s_Stop = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(object) };

        public static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && !s_Stop.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f, t)) f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
        }

        static bool IsEngine(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static bool Serialized(FieldInfo f, Type owner)
        {
            if (f.IsNotSerialized || f.IsLiteral || f.IsInitOnly) return false;
            if (!IsEngine(owner) && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return SerializableType(f.FieldType);
        }

        static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (v is Object o) return map.TryGetValue(o, out object c) ? c : o;
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || depth > 8) return v;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) list.Add(CopyValue(e, map, depth + 1));
                return list;
            }
            if (t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t))
            {
                // Unlike Unity, which builds a nested serializable object through its constructor
                // and copies only its public or [SerializeField] fields, this skips the
                // constructor and copies every instance field not marked [NonSerialized], private
                // and readonly ones included.
                object copy = t.IsValueType ? v : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                for (Type bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
                    foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsNotSerialized && !f.IsLiteral) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
                return copy;
            }
            return v;
        }
    }
}
