/*
 * Plays police radio messages through a single 2D source. Each static method appends a message as
 * a sequence of clips to the shared Clips queue: unit number, headquarters location, a phrase and,
 * for pursuits, a vehicle type. Update plays the queued clips one at a time in order. All static
 * methods read the instance set in Start.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class PoliceSpeechManager : MonoBehaviour
{
	/// <summary>
	/// Static, so queued clips outlive this object.
	/// </summary>
	public static List<AudioClip> Clips = new List<AudioClip>();
	public static PoliceSpeechManager instance { get; private set; }

	public AudioClip[] BullhornStop, UnitNumbers, HeadQuarterLocations;
	public AudioClip InPursuit;
	public AudioClip[] VehicleType;
	public AudioClip[] JoiningPursuit;
	public AudioClip VehicleDisabled;
	public AudioClip[] Escaped;
	public AudioClip Backup;
	private AudioSource audioSource;

	bool CanRequestBackup = true;

	void Start()
	{
		if (instance)
			Destroy(gameObject);
		else instance = this;

		audioSource = gameObject.AddComponent<AudioSource>();
		audioSource.spatialBlend = 0f;
		audioSource.playOnAwake = false;
		audioSource.loop = false;
		audioSource.volume = 0.85f;
		audioSource.bypassEffects = true;
		audioSource.outputAudioMixerGroup = AudioManager.GetMasterGroups();
	}

	void OnDestroy()
	{
		// Clears instance only when this object is the one registered.
		if (instance == this)
			instance = null;
	}

	public static AudioClip GetRandomBullhornStop()
	{
		return instance.BullhornStop[Random.Range(0, instance.BullhornStop.Length)];
	}

	public static int GenerateUnitNumber()
	{
		// The unit number is an index into UnitNumbers; integer Random.Range excludes the upper
		// bound.
		return Random.Range(0, instance.UnitNumbers.Length);
	}

	public static void StartPursuit(int unitNumber, int HeadQuarterLocation, int vehicleType)
	{
		Clips.Add(instance.UnitNumbers[unitNumber]);
		Clips.Add(instance.HeadQuarterLocations[HeadQuarterLocation]);
		Clips.Add(instance.InPursuit);
		Clips.Add(instance.VehicleType[vehicleType]);
	}

	public static void JoinPursuit(int unitNumber, int HeadQuarterLocation, int vehicleType)
	{
		Clips.Add(instance.UnitNumbers[unitNumber]);
		Clips.Add(instance.HeadQuarterLocations[HeadQuarterLocation]);
		Clips.Add(instance.JoiningPursuit[Random.Range(0, instance.JoiningPursuit.Length)]);
		Clips.Add(instance.VehicleType[vehicleType]);
	}

	public static void RequestBackup(int unitNumber, int HeadQuarterLocation)
	{
		// After each accepted request, backup sets CanRequestBackup to false for 20 seconds, so
		// requests in that window are dropped.
		if (!instance.CanRequestBackup)
			return;

		instance.StartCoroutine(instance.backup());

		Clips.Add(instance.UnitNumbers[unitNumber]);
		Clips.Add(instance.HeadQuarterLocations[HeadQuarterLocation]);
		Clips.Add(instance.Backup);
	}

	public static void Escape(int unitNumber, int HeadQuarterLocation)
	{
		Clips.Add(instance.UnitNumbers[unitNumber]);
		Clips.Add(instance.HeadQuarterLocations[HeadQuarterLocation]);
		Clips.Add(instance.Escaped[Random.Range(0, instance.Escaped.Length)]);
	}

	protected IEnumerator backup()
	{
		CanRequestBackup = false;

		yield return new WaitForSeconds(20f);

		CanRequestBackup = true;
	}

	void Update()
	{
		// A new clip starts only after the previous one has finished, so message parts never
		// overlap.
		if (!audioSource.isPlaying)
		{
			if (Clips.Count > 0)
			{
				audioSource.clip = Clips[0];
				audioSource.Play();
				Clips.RemoveAt(0);
			}
			else audioSource.clip = null;
		}
	}
}
