/*
 * Replays a recorded list of frames on a CarPhysics car, one frame per physics step, and then
 * gives the car back to physics. FixedUpdate advances currentFrame, snaps the car to the earlier
 * frame, stores the step toward the next frame in VelocityVector, and from it drives body roll,
 * blur and the skid sound. Update interpolates between frames currentFrame-1 and currentFrame by
 * how far render time has passed fixedTime, and sets pose, lights, engine audio, steering and
 * wheel spin. End restores audio modes, places the car on the last frame, releases the rigidbody
 * with the recorded speed and re-enables the car; OnDestroy calls End if playback never finished.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarAnimation : MonoBehaviour {

	public CarPhysics car;

	[System.Serializable]
	public struct Frame {
		public Vector3 position;
		public Quaternion rotation;
		public float steer;
		public bool isBraking;
		public bool isReversing;
		public float gearProgress;
		public  float volume;
		public bool isSkidding;
	}
	/// <summary>
	/// Start reads Frames[2], so at least three frames are needed.
	/// </summary>
	public List<Frame> Frames = new List<Frame>();
	bool m_isDone;
	public bool isDone {get {return m_isDone;}}
	float velocity;
	void Start() {
		CameraManager.CameraVelocity =
			(Frames[1].position - Frames[2].position)/Time.fixedDeltaTime;
		// Starting at 1 keeps currentFrame-1 a valid index; the first FixedUpdate moves it to 2.
		currentFrame = 1;
		if (car) {
			LastSkidmark = new int[car.skidmarks.Length];
			for (int i = 0; i < LastSkidmark.Length; i++) {
				LastSkidmark[i] = -1;
			}
		}
		Audios = GetComponentsInChildren<AudioSource>(true);
		updateModes = new AudioVelocityUpdateMode[Audios.Length];
		for (int i = 0; i < Audios.Length; i++) {
			updateModes[i] = Audios[i].velocityUpdateMode;
			// Audio velocity follows fixed steps while the car is moved in fixed steps; the
			// original modes are saved and put back in End.
			Audios[i].velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
		}
	}
	int[] LastSkidmark;
	AudioSource[] Audios;
	AudioVelocityUpdateMode[] updateModes;
	void Update() {
		if (Frames.Count == 0 || m_isDone) return;
		if (!car) return;
		if (!car.attachedRigidbody) return;
		// A kinematic rigidbody keeps physics from fighting the recorded pose.
		car.attachedRigidbody.isKinematic = true;
		// Fraction of a physics step elapsed since the last FixedUpdate: with a step of 0.02 and
		// Time.time 0.005 past fixedTime this is 0.25, a quarter of the way to the next frame.
		float lerpFactor =Time.time- Time.fixedTime;
		lerpFactor /= Time.fixedDeltaTime;
		car.transform.position = Vector3.Lerp(Frames [currentFrame - 1].position, Frames [currentFrame].position, lerpFactor);
		car.transform.rotation = Quaternion.Lerp(Frames [currentFrame - 1].rotation, Frames [currentFrame].rotation, lerpFactor);
		
		
		
		// Lights take the earlier frame's flags directly, without blending.
		car.brakeLight.SetActive(Frames[currentFrame-1].isBraking);
		car.reverseLight.SetActive(Frames[currentFrame-1].isReversing);
		
		float steer = Mathf.Lerp(Frames[currentFrame-1].steer, Frames[currentFrame].steer, lerpFactor);

		car.Sound.volume = Mathf.Lerp(Frames[currentFrame-1].volume, Frames[currentFrame].volume, lerpFactor) * car.maxVolume;
		float gearProgress = Mathf.Lerp(Frames[currentFrame-1].gearProgress, Frames[currentFrame].gearProgress, lerpFactor);
		
		
		
		// gearProgress from 0 to 1 maps the engine pitch from minPitch to maxPitch.
		car.Sound.pitch = Mathf.Lerp(car.minPitch, car.maxPitch, gearProgress);

		if (car.turbo) 
		{
			car.turbo.pitch = CarPhysics.GetTurboPitch(gearProgress);
			car.turbo.volume = CarPhysics.GetTurboVolume(gearProgress);
		}
		car.UpdateInput(0, steer, false);

		for (int i = 0; i < car.frontWheelParents.Length; i ++) {
		
			car.frontWheelParents[i].localEulerAngles = new Vector3(0, steer*30, 0);
		}
		
		for (int i = 0; i < car.wheels.Length; i++) {
			// Degrees per second equal forward speed divided by wheel circumference, times 360: at
			// 10 units per second with diameter 0.6 this is about 1910.
			float rotateAngle = velocity / (Mathf.PI*(car.isRearWheels[i] ? car.rearWheelDiameter : car.frontWheelDiameter)) * 360;
			if (Frames[currentFrame-1].isSkidding && car.isPowered[i])
            {
				// Skidding powered wheels turn at least 1440 degrees per second, four turns.
				rotateAngle = Mathf.Max(rotateAngle, 1440);
			}
			car.wheels[i].Rotate(rotateAngle*Time.deltaTime,0,0,Space.Self);
		}
	
		car.UpdateSkidmarks(VelocityVector);
		
	}

	public int currentFrame {
		get; private set;
	}
	void End() {
		if (!car) return;
		for (int i = 0; i < Audios.Length; i++) {
			if (Audios[i]) {
				Audios[i].velocityUpdateMode = updateModes[i];
			}
		}
		m_isDone = true;
		currentFrame = Frames.Count - 1;
		car.transform.position =  Frames[currentFrame].position;
		car.transform.rotation = Frames [currentFrame].rotation;
		car.enabled = true;
		car.Enabled = true;
		car.attachedRigidbody.isKinematic = false;
		// Velocity is the last step's displacement divided by one step, so the car leaves at its
		// recorded speed.
		car.attachedRigidbody.velocity = (Frames[currentFrame].position - Frames[currentFrame-1].position)/Time.fixedDeltaTime;
		car.attachedRigidbody.angularVelocity = Vector3.zero;
		car.Skidding = false;
		car.CalculateInfo();
		car.ForceSetGearAndRPM();
	}
	void OnDestroy() {
		// Returns the car to physics and restores audio if the object goes away mid-playback.
		if (!m_isDone) End();
	}
	void FixedUpdate() {
		if (!car) { End(); return; }
		if (isDone) return;
		if (Frames.Count > 0) {
			currentFrame ++;
			// The car's own component stays disabled during playback so it does not move the car
			// itself.
			if(car.enabled) {car.enabled = false;}
			// Running past the last frame ends playback instead of indexing out of range.
			if (currentFrame >= Frames.Count) {
				End ();
			}
			else {
				// The previous step is kept so UpdateSuspension can derive acceleration.
				lastVelocity = VelocityVector;
				car.transform.position = Frames [currentFrame - 1].position;
				car.transform.rotation = Frames [currentFrame - 1].rotation;
				// Displacement per physics step, not per second.
				VelocityVector = Frames [currentFrame].position - car.transform.position;
				
				
				UpdateSuspension();
				// Compute forward velocity
				velocity = car.transform.InverseTransformVector(VelocityVector).z/Time.fixedDeltaTime;
				CameraManager.CameraVelocity = VelocityVector/Time.fixedDeltaTime;
				// Blur turns on at a forward speed of 5 units per second or more.
				car.SetBlur(velocity >= 5);
				if (Frames[currentFrame-1].isSkidding) {
					car.Skidding = true;
					car.BlurDriveWheels();
					if (!car.skidSound.isPlaying) car.skidSound.Play();
					car.skidSound.volume = 1;
				}
				else {
					car.skidSound.Pause();
					car.Skidding = false;
				}
			}
		}
	}
	Vector3 VelocityVector;
	Vector3 lastVelocity;
	float xRot;
	float zRot;
	void UpdateSuspension() {
		// Acceleration in the car's own axes, from the change in per-step displacement over one
		// step.
		Vector3 acceleration = car.transform.InverseTransformDirection(VelocityVector-lastVelocity)/Time.fixedDeltaTime;
		// Each tilt eases toward a tenth of the acceleration, clamped to -1..1: a sideways
		// acceleration of 4 aims at 0.4; pitch uses negated forward acceleration and is scaled to
		// 0.3 of maxBodyRoll.
		zRot = Mathf.Clamp(MathExtension.SmoothMoveFloat(zRot, acceleration.x / 10, 3*2), -1, 1);
		xRot = Mathf.Clamp(MathExtension.SmoothMoveFloat(xRot, -acceleration.z / 10, 3*2), -1, 1);
		// Update body center rotation
		car.BodyCenter.localEulerAngles = new Vector3(xRot*car.maxBodyRoll*0.3f, 0, zRot*car.maxBodyRoll);
	}
}
