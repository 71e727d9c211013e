/*
 * Runs a single pursuit helicopter that follows a target car. Static request methods place the
 * shared instance 200 units above and 30 behind the car and enable it. FixedUpdate computes each
 * physics step's pose: a distance ahead of the car that grows with speed, a side-to-side sway, a
 * descent from altitude, and obstacle and ground avoidance. Update interpolates between the last
 * two physics poses and animates the rotors, dust, spotlight and body tilt. While in range the
 * helicopter counts among the ChaseManager's Pursuers; it leaves by slowing and climbing for 10
 * seconds before EndChase hides it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Helicopter : MonoBehaviour
{
	/// <summary>
	/// Squared distance: 62500 is 250 units, beyond which the helicopter stops counting as a
	/// pursuer.
	/// </summary>
	public static float escapeDistance = 62500f;

	public static Helicopter instance;

	protected static Rigidbody rb;

	/// <summary>
	/// Target and cp are static and set by the request and restore methods before the instance is
	/// enabled; Update and FixedUpdate read them every step.
	/// </summary>
	protected static Transform Target;

	protected static CarPhysics cp;

	public Transform visuals;

	private float timer;

	public const float maxHeliSpeed = 90f;

	public const float acceleration = 15f;

	private float speed;

	private Transform lookObject;

	private Transform m_transform;

	private ChaseManager cm;

	public LayerMask world;

	public Transform Rotor1;

	public Transform Rotor2;

	public Transform spotLight;

	[Header("Particle Effects")]
	public ParticleSystem particles;

	private ParticleSystem.EmissionModule emission;

	public LayerMask ground;

	private bool Enabled;

	private bool endChase;

	private float endTimer;

	protected Vector3 lastPosition;

	protected Vector3 nextPosition;

	protected Quaternion lastRotation;

	protected Quaternion nextRotation;

	private Transform helper;

	private Quaternion lastSpotlight;

	public bool Perma;

	private float zPos;

	private Vector3 lastPosUpdate = default(Vector3);

	private Vector3 localVelocity = default(Vector3);

	private Vector3 lastLocalVelocity = default(Vector3);

	private float animZ;

	private float animX;

	/// <summary>
	/// True while the helicopter is not in the pursuer list, so FixedUpdate adds or removes it only
	/// once per crossing of the escape distance.
	/// </summary>
	private bool shouldAdd = true;

	private void Start()
	{
		endChase = false;
		instance = this;
		// Start records the singleton and then hides the object; the static request methods rely
		// on instance having been set this way.
		base.gameObject.SetActive(false);
		lookObject = new GameObject().transform;
		lookObject.parent = base.transform;
		lookObject.localPosition = Vector3.zero;
		helper = new GameObject().transform;
		helper.parent = base.transform;
		m_transform = base.transform;
		emission = particles.emission;
	}

	protected void SetEnable()
	{
		zPos = 0f;
		endTimer = 0f;
		endChase = false;
		Enabled = true;
		shouldAdd = true;
		// Without a target the flags are reset but cm and the interpolation poses keep their old
		// values.
		if (!Target)
		{
			return;
		}
		cm = Target.GetComponent<ChaseManager>();
		speed = cm.carPhysics.GetSpeed(CarPhysics.Unit.MetersPerSecond);
		lastPosition = base.transform.position;
		nextPosition = lastPosition;
		lastRotation = base.transform.rotation;
		nextRotation = lastRotation;
		m_transform.LookAt(Target);
	}

	private void OnDestroy()
	{
		instance = null;
	}

	public static void SaveHelicopter()
	{
		// Only a chase that is running and not winding down is saved; otherwise the flag is
		// cleared so InitializeHelicopter does nothing on load.
		if (!instance.endChase && instance.Enabled)
		{
			ArrayPrefs.SetBool("Helicopter", true);
			ArrayPrefs.SetVector3("HeliPosition", instance.transform.position);
			ArrayPrefs.SetVector3("HeliRotation", instance.transform.eulerAngles);
			PlayerPrefs.SetFloat("HeliSpeed", instance.speed);
			ArrayPrefs.SetVector3("HeliTarget", Target.position);
			PlayerPrefs.SetFloat("HeliTime", instance.timer);
		}
		else
		{
			ArrayPrefs.SetBool("Helicopter", false);
		}
	}

	public static void RequestHelicopter(GameObject target)
	{
		// Ignored while cops cannot spawn or a chase is already running; RequestHelicopterOverride
		// below skips both checks and starts from the given timer, so a later timer shortens the
		// descent and the 60 second limit.
		if (SpawnCops.canSpawnCops && !instance.Enabled)
		{
			Target = target.transform;
			cp = target.GetComponent<CarPhysics>();
			instance.transform.position = target.transform.position + Vector3.up * 200f + -target.transform.forward * 30f;
			instance.gameObject.SetActive(true);
			instance.timer = 0f;
			instance.SetEnable();
		}
	}

	public static void RequestHelicopterOverride(GameObject target, float HeliTime, bool Override = false)
	{
		Target = target.transform;
		cp = target.GetComponent<CarPhysics>();
		instance.transform.position = target.transform.position + Vector3.up * 200f + -target.transform.forward * 30f;
		instance.gameObject.SetActive(true);
		instance.timer = HeliTime;
		instance.SetEnable();
	}

	public static void InitializeHelicopter()
	{
		if (ArrayPrefs.GetBool("Helicopter"))
		{
			// The saved target is matched to the nearest car by squared distance, starting from
			// the first entry of AllCars, which must therefore hold at least one car.
			CarPhysics carPhysics = CarPhysics.AllCars[0];
			Vector3 savedTarget = ArrayPrefs.GetVector3("HeliTarget");
			float closestSqr = (savedTarget - carPhysics.transform.position).sqrMagnitude;
			Transform closest = carPhysics.transform;
			for (int i = 0; i < CarPhysics.AllCars.Count; i++)
			{
				float candidateSqr = (CarPhysics.AllCars[i].transform.position - savedTarget).sqrMagnitude;
				if (candidateSqr < closestSqr)
				{
					closestSqr = candidateSqr;
					closest = CarPhysics.AllCars[i].transform;
				}
			}
			Target = closest;
			cp = closest.GetComponent<CarPhysics>();
			instance.transform.position = ArrayPrefs.GetVector3("HeliPosition");
			instance.transform.eulerAngles = ArrayPrefs.GetVector3("HeliRotation");
			instance.gameObject.SetActive(true);
			instance.InitializeEnable();
		}
	}

	/// <summary>
	/// Same as SetEnable except that timer and speed come from the saved prefs instead of being
	/// reset.
	/// </summary>
	protected void InitializeEnable()
	{
		endTimer = 0f;
		endChase = false;
		Enabled = true;
		shouldAdd = true;
		timer = PlayerPrefs.GetFloat("HeliTime");
		if (!Target)
		{
			return;
		}
		cm = Target.GetComponent<ChaseManager>();
		speed = PlayerPrefs.GetFloat("HeliSpeed");
		lastPosition = base.transform.position;
		nextPosition = lastPosition;
		lastRotation = base.transform.rotation;
		nextRotation = lastRotation;
	}

	private void Update()
	{
		// Fraction of the current physics step already elapsed: 0.01 s into a 0.02 s step gives
		// 0.5, so the pose is drawn halfway between the last two FixedUpdate results.
		float stepFraction = Time.time - Time.fixedTime;
		stepFraction /= Time.fixedDeltaTime;
		m_transform.position = Vector3.Lerp(lastPosition, nextPosition, stepFraction);
		m_transform.rotation = Quaternion.Lerp(lastRotation, nextRotation, stepFraction);
		// 1440 degrees per second is four turns a second, with the two rotors spinning in opposite
		// directions.
		Rotor1.Rotate(0f, 1440f * Time.deltaTime, 0f, Space.Self);
		Rotor2.Rotate(0f, -1440f * Time.deltaTime, 0f, Space.Self);
		RaycastHit hitInfo = default(RaycastHit);
		// Rotor wash particles show only when ground lies within 100 units below.
		if (Physics.Raycast(m_transform.position, Vector3.down, out hitInfo, 100f, (int)ground))
		{
			emission.enabled = true;
			particles.transform.position = hitInfo.point;
		}
		else
		{
			emission.enabled = false;
		}
		helper.position = spotLight.position;
		helper.LookAt(cp.attachedRigidbody.worldCenterOfMass);
		// A NaN spotlight rotation is reset to the light's current rotation before smoothing
		// continues.
		if (float.IsNaN(lastSpotlight.w + lastSpotlight.x + lastSpotlight.y + lastSpotlight.z))
		{
			lastSpotlight = spotLight.rotation;
		}
		lastSpotlight = Quaternion.Lerp(lastSpotlight, helper.rotation, Time.deltaTime * 10f);
		spotLight.rotation = lastSpotlight;
		lastLocalVelocity = localVelocity;
		// The frame-to-frame change in velocity, turned into local axes, drives the body tilt:
		// forward change pitches and sideways change rolls, each scaled by 60 and limited to 30
		// degrees.
		localVelocity = (m_transform.position - lastPosUpdate) / Time.deltaTime;
		lastLocalVelocity = m_transform.InverseTransformDirection(localVelocity - lastLocalVelocity);
		animX = MathExtension.SmoothMoveFloat(animX, lastLocalVelocity.z * 60f, 20f, Time.deltaTime);
		animZ = MathExtension.SmoothMoveFloat(animZ, lastLocalVelocity.x * 60f, 20f, Time.deltaTime);
		animX = Mathf.Clamp(animX, -30f, 30f);
		animZ = Mathf.Clamp(animZ, -30f, 30f);
		visuals.localRotation = Quaternion.Lerp(visuals.localRotation, Quaternion.Euler(animX, 0f, animZ), Time.deltaTime * 5f);
		lastPosUpdate = m_transform.position;
	}

	private void FixedUpdate()
	{
		// Start from the pose computed last step, which is where interpolation in Update was
		// heading.
		lastPosition = nextPosition;
		lastRotation = nextRotation;
		m_transform.position = nextPosition;
		m_transform.rotation = nextRotation;
		float sqrMagnitude = (m_transform.position - Target.position).sqrMagnitude;
		if (sqrMagnitude > escapeDistance)
		{
			if (!shouldAdd)
			{
				cm.Pursuers.Remove(m_transform);
			}
			shouldAdd = true;
		}
		else
		{
			if (shouldAdd)
			{
				cm.Pursuers.Add(m_transform);
			}
			shouldAdd = false;
		}
		// Winding down: speed falls by 15 per second to zero while the helicopter keeps moving
		// forward and climbs 30 units a second; after 10 seconds EndChase hides it.
		if (endChase)
		{
			speed -= 15f * Time.fixedDeltaTime;
			if (speed < 0f)
			{
				speed = 0f;
			}
			m_transform.position += speed * Time.fixedDeltaTime * m_transform.forward;
			m_transform.position += Vector3.up * 30f * Time.fixedDeltaTime;
			nextPosition = m_transform.position;
			nextRotation = m_transform.rotation;
			endTimer += Time.fixedDeltaTime;
			if (endTimer > 10f)
			{
				EndChase();
			}
			return;
		}
		timer += Time.fixedDeltaTime;
		speed = cp.GetSpeedFloat(CarPhysics.Unit.MetersPerSecond);
		m_transform.position = Target.position;
		// Desired distance ahead grows with speed, with Lerp clamping the ratio: 50 units when
		// stopped, 212.5 at 75 m/s, 375 from 150 m/s up.
		float targetDistance = 50f * Mathf.Lerp(1f, 7.5f, speed / 150f);
		if (zPos < targetDistance)
		{
			// Random walk on zPos whose range is skewed toward targetDistance by three times the
			// gap, so it drifts there while jittering by up to 5 units a second.
			zPos += UnityEngine.Random.Range(-5f, 5f + (targetDistance - zPos) * 3f) * Time.fixedDeltaTime;
		}
		else
		{
			zPos += UnityEngine.Random.Range(-5f + (targetDistance - zPos) * 3f, 5f) * Time.fixedDeltaTime;
		}
		// Sideways offset eases between -4 and 4 local units, one way every 5.7 seconds.
		m_transform.position = Target.TransformPoint(Mathf.SmoothStep(-4f, 4f, Mathf.PingPong(Time.time / 5.7f, 1f)), 0f, zPos);
		Vector3 position = m_transform.position;
		Vector3 localPosition = Target.InverseTransformPoint(position);
		RaycastHit hitInfo = default(RaycastHit);
		// Ray from the car, at the helicopter's previous height, along the car's forward axis;
		// geometry within the planned distance plus 4 holds the helicopter 4 units short of it,
		// and zPos eases toward that distance.
		if (Physics.Raycast(new Vector3(Target.position.x, nextPosition.y, Target.position.z), Target.forward, out hitInfo, localPosition.z + 4f, (int)world, QueryTriggerInteraction.Ignore))
		{
			position = Target.TransformPoint(localPosition.x, localPosition.y, hitInfo.distance - 4f);
			zPos = Mathf.Lerp(zPos, hitInfo.distance - 4f, Time.fixedDeltaTime * 10f);
		}
		// Height above the car eases from 200 down to 10 over the first 5 seconds of timer and
		// stays at 10 after that.
		float height = Target.position.y + Mathf.SmoothStep(200f, 10f, timer / 5f);
		position.y = height;
		// Horizontal movement follows slowly and height four times faster, both smoothed from the
		// previous step's position.
		position.x = Mathf.Lerp(nextPosition.x, position.x, Time.fixedDeltaTime * 0.5f);
		position.z = Mathf.Lerp(nextPosition.z, position.z, Time.fixedDeltaTime * 0.5f);
		position.y = Mathf.Lerp(nextPosition.y, position.y, Time.fixedDeltaTime * 2f);
		position = Target.InverseTransformPoint(position);
		// In the car's local space the helicopter never ends more than 10 units behind it.
		position.z = Mathf.Max(position.z, -10f);
		m_transform.position = Target.TransformPoint(position);
		// If ground lies within 6 units below, lift the helicopter to 6 units above the hit point.
		if (Physics.Raycast(m_transform.position + Vector3.up, Vector3.down, out hitInfo, 7f, (int)ground, QueryTriggerInteraction.Ignore))
		{
			position = m_transform.position;
			position.y = hitInfo.point.y + 6f;
			m_transform.position = position;
		}
		// Any of these starts the wind-down: escape, a tunnel, a disabled ChaseManager, or 60
		// seconds of chase unless Perma is set.
		if (cm.Escaped)
		{
			endChase = true;
		}
		if (TunnelEcho.isInTunnel)
		{
			endChase = true;
		}
		if (!cm.enabled)
		{
			endChase = true;
		}
		if (timer >= 60f && !Perma)
		{
			endChase = true;
		}
		// Turn gradually toward the horizontal direction of travel.
		Vector3 travel = m_transform.position - nextPosition;
		travel.y = 0f;
		m_transform.rotation = Quaternion.Lerp(nextRotation, Quaternion.LookRotation(travel), Time.fixedDeltaTime);
		nextPosition = m_transform.position;
		nextRotation = m_transform.rotation;
		lastLocalVelocity = localVelocity;
		localVelocity = (nextPosition - lastPosition) / Time.fixedDeltaTime;
	}

	public void EndChase()
	{
		base.gameObject.SetActive(false);
		// Clearing Enabled lets RequestHelicopter start a new chase.
		cm.Pursuers.Remove(m_transform);
		Enabled = false;
	}
}
