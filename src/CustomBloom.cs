/*
 * Applies a bloom post effect: the frame is drawn through a helper material into a quarter-size
 * buffer, then combined with the original frame by this effect's material.
 */
using System;

using UnityEngine;


[ExecuteInEditMode()]
[AddComponentMenu("Image Effects/Custom Bloom")]
public class CustomBloom : UnityStandardAssets.ImageEffects.ImageEffectBase {

	[Range(0.0f, 2.0f)]
	public float Intensity = 0.8f;

	[Range(0.0f, 1.0f)]
	public float Threshold = 0.9f;

	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		material.shader = shader;
		
		// These are global shader values, so any shader can read them without per-material setup.
		Shader.SetGlobalFloat("_BloomIntensity", Intensity);
		Shader.SetGlobalFloat("_BloomThreshold", Threshold);

		// Integer division: 1920x1080 gives 480x270. The buffer is released after the final blit.
		RenderTexture temporary = RenderTexture.GetTemporary(Screen.width / 4, Screen.height / 4, 0, source.format);
		temporary.filterMode = FilterMode.Bilinear;

		Graphics.Blit(source, temporary, GraphicsManager.instance.CustomBloomHelper);
		material.SetTexture("_BlurTex", temporary);
		Graphics.Blit(source, destination, material);
	
		RenderTexture.ReleaseTemporary(temporary);
	}
}
