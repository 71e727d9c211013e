/*
 * Each physics step checks whether any car of the linked train has its position inside the bounds
 * box, found by name when no train is assigned. While one does, it plays the sound, shows the
 * blocker and switches the two lights every 0.25 s. Otherwise sound, blocker and lights are all
 * off.
 */
using UnityEngine;

public class RailroadCrossing : MonoBehaviour
{
	public Train train;
	public string m_train;
	public GameObject Blocker;
	public GameObject Light1;
	public GameObject Light2;
	public AudioSource audioSource;
	public BoxCollider bounds;
	void Start()
	{
		if(!train)
		{
			train = GameObjectExtension.Find(m_train).GetComponent<Train>();
		}
		// The collider is switched off; FixedUpdate only passes it to PointInOABB as a region.
		bounds.enabled = false;
	}
	float state;
	bool isOn;
	void FixedUpdate()
	{
		bool trainHere = false;
		for(int i = 0;i < train.Trains.Length; i++)
		{
			if(bounds.PointInOABB(train.Trains[i].position))
			{
				trainHere = true;
			}
		}
		if(trainHere)
		{
			if(!audioSource.isPlaying)
			{
				audioSource.Play();
			}
			Blocker.SetActive(true);

			state += Time.deltaTime;

			// A loop instead of an if covers long steps: state 0.6 toggles twice and leaves 0.1.
			// The state carries over between trains.
			while(state > 0.25f)
			{
				isOn = !isOn;
				state -= 0.25f;
			}

			Light1.SetActive(isOn);
			Light2.SetActive(!isOn);
		}
		else
		{
			audioSource.Stop();
			Blocker.SetActive(false);
			Light1.SetActive(false);
			Light2.SetActive(false);
		}
	}
}
