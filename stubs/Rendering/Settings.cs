// Engine stand-in: UnityEngine.QualitySettings (the engine's six default levels; setting a level
// applies its LOD bias) and RenderSettings (values kept).
namespace UnityEngine
{
    public static class QualitySettings
    {
        static readonly string[] s_Names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        static readonly float[] s_LodBias = { 0.3f, 0.4f, 0.7f, 1f, 1.5f, 2f };
        const int DefaultLevel = 5;
        static int s_Level = DefaultLevel;

        public static float lodBias { get; set; } = s_LodBias[DefaultLevel];

        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        /// <summary>
        /// applyExpensiveChanges is ignored in this stub; in Unity it decides whether costly
        /// changes such as anti-aliasing are applied at once.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
            lodBias = s_LodBias[s_Level];
        }

        internal static void Reset() { SetQualityLevel(DefaultLevel); }
    }

    public static class RenderSettings
    {
        static readonly Color DefaultSky = new Color(0.212f, 0.227f, 0.259f), DefaultEquator = new Color(0.114f, 0.125f, 0.133f), DefaultGround = new Color(0.047f, 0.043f, 0.035f);
        public static Color ambientSkyColor { get; set; } = DefaultSky;
        public static Color ambientEquatorColor { get; set; } = DefaultEquator;
        public static Color ambientGroundColor { get; set; } = DefaultGround;

        internal static void Reset()
        {
            ambientSkyColor = DefaultSky;
            ambientEquatorColor = DefaultEquator;
            ambientGroundColor = DefaultGround;
        }
    }
}
