// Engine stand-in: the host's part. The object registry, the frame loop (scene loads, Start,
// FixedUpdate and the physics step, Update, Invoke, coroutines, LateUpdate, the cameras'
// OnPreCull, end of frame, deferred destroys), and the calls a start or a test uses to drive it:
// Reset, Step, Run, scene contents, resources, input. The engine's state is global, as in the
// engine itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandIn
    {
        /// <summary>Length of one frame, in unscaled seconds. Fixed, so runs repeat exactly.</summary>
        public static float FrameTime = 1f / 60f;

        /// <summary>What each scene holds: a loaded scene runs its builder, which creates the
        /// scene's objects (scene files are not written).</summary>
        public static readonly Dictionary<string, Action<Scene>> SceneContents = new Dictionary<string, Action<Scene>>();

        /// <summary>Raised for every log line, with its kind.</summary>
        public static event Action<LogType, string> LogWritten;

        /// <summary>Set once Application.Quit ran; Run stops at the end of that frame.</summary>
        public static bool QuitRequested { get; internal set; }

        static List<GameObject> s_GameObjects = new List<GameObject>();
        static List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static bool s_Dirty;
        static List<(Object obj, float at)> s_Destroys = new List<(Object, float)>();
        internal static Scene SceneForNewObjects;

        // ---- registry ----
        internal static void Register(GameObject go) { s_GameObjects.Add(go); }
        internal static void RegisterBehaviour(MonoBehaviour mb) { s_Behaviours.Add(mb); }
        internal static void Forget(Object o) { s_Dirty = true; }
        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            Compact();
            return s_GameObjects.ToArray();
        }
        static void Compact()
        {
            if (!s_Dirty) return;
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Dirty = false;
        }

        internal static List<Object> FindAll(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object) || type.IsInterface)
                foreach (GameObject go in LiveGameObjects())
                {
                    if (go.m_Building || !includeInactive && !go.activeInHierarchy) continue;
                    if (type.IsInstanceOfType(go)) found.Add(go);
                    foreach (Component c in go.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) found.Add(c);
                }
            if (includeInactive) found.AddRange(Resources.Registered(type).Where(o => !found.Contains(o)));
            return found;
        }

        internal static void ScheduleDestroy(Object o, float t) { s_Destroys.Add((o, Time.time + t)); }

        // ---- the loop ----
        /// <summary>Runs the given number of frames.</summary>
        public static void Step(int frames = 1) { for (int i = 0; i < frames; i++) Frame(); }

        /// <summary>Runs frames for the given unscaled seconds.</summary>
        public static void RunSeconds(float seconds) { Step(Mathf.CeilToInt(seconds / FrameTime - 1e-4f)); }

        /// <summary>Runs frames until the condition holds, at most maxFrames; returns whether it holds.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        static MonoBehaviour[] Behaviours()
        {
            Compact();
            return s_Behaviours.ToArray();
        }

        static void CallAll(string method)
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (mb.m_Started && mb.isActiveAndEnabled) Messages.Call(mb, method);
        }

        static void Starts()
        {
            foreach (MonoBehaviour mb in Behaviours())
                if (!mb.m_Started && mb.isActiveAndEnabled)
                {
                    mb.m_Started = true;
                    Messages.Call(mb, "Start");
                }
        }

        public static void Frame()
        {
            Time.BeginFrame(FrameTime);
            Input.BeginFrame();
            // Loads are integrated early in the frame, as the engine does: a loaded scene's
            // objects start and update in the frame they arrive.
            SceneManager.Process();
            Starts();
            while (Time.NextFixedStep())
            {
                Time.s_InFixed = true;
                CallAll("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Coroutines.Run(Phase.FixedUpdate);
                Time.s_InFixed = false;
                Starts();
            }
            CallAll("Update");
            Timers.Run();
            Coroutines.Run(Phase.Update);
            Starts();
            CallAll("LateUpdate");
            Camera.RenderAll();
            Coroutines.Run(Phase.EndOfFrame);
            DestroyDue();
        }

        static void DestroyDue()
        {
            while (true)
            {
                var due = s_Destroys.Where(d => d.at <= Time.time).ToList();
                if (due.Count == 0) break;
                s_Destroys.RemoveAll(d => d.at <= Time.time);
                foreach (var d in due) if (!Object.IsNull(d.obj)) d.obj.DestroyNow();
            }
        }

        /// <summary>Clears the engine's state for a new run: objects, scenes, time, input,
        /// resources, and the PlayerPrefs folder (null: a new empty folder of its own).</summary>
        public static void Reset(string prefsFolder = null)
        {
            foreach (GameObject go in s_GameObjects.ToArray()) go.m_Destroyed = true;
            foreach (MonoBehaviour mb in s_Behaviours.ToArray()) mb.m_Destroyed = true;
            s_GameObjects = new List<GameObject>();
            s_Behaviours = new List<MonoBehaviour>();
            s_Destroys = new List<(Object, float)>();
            Coroutines.Reset();
            Timers.Reset();
            Time.Reset();
            Input.Reset();
            Resources.Reset();
            Random.Reset();
            Physics.Reset();
            RenderingStandIn.Reset();
            EventSystems.EventSystem.Reset();
            Application.Reset();
            Debug.Reset();
            AudioListener.Reset();
            Purchasing.StandInStore.Reset();
            Advertisements.StandInAds.Reset();
            global::AndroidPermissionsManager.Reset();
            SceneContents.Clear();
            QuitRequested = false;
            SceneManager.Reset();
            PlayerPrefs.SetFolder(prefsFolder ?? Path.Combine(Path.GetTempPath(), "standin-prefs-" + Guid.NewGuid().ToString("N")));
            ResetHook?.Invoke();
        }

        /// <summary>Other stand-in parts clear their state here on Reset.</summary>
        internal static event Action ResetHook;

        /// <summary>Puts every static field of the given assembly back to its first value, as
        /// a new run of the player starts with fresh statics: fields are cleared, then each type's
        /// static initializer runs again.</summary>
        public static void ReloadStatics(Assembly assembly)
        {
            foreach (Type t in assembly.GetTypes())
            {
                if (t.IsGenericTypeDefinition) continue;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral && !f.IsInitOnly) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            }
            foreach (Type t in assembly.GetTypes())
                if (!t.IsGenericTypeDefinition && t.TypeInitializer != null)
                    try { RunAgain(t.TypeInitializer); } catch (Exception) { }
        }

        /// <summary>Runs a type's static initializer once more. Reflection runs it only the first
        /// time (later Invokes do nothing), so it is called through its code pointer.</summary>
        static void RunAgain(ConstructorInfo initializer)
        {
            var method = new DynamicMethod("RunAgain", typeof(void), Type.EmptyTypes, typeof(StandIn).Module, true);
            ILGenerator il = method.GetILGenerator();
            il.Emit(OpCodes.Ldc_I8, initializer.MethodHandle.GetFunctionPointer().ToInt64());
            il.Emit(OpCodes.Conv_I);
            il.EmitCalli(OpCodes.Calli, CallingConventions.Standard, typeof(void), Type.EmptyTypes, null);
            il.Emit(OpCodes.Ret);
            ((Action)method.CreateDelegate(typeof(Action)))();
        }

        internal static void Write(LogType type, string text)
        {
            LogWritten?.Invoke(type, text);
        }

        // ---- input, set by the caller ----
        public static void SetAxis(string axis, float value) { Input.s_Axes[axis] = value; }
        public static void SetButton(string button, bool pressed) { Input.Set(Input.s_Buttons, button, pressed); }
        public static void SetKey(KeyCode key, bool pressed) { Input.Set(Input.s_Keys, key, pressed); }
        public static void SetMouseButton(int button, bool pressed) { Input.Set(Input.s_Mouse, button, pressed); }
        public static void SetTouches(params Touch[] touches) { Input.s_Touches = touches; }
        public static void SetAcceleration(Vector3 acceleration) { Input.s_Acceleration = acceleration; }
        public static void SetJoystickNames(params string[] names) { Input.s_Joysticks = names; }

        /// <summary>Builds a prefab: a hierarchy that lives among the assets, gets no messages and
        /// stays through scene loads; Instantiate brings copies of it to life. Every GameObject
        /// created inside build belongs to the prefab.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build = null)
        {
            bool outer = PrefabMode;
            PrefabMode = true;
            try
            {
                var root = new GameObject(name);
                build?.Invoke(root);
                return root;
            }
            finally { PrefabMode = outer; }
        }
        internal static bool PrefabMode;

        /// <summary>Registers what Resources.Load returns for a path.</summary>
        public static void AddResource(string path, Object asset) { Resources.Add(path, asset); }

        /// <summary>Missing art: registers a blank asset of the type, named after the path (a prefab
        /// is built with Prefab and registered with AddResource).</summary>
        public static T AddPlaceholder<T>(string path) where T : Object
        {
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = path;
            Resources.Add(path, asset);
            return asset;
        }
    }
}
