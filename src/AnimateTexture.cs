/*
 * Scrolls a material's texture by adding speed times frame time (unscaled when runWhenPaused is
 * set) to a phase. It writes that phase as a horizontal or vertical main-texture offset, or as the
 * shader's _Offset float, and also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimateTexture : MonoBehaviour
{
	[SerializeField]
	public enum animationType { Horizontal, Vertical, Offset }

	private float anim;
	public Material material;
	public float speed;
	public animationType AnimationType;
	public bool runWhenPaused;

	// Update is called once per frame
	void Update()
	{
		if (!runWhenPaused)
		{
			anim += Time.deltaTime * speed;
		}
		else
		{
			anim += Time.unscaledDeltaTime * speed;
		}


		// Keeps only the fractional part so the phase stays in [0,1); 2.3 becomes 0.3.
		anim = anim - Mathf.Floor(anim);

		switch (AnimationType)
		{
			case animationType.Horizontal:
				material.mainTextureOffset = new Vector2(anim, 0);
				break;
			case animationType.Vertical:
				material.mainTextureOffset = new Vector2(0, anim);
				break;
			default:
				material.SetFloat("_Offset", anim);
				break;
		}
	}
}
