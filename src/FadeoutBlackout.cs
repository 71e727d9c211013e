/*
 * Fades an Image from black to clear over one second of unscaled time after a half-second hold,
 * then destroys its whole root object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FadeoutBlackout : MonoBehaviour
{
	Image image;
	private float counter = -0.5f;

	void Start()
	{
		image = GetComponent<Image>();
		image.color = Color.black;
	}

	void Update()
	{
		counter += Time.unscaledDeltaTime;
		image.color = Color.Lerp(Color.black, Color.clear, Mathf.Clamp01(counter));
		if (counter > 1)
		{
			Destroy(transform.root.gameObject);
		}
	}
}
