/*
 * Drives a looping engine sound from the parent TrafficCar's speed, raising pitch through
 * simulated gears.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class TrafficSound : MonoBehaviour {

	[HideInInspector]
	public AudioSource Sound;
	TrafficCar tc;
	public float MinPitch;
	public float MaxPitch;
	float MinVolume;
	public float MaxVolume;
	private float lerp;
	[Range(0, 10)]
	public int gears = 5;
	public float shiftSpeed = 8;

	void OnEnable() {
		tc = GetComponentInParent<TrafficCar>();
		if (Sound == null) {
			Sound = GetComponent<AudioSource>();
		}
		Sound.loop = true;
		Sound.Play();
		Sound.rolloffMode = AudioRolloffMode.Logarithmic;
		Sound.maxDistance = 150;
		Sound.minDistance = 5;
		lerp = 0;
		MinVolume = .5f * MaxVolume;
	}
	void Update() {
		// Each gear spans shiftSpeed: at speed 20 with shiftSpeed 8 the loop stops in gear 3 at
		// 24, giving 20 / 24 ≈ 0.83. In the top gear the ratio can pass 1, taking pitch above
		// MaxPitch. The pitch factor follows the ratio at 0.5 per second and plays louder while
		// rising.
		int gear = 1;
		float speed = shiftSpeed;
		while (true) {
			if (tc.CurrentSpeed < speed) {
				break;
			}
			speed += shiftSpeed;
			gear += 1;
			if (gear >= gears) {
				break;
			}
		}
		speed = tc.CurrentSpeed / speed;
		if (tc.isWrecked) {
			speed = 0;
		}
		if (lerp < speed) {
			lerp += .5f * Time.deltaTime;
			if (lerp > speed) {
				lerp = speed;
			}
			Sound.volume = MaxVolume;
		} if (lerp > speed) {
			lerp -= .5f * Time.deltaTime;
			if (lerp < speed) {
				lerp = speed;
			}
			Sound.volume = MinVolume;
		}
		Sound.pitch = Mathf.LerpUnclamped(MinPitch, MaxPitch, lerp);
	}
	void OnDisable() {

	}
}
