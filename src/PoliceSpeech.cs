/*
 * Gives a police car a voice: a child 3D bullhorn source for close-range warnings, and radio
 * messages queued in PoliceSpeechManager. Both are polled with InvokeRepeating while the component
 * is enabled, and radio messages also require the static Enabled flag.
 */
using UnityEngine;

public class PoliceSpeech : MonoBehaviour
{
	private ChaseAI chaseAI;
	private Transform m_transform;
	private AudioSource audioSource;
	private int unitNumber;
	public static bool Enabled = false;

	/// <summary>
	/// Starts true, so a car that already has a target on its first poll announces nothing until it
	/// loses that target and gains one again.
	/// </summary>
	bool chasingLastFrame = true;

	void Start () {
		chaseAI = GetComponent<ChaseAI>();
		GameObject g = new GameObject();
		g.transform.parent = transform;
		g.transform.localEulerAngles = Vector3.zero;
		g.transform.localPosition = Vector3.zero;
		g.name = "Bullhorn";
		audioSource = g.AddComponent<AudioSource>();
		audioSource.maxDistance = 50f;
		audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
		audioSource.maxDistance = 500f;
		audioSource.minDistance = 10f;
		audioSource.spatialBlend = 1f;
		audioSource.outputAudioMixerGroup = AudioManager.GetMasterGroups();
		audioSource.playOnAwake = false;
		audioSource.loop = false;
		m_transform = transform;
		// Requires PoliceSpeechManager.instance to be set already.
		unitNumber = PoliceSpeechManager.GenerateUnitNumber();
	}

	void OnEnable ()
	{
		InvokeRepeating ("UpdateSpeech", 2f, 2f);
		InvokeRepeating ("UpdateRadio", 0.5f, 0.5f);
	}

	void OnDisable ()
	{
		CancelInvoke ();
	}

	void UpdateRadio ()
	{
		if (!Enabled)
			return;

		// While chasing, each 0.5 s poll has a 1% chance to request backup, about once per 50
		// seconds, subject to the manager's cooldown.
		if (chaseAI.Target)
		{
			if (!chasingLastFrame)
			{
				if (chaseAI.chaseManager)
				{
					// With at least two pursuers on the chase manager the unit joins the pursuit;
					// otherwise, or with no chase manager, it starts one.
					if (chaseAI.chaseManager.Pursuers.Count >= 2)
						PoliceSpeechManager.JoinPursuit(unitNumber, Chunk.Biome, 0);
					else PoliceSpeechManager.StartPursuit(unitNumber, Chunk.Biome, 0);
				}
				else PoliceSpeechManager.StartPursuit(unitNumber, Chunk.Biome, 0);
			}
			else if (Random.value > 0.99f)
				PoliceSpeechManager.RequestBackup(unitNumber, Chunk.Biome);
			
			chasingLastFrame = true;
		}
		else chasingLastFrame = false;
	}

	void UpdateSpeech ()
	{
		if (chaseAI.Target)
		{
			if (chaseAI.distanceToTarget < 30f)
			{
				// Within 30 units, each 2 s poll has a 5% chance to play a stop line, and never
				// cuts off one already playing.
				if (Random.value > 0.95f && !audioSource.isPlaying)
				{
					audioSource.clip = PoliceSpeechManager.GetRandomBullhornStop();
					audioSource.Play();
				}
			}
		}
	}

	void SuspectEscaped ()
	{
		if (!Enabled)
			return;

		PoliceSpeechManager.Escape(unitNumber, Chunk.Biome);
	}
}
