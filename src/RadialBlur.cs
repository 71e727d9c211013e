/*
 * Post effect that passes a blur gradient texture from GraphicsManager and five tunable values to
 * its material each frame, then draws the frame through that material in a single blit.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Image Effects/Radial Blur")]
public class RadialBlur : UnityStandardAssets.ImageEffects.ImageEffectBase
{
	public float Exposure = 0.6f;
	public float Decay = 0.93f;
	public float Density = 0.96f;
	public float Weight = 0.4f;
	public float Clamp = 1f;

	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		material.shader = shader;

	    material.SetTexture("_BlurTex", GraphicsManager.instance.BlurGradient);
	    material.SetFloat("fExposure", Exposure);
	    material.SetFloat("fDecay", Decay);
	    material.SetFloat("fDensity", Density);
		material.SetFloat("fWeight", Weight);
		material.SetFloat("fClamp", Clamp);
		Graphics.Blit(source, destination, material);
	}
}
