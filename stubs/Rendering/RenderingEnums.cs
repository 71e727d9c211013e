// Engine stand-in: the UnityEngine.Rendering enums that the game's scripts use.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, ShadowsOnly = 3 }
    public enum LightShadowResolution { FromQualitySettings = -1, Low = 0 }
    public enum TextureDimension { None = 0, Tex2D = 2, Cube = 4 }
}
