/*
 * Drives one pooled traffic car toward a chain of waypoints and returns it to TrafficPool when it
 * is blocked at spawn, too far from the camera, or out of waypoints. NewTarget supplies waypoints,
 * and an external caller drives PhysicsUpdate each fixed step, which runs UpdateMovement on a
 * schedule set by distance-based LOD. Near cars move through the Rigidbody, while farther cars are
 * teleported along the ground. Update spins the wheels and leans the body, and collisions play
 * crash sounds and hand the car to physics, briefly or for good. Disable resets the shared state
 * so the same object can be enabled again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrafficCar : MonoBehaviour {
	public bool PermanentDisable;
	private bool Wrecked;
	/// <summary>
	/// True when either flag is set; the setter writes both, so assigning false also restores
	/// driving, while TempWreck only clears Wrecked and leaves canDrive alone.
	/// </summary>
	public bool isWrecked {
		get {
			return (!canDrive || Wrecked);}
		set  {
			canDrive = !value; 
			Wrecked = value;}}
	private bool isTempWreck;
	/// <summary>
	/// -1 marks a car that has not started moving; UpdateMovement snaps a negative speed straight
	/// to the target speed instead of accelerating toward it.
	/// </summary>
	private float currentSpeed = -1f;
	public float speedMultiplier = 1f;
	public float accelerationMultiplier = 1f;
	public static List<TrafficCar> allCars = new List<TrafficCar>();

	private Transform normalPivot, turnPivot;
	public GameObject MainBody;
	public Transform VisualBody;
	public float bodyRoll;
	private Transform MoveBody;

	public GameObject hitCollider;
	public GameObject driveCollider;
	public Transform[] Wheels = new Transform[0];
	public Transform[] frontWheelParents = new Transform[0];
	public float wheelRadius = .3f;
	public float height;

	private Transform m_Transform;
	private Transform nextWaypoint;

	public float speedLimit;
	public LayerMask groundLayers;
	public LayerMask collisionLayers;

	private Rigidbody rb;

	private Transform lookObject;
	private float lastUpdateTime;

	/// <summary>
	/// 1 means full Rigidbody driving; above 1 the car is teleported, and UpdateMovement runs only
	/// every max(1, LOD-1) physics ticks.
	/// </summary>
	public int currentLOD = 1;
	/// <summary>
	/// Squared distances so they compare directly with sqrMagnitude; 20*20 = 400 means 20 units
	/// from the camera.
	/// </summary>
	public const float physicsLOD1 = 20f * 20f;
	public const float physicsLOD2 = 40f * 40f;
	public const float physicsLOD3 = 60f * 60f;
	public const float physicsLOD4 = 80f * 80f;
	public const float physicsLOD5 = 100f * 100f;

	private int counter;


	private bool canDrive = true;
	public Transform castPointLeft;
	public Transform castPointRight;
	[HideInInspector]public bool ForceSpawn;
	private bool spawnTest = true;
	public GameObject brakeLights;

	public AudioSource Horn;

	int raycastMissCounter;

	[Header ("Misc")]
	public Transform licensePlate;
	private LicensePlate LP;
	private GameObject shadow;

	[HideInInspector]
	public int carType;

	Material wheelMat;
	Material wheelBlurMat;
	MeshRenderer[] renderers;
	GameObject[] normalWheels, blurredWheels;
	bool isCustomWheels;


	OcclusionShadow occlusionShadow;

	/// <summary>
	/// Walks backwards because pool runs Disable, which removes the car from allCars during the
	/// loop.
	/// </summary>
	public static void PoolAll () {
		for (int a = allCars.Count - 1; a > -1; a--) {
			allCars[a].pool ();
		}
	}

	/// <summary>
	/// After this, ChangeBlurState toggles these two object sets instead of swapping wheel
	/// materials.
	/// </summary>
	public void SetWheels (GameObject[] NormalWheels, GameObject[] BlurredWheels) {
		isCustomWheels = true;
		normalWheels = NormalWheels;
		blurredWheels = BlurredWheels;
	}

	/// <summary>
	/// Zeroes the lean first, then lifts the visual body out of the lean pivot so suspension motion
	/// no longer moves it.
	/// </summary>
	public void UnparentBody () {
		MoveBody.localEulerAngles = Vector3.zero;
		VisualBody.parent = MoveBody.parent;
	}
	public Transform Target {
		get { return nextWaypoint;}}


	bool[] LastEnabled;
	Collider[] colliders;
	void Awake () {
		Horn.rolloffMode = AudioRolloffMode.Logarithmic;
		Horn.minDistance = 10f;
		Horn.maxDistance = 100f;

		// Includes inactive colliders; LastEnabled is sized to match so UpdateMovement can save
		// and restore each collider's enabled state.
		colliders = GetComponentsInChildren <Collider>(true);
		LastEnabled = new bool[colliders.Length];

		// ResetCenterOfMass below runs while hitCollider is active and driveCollider is off, so
		// the center of mass comes from the hit shape; the drive setup is restored afterwards.
		driveCollider.SetActive (false);
		hitCollider.SetActive (true);
		m_Transform = transform;
		rb = GetComponent <Rigidbody> ();

		// MoveBody is a pivot at the center of mass placed between VisualBody and its old parent,
		// so SuspensionUpdate tilts the body around that point.
		MoveBody = new GameObject ().transform;
		rb.ResetCenterOfMass ();
		MoveBody.gameObject.name = "Body";
		MoveBody.parent = VisualBody.parent;
		MoveBody.position = m_Transform.TransformPoint (rb.centerOfMass);
		MoveBody.localRotation = Quaternion.identity;
		VisualBody.parent = MoveBody;

		driveCollider.SetActive (true);
		hitCollider.SetActive (false);

		// normalPivot is aligned to the ground normal, and turnPivot holds the yaw inside it, so
		// the heading follows the slope. normalPivot has no parent and is hidden, so OnDestroy
		// removes it explicitly.
		turnPivot = new GameObject ().transform;
		normalPivot = new GameObject().transform;
		normalPivot.hideFlags = HideFlags.HideInHierarchy;
		normalPivot.localPosition = Vector3.zero;
		normalPivot.localEulerAngles = Vector3.zero;

		turnPivot.parent = normalPivot;
		turnPivot.localPosition = Vector3.zero;
		turnPivot.eulerAngles = Vector3.zero;

		// A child of the car; after LookAt on the waypoint, its local yaw is the heading error.
		lookObject = new GameObject ().transform;
		lookObject.position = m_Transform.position;
		lookObject.parent = m_Transform;

		rb.interpolation = RigidbodyInterpolation.Interpolate;

		Transform shadowTarget = new GameObject().transform;
		shadowTarget.parent = transform;
		shadowTarget.localPosition = rb.centerOfMass;
		shadowTarget.localRotation = Quaternion.identity;

		BlobShadow b = Instantiate (GraphicsManager.instance.BlobShadowNoScale).GetComponent <BlobShadow>();
		shadow = b.gameObject;
		b.SetTarget (shadowTarget);

		occlusionShadow = Instantiate (GraphicsManager.instance.OcclusionShadow).GetComponent <OcclusionShadow>();
		occlusionShadow.target = shadowTarget;
		occlusionShadow.SetVerts (transform);


		// One renderer per wheel, and the first wheel supplies the material pair. The blurred
		// variant is loaded by appending "_Blurred" to the material name.
		renderers = new MeshRenderer[Wheels.Length];
		for (int a = 0; a < Wheels.Length; a++) {
			renderers [a] = Wheels [a].GetComponentInChildren <MeshRenderer> ();
		}
			

		wheelMat = renderers [0].sharedMaterial;
		wheelBlurMat = Resources.Load <Material> (wheelMat.name + "_Blurred");
	}
	void OnEnable () {
		allCars.Add (this);
		GlobalVehicles.globalVehicles.Add (gameObject);
		// A car that already has a target keeps its state; otherwise it is reset and MainBody
		// stays hidden until SpawnTest passes.
		if (nextWaypoint != null) {
			return;}
		raycastMissCounter = 0;
		currentSpeed = -1f;
		canDrive = true;
		spawnTest= true;
		MainBody.SetActive (false);

		playLarge = playSmall = playMedium = true; 
	}
	void SpawnTest() {
		if (ForceSpawn) {
			return;}
		// The two rays run along the car's axis, one from 20 units behind and one from 20 units
		// ahead, and together cover the 40-unit span around it. RaycastAll plus the root check
		// ignores the car's own colliders, and any other hit sends the car back to the pool.
		RaycastHit [] hits = Physics.RaycastAll (m_Transform.position + Vector3.up - m_Transform.forward * 20f, m_Transform.forward, 20f, collisionLayers.value);
		if (hits.Length > 0) {
			for (int c = 0; c < hits.Length; c++) {
				if (hits [c].transform.root != m_Transform) {
					pool ();
					return;}}}
		hits = Physics.RaycastAll (m_Transform.position + Vector3.up + m_Transform.forward * 20f, -m_Transform.forward, 20f, collisionLayers.value);
		if (hits.Length > 0) {
			for (int c = 0; c < hits.Length; c++) {
				if (hits [c].transform.root != m_Transform) {
					pool ();
					return;}}}
		MainBody.SetActive (true);
		// Cleared so that NewTarget runs the spawn check only once per spawn.
		spawnTest = false;
	}


	protected void pool () {
		Disable ();
		TrafficPool.Pool (gameObject);
	}
	protected void pool (string debug="default") {
		pool ();
	}
	void OnDisable () {
		Disable ();
	}
	void OnDestroy () {
		if (!normalPivot) {
			return;}
		Destroy (normalPivot.gameObject);
	}
	/// <summary>
	/// ForceSpawn cars only leave the car lists and skip the rest of teardown. A PermanentDisable car keeps gravity and loses its
	/// shadows instead of being reset for reuse.
	/// </summary>
	void Disable () {
		if (ForceSpawn) {
			allCars.Remove (this);
			GlobalVehicles.globalVehicles.Remove (gameObject);
			return;}
		ChangeBlurState (false);
		allCars.Remove (this);
		if (PermanentDisable) {
			rb.useGravity = true;
			Destroy (shadow);
			Destroy (occlusionShadow.gameObject);
			GlobalVehicles.globalVehicles.Remove (gameObject);
			raycastMissCounter = 0;
			return;}
		// Resets the car for reuse: gravity off, drive colliders on, LOD 1, body hidden.
		// nextWaypoint is nulled so the next OnEnable does a full reset.
		rb.useGravity = false;
		Wrecked = false;
		driveCollider.SetActive (true);
		hitCollider.SetActive (false);
		counter = 0;
		currentLOD = 1;
		spawnTest= true;
		MainBody.SetActive (false);
		nextWaypoint = null;
		currentSpeed = -1f;
		speedLimit = 0f;
		GlobalVehicles.globalVehicles.Remove (gameObject);
		raycastMissCounter = 0;
	}
	public void PhysicsUpdate () {
		// Keeps two velocity samples so SuspensionUpdate can estimate acceleration.
		LastVelocity = Velocity;
		Velocity = rb.velocity;
		counter++;
		// The divisor is max(1, LOD-1), so LOD 1 and 2 update every tick, LOD 3 every 2nd and LOD
		// 4 every 3rd. lastUpdateTime then becomes the time one update covers, e.g. 3 × 0.02 =
		// 0.06 s at LOD 4.
		lastUpdateTime = Mathf.Max (1, currentLOD - 1);
		if (counter % lastUpdateTime == 0f) {
			lastUpdateTime = Time.fixedDeltaTime * lastUpdateTime;
			UpdateMovement ();}
	}
	Vector3 Velocity;
	Vector3 LastVelocity;
	void SuspensionUpdate () {
		// Bodies beyond LOD 1 are held level.
		if (currentLOD > 1) {
			MoveBody.localRotation = Quaternion.identity;
			return;}
		// Local acceleration drives the lean: sideways acceleration rolls and forward acceleration
		// pitches, each divided by 10 and clamped to ±1. For example, 5 m/s² sideways eases toward
		// a roll of 0.5 × bodyRoll degrees, and pitch gets 30% of bodyRoll.
		Vector3 relativeVelocity = (Velocity - LastVelocity) * (1f/Time.fixedDeltaTime);
		relativeVelocity = m_Transform.InverseTransformDirection (relativeVelocity);
		zRot = Mathf.Clamp (MathExtension.SmoothMoveFloat (zRot, relativeVelocity.x / 10f, 3f), -1f, 1f);
		xRot = Mathf.Clamp (MathExtension.SmoothMoveFloat (xRot, -relativeVelocity.z / 10f, 3f), -1f, 1f);
		MoveBody.localEulerAngles = new Vector3 (xRot * bodyRoll * .3f, 0f, zRot * bodyRoll);
	}
	void Update () {
		SuspensionUpdate ();
		if (Wrecked) {
			ChangeBlurState (false);
			return;}
		// With wheelRadius 0.3 and speed 6, 6 / 0.942 × 180 ≈ 1146, which turns blur on. Between
		// 900 and 1000 the current state is kept, so the wheels do not flicker at the threshold.
		float rotation = currentSpeed / (Mathf.PI * wheelRadius) * 180f;
		if (rotation > 1000f) {
			ChangeBlurState (true);
		} else if (rotation < 900f) {
			ChangeBlurState (false);}
		rotation *= Time.deltaTime;
		for (int a = 0; a < Wheels.Length; a++) {
			Wheels [a].Rotate (rotation, 0, 0);
		}
	}
	float xRot, zRot;
	void ChangeBlurState (bool On) {
		if (isCustomWheels) {
			for (int a = 0; a < normalWheels.Length; a++) {
				normalWheels [a].SetActive (!On);
			}
			for (int a = 0; a < blurredWheels.Length; a++) {
				blurredWheels [a].SetActive (On);
			}
			return;}
		// If something else has replaced the wheel material, the cached pair is rebuilt from the
		// new material.
		if (renderers [0].sharedMaterial != wheelMat && renderers [0].sharedMaterial != wheelBlurMat) {
			wheelMat = renderers [0].sharedMaterial;
			wheelBlurMat = Resources.Load <Material> (wheelMat.name + "_Blurred");
		}
		if (On) {
			for (int a = 0; a < renderers.Length; a++) {
				renderers [a].sharedMaterial = wheelBlurMat;
			}
			return;}
		for (int a = 0; a < renderers.Length; a++) {
			renderers [a].sharedMaterial = wheelMat;
		}
	}

	/// <summary>
	/// Cooldowns of 0.2, 0.4 and 2 s per crash size keep repeated contacts from stacking sounds.
	/// </summary>
	IEnumerator PlaySet (  int type){
		switch (type) {
		case 0:
			playSmall = false;
			yield return new WaitForSeconds (.2f);
			playSmall = true;
			break;
		case 1:
			playMedium = false;
			yield return new WaitForSeconds (.4f);
			playMedium = true;
			break;
		default:
			playLarge = false;
			yield return new WaitForSeconds (2f);
			playLarge = true;
			break;
		}
	}

	bool playLarge = true, playMedium = true, playSmall = true;
	void OnCollisionEnter (Collision collision) {
		if (!enabled) {
			return;}
		bool tempWreck = false;
		for (int a = 0; a < collision.contacts.Length; a++) {
			Rigidbody other = collision.contacts [a].otherCollider.attachedRigidbody;
			// Impact speed along the contact normal: 0.5–5 plays a small sound, 5–15 medium, and
			// 15 or more large.
			float impactV = Vector3.Dot(collision.contacts[a].normal, collision.relativeVelocity);

			if (impactV > .5f) {
				if (impactV < 5f) {
					if (playSmall) {
						StartCoroutine (PlaySet (0));
						AudioManager.PlayClipAtPoint(AudioManager.instance.SmallCrashSounds[UnityEngine.Random.Range(0, AudioManager.instance.SmallCrashSounds.Length)], collision.contacts[a].point, 1, 100);

					}
				} else if (impactV < 15f) {
					if (playMedium) {
						StartCoroutine (PlaySet (1));
						AudioManager.PlayClipAtPoint(AudioManager.instance.MediumCrashSounds[UnityEngine.Random.Range(0, AudioManager.instance.MediumCrashSounds.Length)], collision.contacts[a].point, 1, 150);

					}
				} else {
					if (playLarge) {
						StartCoroutine (PlaySet (2));
						AudioManager.PlayClipAtPoint(AudioManager.instance.LargeCrashSounds[UnityEngine.Random.Range(0, AudioManager.instance.LargeCrashSounds.Length)], collision.contacts[a].point, 1, 200);

					}
				}
			}
			// Only contacts with a Rigidbody can wreck the car. Kinematic bodies cause a temporary
			// wreck.
			if (!other) {
				continue;}
			if (other.isKinematic) {
				tempWreck = true;
				continue;}
			// A relative speed above 10 (100 squared) wrecks the car for good: canDrive is
			// cleared, gravity is turned on, and no further contacts are checked.
			if (collision.relativeVelocity.sqrMagnitude > 100f) {
				Debug.Log ("collision", gameObject);
				tempWreck = false;
				currentSpeed = 0f;
				Wrecked = true;
				rb.useGravity = true;
				canDrive = false;
				break;}
			tempWreck = true;}
		if (tempWreck) {
			StartCoroutine (TempWreck ());}
	}
	/// <summary>
	/// While Wrecked, UpdateMovement leaves the car to physics. After 3 s it resumes driving from
	/// its forward physics speed, floored at 0, unless a permanent wreck happened in the meantime
	/// or was already in place.
	/// </summary>
	IEnumerator TempWreck () {
		Wrecked = true;
		if (canDrive) {
			yield return new WaitForSeconds (3f);
			if (!canDrive) {
				yield break;}
			Wrecked = false;
			currentSpeed = m_Transform.InverseTransformDirection (rb.velocity).z;
			if (currentSpeed < 0f) {
				currentSpeed = 0f;}}
	}
	void UpdateMovement () {
		if (!nextWaypoint) {
			pool ("434");
		}
		// Gravity runs only while wrecked; a driving car's height comes from the ground raycast
		// instead.
		rb.useGravity = Wrecked;
		if (Wrecked) {
			brakeLights.SetActive (true);
			hitCollider.SetActive (true);
			driveCollider.SetActive (false);
			float sqrD = (m_Transform.position - CameraManager.TransformCurrent.position).sqrMagnitude;
			// Wrecked cars are pooled beyond 100 units if they are behind the camera, or beyond
			// 200 units in any case.
			if (sqrD > physicsLOD5) {
				if (Vector3.Dot (m_Transform.position - CameraManager.TransformCurrent.position, CameraManager.TransformCurrent.forward) < 0f) {
					pool ("443");
				} else if (sqrD > 200f * 200f) {
					pool ("445");
				}
			}
		} else {
			rb.angularVelocity = Vector3.zero;
			hitCollider.SetActive (false);
			driveCollider.SetActive (true);

			Vector3 offset = m_Transform.position - CameraManager.TransformCurrent.position;
			float sqrDist = offset.sqrMagnitude;
			// Over 250 units the car is pooled. Above 60 units it gets LOD 4, 40–60 gets 3, 20–40
			// gets 2, and anything closer gets 1.
			if (sqrDist > 250f * 250f) {
				pool ("456");}
			else if (sqrDist > physicsLOD5) {
				currentLOD = 4;}
			else if (sqrDist > physicsLOD4) {
				currentLOD = 4;}
			else if (sqrDist > physicsLOD3) {
				currentLOD = 4;}
			else if (sqrDist > physicsLOD2) {
				currentLOD = 3;}
			else if (sqrDist > physicsLOD1) {
				currentLOD = 2;}
			else {
				currentLOD = 1;}
			RaycastHit hit;
			Vector3 newPosition = m_Transform.position;
			// The car's own colliders are switched off so the ground and obstacle rays cannot hit
			// it; they are restored from LastEnabled after the rays.
			for (int a = 0; a < colliders.Length; a++) {
				if (!colliders [a]) {
					continue;}
				LastEnabled [a] = colliders [a].enabled;
				colliders [a].enabled = false;
			}
			// A ray from 3 units up, reaching 20 down, sets the ground tilt and puts the car
			// `height` above the hit. On a miss, the current height is kept.
			if (Physics.Raycast (m_Transform.position + Vector3.up * 3f, Vector3.down, out hit, 20f, groundLayers.value)) {
				raycastMissCounter = 0;
				normalPivot.up = hit.normal;
				newPosition.y = hit.point.y + height;
			} else {
				raycastMissCounter++;
				if (raycastMissCounter > 5) {
					Debug.LogError ("Missed ground error", gameObject);
				}
			}
			lookObject.LookAt (nextWaypoint);


			// wantedRotation starts at the car's current yaw. localRotation is the heading error
			// in the range 0–360, remapped to ±180 below.
			turnPivot.eulerAngles = m_Transform.eulerAngles;
			float localRotation = lookObject.localEulerAngles.y;
			float wantedRotation = turnPivot.eulerAngles.y;
			float worldRotation = lookObject.eulerAngles.y;
			float limit = speedLimit * speedMultiplier;

			if (currentSpeed > 1f) {
				if (localRotation > 180f) {
					localRotation -= 360f;}
				// Coarse LODs turn at a fixed rate: 0→55 °/s as speed goes from 0 to 5, then 55→10
				// °/s from 5 to 35. At speed 20 that is 32.5 °/s, or 1.95° per 0.06 s update. The
				// result is capped at the waypoint's world yaw.
				if (currentLOD > 2) {
					if (localRotation>0) {
						if (currentSpeed > 5f) {
							wantedRotation += Mathf.Lerp (55f, 10, (currentSpeed - 5)/(30)) * lastUpdateTime;
						} else {
							wantedRotation += Mathf.Lerp (0, 55f, currentSpeed / 5f) * lastUpdateTime;
						}
						if (wantedRotation > worldRotation) {
							wantedRotation = worldRotation;
						}
					}
					if (localRotation < 0) {
						if (currentSpeed > 5f) {
							wantedRotation -= Mathf.Lerp (55f, 10, (currentSpeed - 5)/(30)) * lastUpdateTime;
						} else {
							wantedRotation -= Mathf.Lerp (0, 55f, currentSpeed / 5f) * lastUpdateTime;
						}
						if (wantedRotation < worldRotation) {
							wantedRotation = worldRotation;
						}
					}

					// After dividing by 20, an error over 22° caps the speed limit at 5.
					localRotation /= 20f;
					if (Mathf.Abs (localRotation) > 1.1f) {
						limit = Mathf.Min (limit, 5f);
					}
					localRotation = Mathf.Clamp (localRotation, -1f, 1f);
					steer = localRotation;
					visualSteer = localRotation;
				}
				else {
					// After dividing by 50, an error over 45° caps the speed limit at 5. Above
					// speed 3, visualSteer is scaled by 3/speed, so the turn rate speed × 30 ×
					// visualSteer settles at 90 × steer °/s.
					localRotation /= 50;
					if (Mathf.Abs (localRotation) > .9f) {
						limit = Mathf.Min (limit, 5);
					}
					localRotation = Mathf.Clamp (localRotation, -1f, 1f);
					steer = MathExtension.SmoothMoveFloat (steer, localRotation, 1.2f);
					visualSteer = steer;
					if (currentSpeed > 3f) {
						visualSteer *= 3f / currentSpeed;
					}
					wantedRotation += currentSpeed * 30f * lastUpdateTime * visualSteer;
				}

				for (int a = 0; a < frontWheelParents.Length; a++) {
					frontWheelParents [a].localEulerAngles = new Vector3 (0, visualSteer * 45f, 0);
				}
				// The yaw is set inside the ground-aligned normalPivot, which tilts the heading
				// onto the slope.
				turnPivot.localEulerAngles = new Vector3 (0, wantedRotation, 0);
			}


			// Beyond LOD 1 the Rigidbody velocity is zeroed, so the velocity is computed from
			// speed and heading instead.
			Vector3 movementVelocity = currentLOD < 2 ? rb.velocity : m_Transform.forward * currentSpeed;
			// The look-ahead is the larger of 15 units and three times the speed, e.g. 30 at speed
			// 10.
			float rayLength = Mathf.Max (currentSpeed * 3f, 15f);
			if (Physics.Raycast (castPointLeft.position, lookObject.forward, out hit, rayLength, collisionLayers.value)) {
				// Any obstacle sets the target speed to 0. Coarse LODs stop instantly when the
				// obstacle is within roughly eight frames of travel, with a minimum of 5 units.
				// The horn plays at a closing speed above 15 if the other body is awake or
				// falling.
				if (currentLOD > 1 && hit.distance < Mathf.Max (currentLOD * currentSpeed * Time.deltaTime * 8f, 5f)) {
					currentSpeed = 0f;}
				limit = 0f;
				if (hit.rigidbody != null) {	
					if ((hit.rigidbody.velocity - movementVelocity).sqrMagnitude > 225f && Horn != null && !Horn.isPlaying) {
						if (!hit.rigidbody.IsSleeping () || hit.rigidbody.useGravity) {
							Horn.Play ();
						}
					}
				}
			} else if (Physics.Raycast (castPointRight.position, lookObject.forward, out hit, rayLength, collisionLayers.value)) {
				if (currentLOD > 1 && hit.distance < Mathf.Max (currentLOD * currentSpeed * Time.deltaTime * 8f, 5f)) {
					currentSpeed = 0f;}
				limit = 0f;
				if (hit.rigidbody != null) {	
					if ((hit.rigidbody.velocity - movementVelocity).sqrMagnitude > 225f && Horn != null && !Horn.isPlaying) {
						if (!hit.rigidbody.IsSleeping () || hit.rigidbody.useGravity) {
							Horn.Play ();
						}
					}
				}
			}

			for (int a = 0; a < colliders.Length; a++) {
				if (!colliders [a]) {
					continue;}
				colliders [a].enabled = LastEnabled [a];
			}
			float targetSpeed = limit;
			// Within 0.2 of the target, speed snaps to it. Otherwise it accelerates at 2 ×
			// accelerationMultiplier per second or brakes at 12 per second. brakeStatus builds
			// while braking, so the lights come on after about half a second.
			if (Mathf.Abs (currentSpeed-targetSpeed) < .2f) {
				currentSpeed = targetSpeed;
				brakeStatus = targetSpeed <= 0 ? 1 : 0;
			} else if (currentSpeed < 0) {
				currentSpeed = targetSpeed;
				brakeStatus = 0;
			} else if (currentSpeed < targetSpeed) {
				currentSpeed += lastUpdateTime * accelerationMultiplier * 2f;
				if (currentSpeed > targetSpeed) {
					currentSpeed = targetSpeed;
				}
				brakeStatus = 0;
			} else if (currentSpeed > targetSpeed) {
				currentSpeed -= 12f * lastUpdateTime;
				if (currentSpeed < targetSpeed) {
					currentSpeed = targetSpeed;
				}
				brakeStatus += Time.deltaTime;
			} else {
				brakeStatus = 0;
			}
			if (currentSpeed == 0f) {
				rb.velocity = Vector3.zero;
				rb.Sleep ();
			}
			brakeStatus = Mathf.Clamp01 (brakeStatus);
			brakeLights.SetActive (brakeStatus > .5f);

			rb.angularVelocity = Vector3.zero;
			// Coarse LODs teleport: the car moves forward by speed × time, then turns about its
			// center of mass by placing turnPivot there and placing the car so that point stays
			// fixed. LOD 1 does the same through MoveRotation and a set velocity.
			if (currentLOD > 1) {
				rb.velocity = Vector3.zero;
				m_Transform.position = newPosition + currentSpeed * m_Transform.forward * lastUpdateTime;
				turnPivot.position = m_Transform.TransformPoint (rb.centerOfMass);
				m_Transform.rotation = turnPivot.rotation;
				m_Transform.position = turnPivot.TransformPoint (-rb.centerOfMass);
				turnPivot.localPosition = Vector3.zero;
				rb.Sleep ();
			} else {
				turnPivot.position = m_Transform.TransformPoint (rb.centerOfMass) - m_Transform.position + newPosition;
				rb.MoveRotation (turnPivot.rotation);
				rb.position = turnPivot.TransformPoint (-rb.centerOfMass);
				turnPivot.localPosition = Vector3.zero;
				rb.velocity = currentSpeed * m_Transform.forward;
			}
		}
	}
	float steer;
	float visualSteer;
	public float CurrentSpeed {
		get {
			return currentSpeed;}
		set {
			// Clamped at 0, so outside writes cannot restore the -1 start marker.
			currentSpeed = Mathf.Max (0f, value);}}
	float brakeStatus;


	/// <summary>
	/// If `t` is the current target, the car moves on to `next`. A car with no target takes `next`,
	/// snaps all three orientations to it, clears steering and lean, and runs the spawn check. Any
	/// other `t` is ignored. OverrideWaypoint applies the snap unconditionally.
	/// </summary>
	public void NewTarget (WaypointTraffic.Params parameters) {
		if (!parameters.OverrideWaypoint) {
			Transform nextWaypoint = parameters.t;
			Transform nextnextWaypoint = parameters.next;
			
			if (nextWaypoint) {
				if (this.nextWaypoint == nextWaypoint) {
					if (!nextnextWaypoint) {
						pool ("676");}
					this.nextWaypoint = nextnextWaypoint;
					speedLimit = parameters.speedLimit;
				} else if (!this.nextWaypoint) {
					if (!nextnextWaypoint) {
						pool ("681");}
					this.nextWaypoint = nextnextWaypoint;
					speedLimit = parameters.speedLimit;
					lookObject.LookAt (this.nextWaypoint);
					turnPivot.LookAt (this.nextWaypoint);
					m_Transform.LookAt (this.nextWaypoint);
					steer = xRot = zRot = 0f;
					if (spawnTest) {
						SpawnTest ();
					}
				}
			} else {
				Debug.LogError ("No next waypoint!");
			}
		} else {
			nextWaypoint = parameters.next;
			speedLimit = parameters.speedLimit;

			lookObject.LookAt (parameters.next);
			turnPivot.LookAt (parameters.next);
			m_Transform.LookAt (parameters.next);
			steer = xRot = zRot = 0f;


			if (spawnTest) {
				SpawnTest ();}
		}
	}
}
