// Engine stand-in: UnityEngine.Resources. Load returns what the start or a test registered under
// a path (StandIn.AddResource); a path nobody registered answers null, as a missing asset does in
// the engine (the project's art and prefabs are not written: a run registers blank ones).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        internal static void Reset() { s_Assets = new Dictionary<string, Object>(); }
        internal static void Add(string path, Object asset) { s_Assets[path] = asset; }
        internal static IEnumerable<Object> Registered(Type type)
        {
            var all = new List<Object>();
            foreach (Object o in s_Assets.Values)
            {
                if (o is GameObject go)
                {
                    if (type.IsInstanceOfType(go)) all.Add(go);
                    foreach (Transform t in go.transform.SelfAndDescendants())
                    {
                        if (t.gameObject != go && type.IsInstanceOfType(t.gameObject)) all.Add(t.gameObject);
                        all.AddRange(t.gameObject.m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)));
                    }
                }
                else if (type.IsInstanceOfType(o)) all.Add(o);
            }
            return all.Where(o => !Object.IsNull(o));
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!s_Assets.TryGetValue(path, out Object asset) || Object.IsNull(asset)) return null;
            if (systemTypeInstance.IsInstanceOfType(asset)) return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
            return null;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return StandIn.FindAll(typeof(T), true).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<Object> found = StandIn.FindAll(type, true);
            Array a = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) a.SetValue(found[i], i);
            return (Object[])a;
        }
        /// <summary>
        /// This returns an operation that is already done and frees nothing. Unity instead unloads
        /// assets that nothing references, over the frames that follow.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.Done(); }
    }
}
