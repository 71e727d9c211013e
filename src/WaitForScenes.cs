/*
 * Pauses all audio and persists across scene loads. On the gameplay scene it unpauses after 0.1
 * seconds and destroys itself; on other scenes it does so at once only if DestroyOnLoad is set.
 */
using System;
using System.Collections;
using UnityEngine;

public class WaitForScenes : MonoBehaviour
{
	public bool DestroyOnLoad = true;

	private void Start()
	{
		AudioListener.pause = true;
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
	}

	private void OnLevelWasLoaded(int level)
	{
		if (level == SpawnPlayer.GameplayID)
		{
			StartCoroutine(wait());
		}
		else if (DestroyOnLoad)
		{
			AudioListener.pause = false;
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private IEnumerator wait()
	{
		base.enabled = true;
		yield return new WaitForSeconds(0.1f);
		AudioListener.pause = false;
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
