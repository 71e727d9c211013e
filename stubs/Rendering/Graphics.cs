// Engine stand-in: UnityEngine.Graphics (Blit draws nothing), Gizmos (no-ops, colour kept),
// StaticBatchingUtility (Combine: no-op), TextMesh (values kept), and the reset of the
// rendering statics for a new run.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot) { }
    }

    public sealed class TextMesh : Component
    {
        internal TextMesh() { }
        public string text { get; set; } = "";
    }

    /// <summary>Puts the rendering statics back to their first values (called by StandIn.Reset).</summary>
    internal static class RenderingStandIn
    {
        internal static void Reset()
        {
            Screen.Reset();
            QualitySettings.Reset();
            RenderSettings.Reset();
            Shader.Reset();
            Gizmos.color = Color.white;
            RenderTexture.active = null;
            Camera.current = null;
            SkidMarks.Enabled = true;
        }
    }
}
