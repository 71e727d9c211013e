// Engine stand-in: UnityEngine.Input. Axes, buttons, keys, mouse, touches and acceleration read
// from state that the start or a test sets through StandIn (an unknown axis reads 0).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        internal static Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        internal static Dictionary<object, bool> s_Buttons = new Dictionary<object, bool>(), s_Keys = new Dictionary<object, bool>(), s_Mouse = new Dictionary<object, bool>();
        static Dictionary<object, bool> s_Previous = new Dictionary<object, bool>(), s_Current = new Dictionary<object, bool>();
        internal static Vector3 s_Acceleration;
        internal static Touch[] s_Touches = new Touch[0];
        internal static string[] s_Joysticks = new string[0];

        internal static void Reset()
        {
            s_Axes.Clear(); s_Buttons.Clear(); s_Keys.Clear(); s_Mouse.Clear(); s_Previous.Clear(); s_Current.Clear();
            s_Acceleration = Vector3.zero;
            s_Touches = new Touch[0];
            s_Joysticks = new string[0];
        }
        internal static void Set(Dictionary<object, bool> table, object id, bool pressed) { table[id] = pressed; }

        /// <summary>Takes this frame's snapshot, so Down and Up hold for the one frame of the change.</summary>
        internal static void BeginFrame()
        {
            s_Previous = s_Current;
            s_Current = new Dictionary<object, bool>();
            foreach (var kv in s_Buttons) s_Current[("b", kv.Key)] = kv.Value;
            foreach (var kv in s_Keys) s_Current[("k", kv.Key)] = kv.Value;
            foreach (var kv in s_Mouse) s_Current[("m", kv.Key)] = kv.Value;
        }
        static bool Now(string kind, object id) { return s_Current.TryGetValue((kind, id), out bool v) && v; }
        static bool Before(string kind, object id) { return s_Previous.TryGetValue((kind, id), out bool v) && v; }

        /// <summary>
        /// An axis that was never set reads 0 here, unlike Unity, which throws an ArgumentException
        /// for an axis not set up in the Input Manager.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return s_Axes.TryGetValue(axisName, out float v) ? v : 0f; }
        /// <summary>
        /// An unknown button reads false here, where Unity throws as it does for an unknown axis.
        /// </summary>
        public static bool GetButton(string buttonName) { return Now("b", buttonName); }
        public static bool GetKey(KeyCode key) { return Now("k", key); }
        public static bool GetKeyDown(KeyCode key) { return Now("k", key) && !Before("k", key); }
        public static bool GetKeyUp(KeyCode key) { return !Now("k", key) && Before("k", key); }
        public static bool GetMouseButtonUp(int button) { return !Now("m", button) && Before("m", button); }
        public static int touchCount { get { return s_Touches.Length; } }
        public static Touch GetTouch(int index) { return s_Touches[index]; }
        public static Vector3 acceleration { get { return s_Acceleration; } }
        public static string[] GetJoystickNames() { return (string[])s_Joysticks.Clone(); }
    }
}
