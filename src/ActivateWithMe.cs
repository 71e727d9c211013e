/*
 * Mirrors this component's enabled state onto every non-null object in Objects, activating them in
 * OnEnable and deactivating them in OnDisable.
 */
using UnityEngine;

public class ActivateWithMe : MonoBehaviour
{
	public GameObject[] Objects;

	private void OnEnable()
	{
		for (int i = 0; i < Objects.Length; i++)
		{
			if (Objects[i])
			{
				Objects[i].SetActive(true);
			}
		}
	}

	private void OnDisable()
	{
		for (int i = 0; i < Objects.Length; i++)
		{
			if (Objects[i])
			{
				Objects[i].SetActive(false);
			}
		}
	}
}
