/*
 * Plays nitro audio through two 3D sources on a child object: a one-shot blast and a looping
 * sustain that starts playing silently. While NitroOn is true, LateUpdate fires the blast on the
 * first frame and crossfades from blast to sustain over one second. When NitroOn turns off, it
 * silences both sources and, if nitro had been running, asks the car to play backfires.
 */
using UnityEngine;

public class NitroSounds : MonoBehaviour 
{
	AudioSource NitroBlast;
	AudioSource NitroSustain;

	const float MaxVolume = 0.9f;

	[HideInInspector]
	public bool NitroOn = false;
	float NitroTimer = 0f;

	CarPhysics cp;

	void Start () 
	{
		cp = GetComponentInParent<CarPhysics>();
		Transform t = new GameObject().transform;
		t.gameObject.name = "Nitro Sounds";
		t.transform.parent = transform;
		t.transform.localPosition = Vector3.zero;
		t.transform.localEulerAngles = Vector3.zero;

		NitroBlast = t.gameObject.AddComponent<AudioSource>();
		NitroSustain = t.gameObject.AddComponent<AudioSource>();
		
		NitroBlast.clip = AudioManager.instance.NitroBlast;
		NitroSustain.clip = AudioManager.instance.NitroSustain;

		NitroBlast.outputAudioMixerGroup = NitroSustain.outputAudioMixerGroup = AudioManager.GetMasterGroups();
		NitroBlast.maxDistance = NitroSustain.maxDistance = 500f;
		NitroBlast.minDistance = NitroSustain.minDistance = 10f;
		NitroBlast.spatialBlend = NitroSustain.spatialBlend = 1f;
		NitroBlast.rolloffMode = NitroSustain.rolloffMode = AudioRolloffMode.Logarithmic;
		
		NitroBlast.playOnAwake = NitroSustain.playOnAwake = false;
		
		NitroSustain.volume = 0f;
		NitroSustain.Play();
		NitroSustain.loop = true;
	}

	void LateUpdate () 
	{
		if (NitroOn)
		{
			if (NitroTimer <= 0f)
			{
				NitroBlast.Play();
			}
			// The timer ramps from 0 to 1 over a second; at 0.25 s the sustain plays at 0.225 and
			// the blast at 0.675.
			NitroTimer += Time.deltaTime;
			NitroTimer = Mathf.Clamp01(NitroTimer);
			NitroSustain.volume = MaxVolume * NitroTimer;

			NitroBlast.volume = MaxVolume * (1f - NitroTimer);
		}
		else
		{
			// A positive timer means nitro was on last frame, so backfires play once per release.
			if (NitroTimer > 0f)
			{
				cp.PlayBackFires();
			}
			NitroTimer = 0f;
			NitroSustain.volume = 0f;
			NitroBlast.Stop();
		}
	}
}
