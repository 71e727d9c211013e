/*
 * Every two seconds while enabled, plays the train sound if the player is inside a box in the
 * train's local space (within 5 sideways, 50 along and 10 vertically of its origin); otherwise it
 * plays with a 15% chance.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof(AudioSource))]
public class TrainSounds : MonoBehaviour 
{
	private AudioSource audio;
	private Transform m_transform;

	void OnEnable ()
	{
		StartCoroutine(CheckTrain());
	}

	IEnumerator CheckTrain ()
	{
		if (!audio)
			audio = GetComponent <AudioSource>();
		audio.loop = false;

		m_transform = transform;

		while (true)
		{
			Vector3 pos = m_transform.InverseTransformPoint(CarPhysics.PlayerTransform.position);

			if (Mathf.Abs(pos.x) < 5f && Mathf.Abs(pos.z) < 50f && Mathf.Abs(pos.y) < 10f)
			{
				audio.Play();
			}
			else if (Random.value < 0.15f)
			{
				audio.Play();
			}

			yield return new WaitForSeconds(2f);
		}
	}

	void OnDisable ()
	{
		StopAllCoroutines();
	}
}
