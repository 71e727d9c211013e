using UnityEngine;

public class ActivateWithMe : MonoBehaviour
{
	public GameObject[] Objects;

	private void OnEnable()
	{
		for (int i = 0; i < Objects.Length; i++)
		{
			// Destroyed or empty slots are skipped.
			if ((bool)Objects[i])
			{
				Objects[i].SetActive(true);
			}
		}
	}

	private void OnDisable()
	{
		for (int i = 0; i < Objects.Length; i++)
		{
			if ((bool)Objects[i])
			{
				Objects[i].SetActive(false);
			}
		}
	}
}
