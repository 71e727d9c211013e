// Engine stand-in: UnityEngine.Light (a behaviour holding its settings), its enums, and
// LODGroup/LOD (the levels kept as set).
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum LightShadows { None = 0, Soft = 2 }

    public sealed class Light : Behaviour
    {
        internal Light() { }
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public LightShadowResolution shadowResolution { get; set; } = LightShadowResolution.FromQualitySettings;
        public float shadowBias { get; set; } = 0.05f;
        public float shadowNormalBias { get; set; } = 0.4f;
        public float shadowNearPlane { get; set; } = 0.2f;
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
            fadeTransitionWidth = 0f;
        }
    }

    /// <summary>
    /// Unity hides the renderers of every level but the one chosen by the object's screen height.
    /// Here the levels are only stored, and no renderer is hidden.
    /// </summary>
    public class LODGroup : Component
    {
        LOD[] m_LODs = new LOD[0];
        internal LODGroup() { }
        public LOD[] GetLODs() { return Copy(m_LODs); }
        public void SetLODs(LOD[] lods) { m_LODs = Copy(lods); }
        static LOD[] Copy(LOD[] lods)
        {
            var c = new LOD[lods.Length];
            for (int i = 0; i < c.Length; i++) c[i] = new LOD(lods[i].screenRelativeTransitionHeight, (Renderer[])lods[i].renderers?.Clone()) { fadeTransitionWidth = lods[i].fadeTransitionWidth };
            return c;
        }
    }
}
