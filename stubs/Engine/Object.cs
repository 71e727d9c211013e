// Engine stand-in: UnityEngine.Object, the base of every engine object, with the engine's null
// semantics (a destroyed object equals null), deferred Destroy, Instantiate and the finders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, NotEditable = 8, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        static int s_NextId;
        int m_InstanceID = ++s_NextId;
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return m_InstanceID; }
        public override int GetHashCode() { return m_InstanceID; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            StandIn.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored, so an asset is destroyed like any other object, where
        /// Unity refuses to destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) return;
            obj.DestroyNow();
        }
        /// <summary>Destroys this object now: for a GameObject its hierarchy with OnDisable and
        /// OnDestroy, for a component that component.</summary>
        internal virtual void DestroyNow() { m_Destroyed = true; StandIn.Forget(this); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.MoveToScene(SceneManagement.Scene.DontDestroy);
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, null, false, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, null, false, position, rotation); }

        static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // MemberwiseClone is shallow, so arrays, lists and other referenced objects stay
                // shared with the original unless OnCloned replaces them, whereas Unity copies an
                // asset through serialization and gives the clone its own lists and arrays.
                Object copy = (Object)original.MemberwiseClone();
                copy.ResetIdentity();
                copy.name = original.name + "(Clone)";
                copy.OnCloned(original);
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = Cloner.CloneHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            if (position.HasValue)
            {
                if (parent != null) t.SetParent(parent, true);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else
            {
                if (parent != null) t.SetParent(parent, worldPositionStays);
            }
            clone.ActivateNew();
            return original is GameObject ? clone : (Object)map[original];
        }

        /// <summary>Gives a shallow copy its own identity.</summary>
        internal void ResetIdentity()
        {
            m_InstanceID = ++s_NextId;
            m_Destroyed = false;
        }
        /// <summary>Lets a cloned asset copy what it must not share with the original.</summary>
        internal virtual void OnCloned(Object original) { }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type) { return StandIn.FindAll(type, false).ToArray(); }
    }
}

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Messages.Call(so, "Awake");
            Messages.Call(so, "OnEnable");
            return so;
        }
    }
}
