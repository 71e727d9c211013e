/*
 * Watches the shared async scene load. Once progress reaches 0.9, where Unity holds a load that
 * may not yet activate, it shows a pulsing proceed prompt in place of the loading text, and a
 * mouse-button release activates the scene and restores time scale and audio.
 */
using UnityEngine;
using UnityEngine.UI;

public class WaitLoad : MonoBehaviour
{
	public GameObject root;

	public Text Proceed;

	public Text Loading;

	private bool press;

	private void Update()
	{
		AsyncOperation loading = LoadLevel.loading;
		if (loading == null)
		{
			return;
		}
		if (loading.progress >= 0.9f)
		{
			press = true;
		}
		if (press)
		{
			Loading.enabled = false;
			Proceed.enabled = true;
			// Alpha pulses between 0.5 and 1 on unscaled time, which runs regardless of time
			// scale.
			Proceed.color = new Color(1f, 1f, 1f, 0.5f + Mathf.PingPong(Time.unscaledTime, 0.5f));
			if (Input.GetMouseButtonUp(0))
			{
				loading.allowSceneActivation = true;
				Time.timeScale = 1f;
				AudioListener.pause = false;
			}
		}
	}
}
