// Engine stand-in: UnityEngine.Time. Frame time is a fixed step, so runs repeat exactly.
namespace UnityEngine
{
    public static class Time
    {
        static float s_Time, s_DeltaTime, s_Unscaled, s_UnscaledDelta, s_FixedTime;
        static float s_TimeScale = 1f;
        static float s_FixedDeltaTime = 0.02f;
        internal static bool s_InFixed;

        public static float time { get { return s_InFixed ? s_FixedTime : s_Time; } }
        public static float deltaTime { get { return s_InFixed ? s_FixedDeltaTime * s_TimeScale : s_DeltaTime; } }
        public static float unscaledTime { get { return s_Unscaled; } }
        public static float unscaledDeltaTime { get { return s_UnscaledDelta; } }
        /// <summary>
        /// Here realtimeSinceStartup is the sum of the fixed frame steps, the same as unscaledTime.
        /// In Unity it follows the wall clock from startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return s_Unscaled; } }
        public static float fixedTime { get { return s_FixedTime; } }
        public static float fixedDeltaTime { get { return s_FixedDeltaTime; } set { s_FixedDeltaTime = Mathf.Max(value, 0.0001f); } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = Mathf.Max(0, value); } }
        public static int frameCount { get; private set; }

        internal static void Reset()
        {
            s_Time = s_DeltaTime = s_Unscaled = s_UnscaledDelta = s_FixedTime = 0;
            s_TimeScale = 1; s_FixedDeltaTime = 0.02f; s_InFixed = false;
            maximumDeltaTime = 0.3333333f;
            frameCount = 0;
        }

        internal static void BeginFrame(float frame)
        {
            frameCount++;
            s_UnscaledDelta = frame;
            s_Unscaled += frame;
            s_DeltaTime = Mathf.Min(frame, maximumDeltaTime) * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        /// <summary>Advances fixed time by one step when it lags behind the frame's time.</summary>
        internal static bool NextFixedStep()
        {
            if (s_FixedTime + s_FixedDeltaTime > s_Time + 1e-5f) return false;
            s_FixedTime += s_FixedDeltaTime;
            return true;
        }
    }
}
