using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(CarPhysics))]
public class ChaseAI : MonoBehaviour 
{
	// Cop rubber banding
	public int CopLevel;

	// Links to other vehicles
	public static List<ChaseAI> AllCops = new List<ChaseAI>();
	public static bool DestroyOnEscape = true;
	private CarPhysics m_Target;
	public CarPhysics Target
	{
		get
		{
			return m_Target;
		}
			
		set
		{
			m_Target = value;
			// Cached so FixedUpdate can read the target position; assigning null throws here.
			targetTransform = value.transform;
		}
	}

	// Prevent erratic AI movement
	public static float escapeDistance
	{
		get
		{
			return Mathf.Sqrt(m_escapeDistance);
		}
		set
		{
			m_escapeDistance = value * value;
		}
	}
	/// <summary>
	/// Squared escape radius, stored squared so distance checks can skip the square root; 62500 is
	/// 250 units. The setter squares its input and the getter returns the root.
	/// </summary>
	protected static float m_escapeDistance = 62500f;
	/// <summary>
	/// Squared despawn radius: 250000 is 500 units, twice the escape distance, so a cop first stops
	/// counting as a pursuer and only later ends the pursuit.
	/// </summary>
	protected static float m_despawnDistance = 250000f;

	// Input
	public LayerMask CollisionLayers;
	public LayerMask RoadWidthLayers;

	// Links to internal stuff
	CarPhysics CP;
	Transform m_transform;
	Transform velocityTracker;
	Transform targetTracker;

	// Should this AI become a ramming vehicle
	public bool Ram;

	// Collision check
	Collider[] colliders;
	int[] layers;

	// State checks
	bool handbrake;
	ChaseManager CM;

	// Optimization? Probably not.
	Transform targetTransform;
	bool Terminated;

	//Steer and throttle will be fed after calculations based on the variable of target
	float steer;
	float throttle;
	public bool Obstructed = false;

	//This bool check wether the script should add this gameobject to pursuing list
	//A controller that manages to get no fine for a set of time or has lost the pursuit should not be a target
	bool AddChaser=true;
	bool AddArrester=true;

	//===
	//stuck recovery timers and distance tracking
	private float reversingTime = 0f;
	private float reverseTimer = 0f;
	private float rightDistance;
	private float leftDistance;
	private float Distance;
	public static Vector3 half{get{return new Vector3(0f,0.5f,0f);}}
	//===

	bool canHandbrake = true;
	float handBrakeTime = 0.15f;
	float LastThrottle = 1;
	float LastSteer;

	void Start()
	{
		CP = GetComponent<CarPhysics>();
		m_transform = transform;
		velocityTracker = new GameObject().transform;
		velocityTracker.name = "Velocity Tracker";
		velocityTracker.parent = m_transform;
		velocityTracker.localPosition = half;
		targetTracker = new GameObject().transform;
		targetTracker.parent = m_transform;
		targetTracker.localPosition = half;
		gameObject.AddComponent<CopRubberBander>();

		// Every child collider and its original layer are saved once, so SetLayers and
		// RestoreLayers can switch them and put them back by index.
		colliders = GetComponentsInChildren<Collider>(true);
		layers = new int[colliders.Length];
		for (int i = 0; i < layers.Length; i++)
		{
			layers[i] = colliders[i].gameObject.layer;
		}
	}

	void SetLayers()
	{
		for (int i = 0; i < colliders.Length; i++)
		{
			// Layer 2 is Unity's built-in Ignore Raycast layer, so this car's own raycasts don't
			// hit its own colliders. RestoreLayers must run after every SetLayers call.
			colliders[i].gameObject.layer = 2;
		}
	}

	void RestoreLayers()
	{
		for (int i = 0; i < colliders.Length; i++)
		{
			colliders[i].gameObject.layer = layers[i];
		}
	}

	void Awake()
	{
		gameObject.AddComponent<PoliceSpeech>();
	}

	void OnEnable()
	{
		AllCops.Add(this);
	}

	void OnDisable()
	{
		AllCops.Remove(this);
		if (CM)
		{
			CM.Pursuers.Remove(m_transform);
		}
	}

	void EndPursuit()
	{
		// Guard so the shutdown messages are sent only once, even though FixedUpdate keeps calling
		// this while the target is missing or escaped.
		if (Terminated)
		{
			return;
		}
		Terminated = true;

		Debug.Log("SDF");
		CP.Enabled = false;
		SendMessage("SuspectEscaped");
		if (DestroyOnEscape)
		{
			gameObject.SendMessage("Terminate", CopLevel);
		}
	}

	/// <summary>
	/// Holds the handbrake for handBrakeTime, then releases it and blocks a new pull for one
	/// second.
	/// </summary>
	IEnumerator HandbrakeSteer()
	{
		canHandbrake = false;
		handbrake = true;
		yield return new WaitForSeconds(handBrakeTime);
		StartCoroutine(HandbrakeCooldown());
	}

	IEnumerator HandbrakeCooldown()
	{
		handbrake = false;
		yield return new WaitForSeconds(1f);
		canHandbrake = true;
	}

	public float distanceToTarget {
		get {
			return Distance;
		}
	}

	public ChaseManager chaseManager {
		get {
			return CM;
		}
	}

	public int Aggressiveness
	{
		get
		{
			return CM.aggressiveness;
		}
	}

	void FixedUpdate()
	{
		if (!Target)
		{
			EndPursuit();
			Debug.Log("Reason1");
			return;
		}

		targetTransform = Target.transform;
		if (!CM)
		{
			// The chase manager lives on the target and is shared by all cops; the first cop to
			// need it creates it when it is absent.
			CM = Target.GetComponent<ChaseManager>();
			if (!CM)
			{
				CM = Target.gameObject.AddComponent<ChaseManager>();
			}
			CM.enabled = true;
		}
		//If end pursuit, terminate
		if (CM.Escaped)
		{
			Debug.Log("reason2");
			EndPursuit();
			return;
		}
		if (!CM.enabled)
		{
			Debug.Log("reason3");
			EndPursuit();
			return;
		}

		// Car disabled without a bust: leave both lists and end the pursuit once farther than 100
		// units (10000 squared).
		if (!CP.Enabled && !CM.Busted)
		{
			if (!AddArrester)
			{
				CM.ArrestAttempters.Remove(this);
			}
			if (!AddChaser)
			{
				CM.Pursuers.Remove(m_transform);
			}

			if ((targetTransform.position - m_transform.position).sqrMagnitude > 10000f)
			{
				EndPursuit();
			}
			return;
		}

		if (CM.Busted)
		{
			CP.Enabled = false;
			return;
		}

		// From here on this car's colliders ignore raycasts; RestoreLayers at the end of the
		// method undoes this, so no early return may be added in between.
		SetLayers();

		Vector3 velocity = CP.attachedRigidbody.velocity;
		Vector3 targetVelocity = m_Target.attachedRigidbody.velocity;

		float sqrDist = (m_transform.position - targetTransform.position).sqrMagnitude;
		Distance = Mathf.Sqrt(sqrDist);

		//throttles if distance is more than escapeDistance;
		if (sqrDist > m_escapeDistance)
		{
			// AddChaser false means this cop is in the Pursuers list; it leaves the list beyond
			// the escape radius and rejoins once back inside it.
			if (!AddChaser)
			{
				CM.Pursuers.Remove(m_transform);
				AddChaser = true;
			}
			if (sqrDist > m_despawnDistance)
			{
				Debug.Log("reason5");
				EndPursuit();
			}
		}
		else if (AddChaser)
		{
			CM.Pursuers.Add(m_transform);
			AddChaser = false;
			CM.enabled = true;
		}
		bool predictedBlock = false;
		bool sharpSteeringBlock = false;
		float targetSpeed = Target.GetSpeed(CarPhysics.Unit.MilesPerHour);
		float mySpeed = CP.GetSpeed(CarPhysics.Unit.MilesPerHour);

		//=== Arresting system
		//if player stops, allow few cars to flank it on the side [caution: execute before other blocking calculations]
		if (targetSpeed < 10f && sqrDist < 16f * 16f)
		{
			if (sqrDist < 8f * 8f)
			{
				predictedBlock = true;
			}
			if (AddArrester)
			{
				CM.ArrestAttempters.Add(this);
				AddArrester = false;
			}
		}
		else if (!AddArrester)
		{
			CM.ArrestAttempters.Remove(this);
			AddArrester = true;
		}

		//=== Arresting system
		//forced braking if ChaseManager says is arresting
		if (CM.isArresting && mySpeed * mySpeed > sqrDist)
		{
			predictedBlock = true;
		}

		//=== Blocking system
		//if not ramming, predict a dangerous overcome of the target
		//compares the relative distance y=mx+c v=d/t
		if (!Ram)
		{
			//if traffic slows down or target overtakes, prepare for braking
			if ((velocity - targetVelocity).sqrMagnitude > (sqrDist + 25f/*5m*/) && (mySpeed > targetSpeed) && (mySpeed > 45f))
			{
				predictedBlock = true;
			}
		}

		var targetDirection = (targetVelocity).normalized;
		targetTracker.localPosition = half;
		targetTracker.LookAt(targetTransform.position);
		float angleToTarget = Vector3.Dot(targetTracker.forward, m_transform.forward);

		//target is behind
		if (angleToTarget < -0.9f && mySpeed > 30f)
		{
			predictedBlock = true;
		}
		//===

		//=== variables for steering system
		velocityTracker.localPosition = half;
		// Aims at the point the target will reach in one third of a second at its current
		// velocity.
		velocityTracker.LookAt(targetTransform.position + targetVelocity / 3f);
		float trackAngle = Vector3.Dot(velocityTracker.forward, m_transform.forward);

		// If the lead point falls behind this car, it follows the target's travel direction
		// instead.
		if (trackAngle < 0f && targetSpeed > 10f)
		{
			// replace wrong prediction with current pursuit angle
			velocityTracker.forward = targetDirection;
			if (mySpeed > targetSpeed)
			{
				predictedBlock = true;
			}
		}
		//===
		float aim = Vector3.Dot(CP.VelocityNormalized, targetDirection);

		RaycastHit hit;
		Vector3 localVelocity = m_transform.InverseTransformDirection(velocity);
		float forwardSpeed = localVelocity.z;
		float predictedSteer = 1.2f;
		float rightDV = 0f;
		float centerDV = 0f;
		float leftHorizontalDistance = 1.2f;
		float rightHorizontalDistance = 1.2f;
		float leftDV = rightDV = 0f;

		if (Vector3.Dot(velocityTracker.forward, m_transform.forward) > 0f && !CP.isReversing)
		{
			//anti-calculation field; it is anti lead because it doesn't lead the target but it leads the AI to not collide with anything
			//center velocity tracker
			if (Physics.Raycast(velocityTracker.position, velocityTracker.forward, out hit, forwardSpeed, CollisionLayers, QueryTriggerInteraction.Ignore))
			{
				float dV;
				if (hit.rigidbody)
				{
					dV = forwardSpeed - m_transform.InverseTransformDirection(hit.rigidbody.velocity).z;
				}
				else
				{
					dV = forwardSpeed;
				}
				centerDV = CarPhysics.CalculateDV(dV, hit.distance);
			}

			//left velocity tracker
			if (Physics.Raycast(velocityTracker.position + -velocityTracker.right * leftHorizontalDistance,
			    velocityTracker.forward,
			    out hit,
			    forwardSpeed,
			    CollisionLayers,
			    QueryTriggerInteraction.Ignore))
			{
				float dV;
				if (hit.rigidbody)
				{
					dV = forwardSpeed - m_transform.InverseTransformDirection(hit.rigidbody.velocity).z;
				}
				else
				{
					dV = forwardSpeed;
				}
				leftDV = CarPhysics.CalculateDV(dV, hit.distance);
			}

			//right velocity tracker
			if (Physics.Raycast(velocityTracker.position + velocityTracker.right * rightHorizontalDistance,
			    velocityTracker.forward,
			    out hit,
			    forwardSpeed,
			    CollisionLayers,
			    QueryTriggerInteraction.Ignore))
			{
				float dV;
				if (hit.rigidbody)
				{
					dV = forwardSpeed - m_transform.InverseTransformDirection(hit.rigidbody.velocity).z;
				}
				else
				{
					dV = forwardSpeed;
				}
				rightDV = CarPhysics.CalculateDV(dV, hit.distance);
			}

			if (rightDV + leftDV + centerDV > 0f)
			{
				if (Mathf.Max(rightDV, Mathf.Max(leftDV, centerDV)) > 1.75f && mySpeed > 30f)
				{
					predictedBlock = true;
				}

				// Left and right are nearly equal, so two diagonal rays (unit vectors about 26.6
				// degrees off forward) choose the turn. 9000 means no hit, and with no hit or a
				// tie the car turns right.
				if (MathExtension.Approximately(leftDV, rightDV, 0.2f))
				{
					float dist1 = 9000f;
					float dist2 = 9000f;
					//steer right
					if(Physics.Raycast(velocityTracker.position,
					                    m_transform.TransformDirection(0.44721360f,0f,0.89442720f),out hit, forwardSpeed,
					                     CollisionLayers, QueryTriggerInteraction.Ignore))
					{
						dist1 = hit.distance;
					}

					//steer left
					if(Physics.Raycast(velocityTracker.position,
					                    m_transform.TransformDirection(-0.44721360f,0f,0.89442720f),out hit, forwardSpeed,
					                     CollisionLayers, QueryTriggerInteraction.Ignore))
					{
						dist2 = hit.distance;
					}

					//no obstruction on either side
					if (Mathf.Min (dist1, dist2) > 8000f)
					{
						// Putting the strongest danger into leftDV steers right, because leftDV is
						// added to steer below.
						leftDV = Mathf.Max(leftDV, Mathf.Max(rightDV, centerDV));
						rightDV = 0f;
					}
					else if (MathExtension.Approximately(dist2, dist1, 0.2f))
					{
						leftDV = Mathf.Max(leftDV, Mathf.Max(rightDV, centerDV));
						rightDV = 0f;
					}
					else if (dist1 < dist2)
					{
						rightDV = Mathf.Max(leftDV, Mathf.Max(rightDV, centerDV));
						leftDV = 0f;
					}
					else
					{
						leftDV = Mathf.Max(leftDV, Mathf.Max(rightDV, centerDV));
						rightDV = 0f;
					}
				}
				else
				{
					if (rightDV < leftDV)
					{
						leftDV = Mathf.Max(leftDV, Mathf.Max(rightDV, centerDV));
						rightDV = 0f;
					}
					else
					{
						rightDV = Mathf.Max(leftDV, Mathf.Max(rightDV, centerDV));
						leftDV = 0f;
					}
				}
			}

		}
		else if (mySpeed > 10f)
		{
			//when reverse, no prediction will be done
			predictedBlock = true;	
		}
		

		//pursuit Calculations; steering direction = target Local angle - predictionDV * pursuitIntensity
		steer = velocityTracker.localEulerAngles.y;
		// Maps the 0 to 360 Euler angle onto -180 to 180 so left and right turns have opposite
		// signs.
		if (steer > 180f)
		{
			steer -= 360f;
		}

		//the speed for which the self controller is able to react to target instantaneously
		//pursitIntensity = how fast can the car skid following the target path;
		float pursuitIntensity = Mathf.Lerp(5f * CP.MaxTorque, 15f, mySpeed / 30f);

		steer -= rightDV * pursuitIntensity;
		steer += leftDV * pursuitIntensity;

		if (mySpeed > 30f)
		{
			if(Mathf.Abs(steer) > 70f || predictedSteer > 6f)
            {
				predictedBlock = true;
			}
         }

		steer = Mathf.Clamp(steer / pursuitIntensity, -1f, 1f);
		// Limits steer to between 0.6 and 1 when it points the same way the car is already yawing,
		// so a car close to skid speed gets less steering.
		float maxSkidsVelocity = CarPhysics.GetSkidsVelocity(CP.MaxTorque, CP.MaxGrip) * 3f;
		maxSkidsVelocity = Mathf.Abs(mySpeed / maxSkidsVelocity);
		maxSkidsVelocity = Mathf.Lerp(0.6f, 1f, maxSkidsVelocity);

		if (MathExtension.SignEqual(CP.attachedRigidbody.angularVelocity.y, steer))
		{
			steer = Mathf.Clamp(steer, -maxSkidsVelocity, maxSkidsVelocity);
		}

		//=== stuck reversing recovery system
		bool reverseBlock = false;

        // am I stuck?
        if (CP.isGrounded)
        {
            if (mySpeed < 3f && !CM.isArresting)
            {
                reverseTimer += Time.fixedDeltaTime;
            }
            else if (reverseTimer > 0f)
            {
                reverseTimer -= Time.fixedDeltaTime;
            }
            else
            {
                reverseTimer = 0f;
            }

            if (reverseTimer > 1.2f)
            {
                // Up to 3 s of reversing for weak cars, falling to 0.8 s at MaxTorque 15. Then
                // both timers reset so the car drives forward again.
                if (reversingTime > Mathf.Lerp(3f, 0.8f, CP.MaxTorque / 15f))
                {
                    reverseTimer = 0f;
                    reversingTime = 0f;
                }
                else
                {
                    // Keeps the timer above the 1.2 trigger so reversing continues until the time
                    // limit runs out.
                    reverseTimer = 1.45f;
                    reversingTime += Time.fixedDeltaTime;
                    reverseBlock = true;
                }
            }
        }
        //===

        //=== sharp steer prediction
        if (mySpeed > 30f)
        {
			if (Mathf.Abs(steer) > 0.75f)
            {
                steer = Mathf.Sign(steer);
				//is the AI able to complete a sharp turn?
                if (aim < 0.95f)
                {
					predictedBlock = true;
					//auto Brake steer means allowing AI to u-turn, above 45mph
					if(aim < 0.9f && mySpeed > 45f)
						sharpSteeringBlock = true;
	                //along with braking helps steering =======V
	                //handBrake is the time the handbrake script is supposed to remain on for abit of time
	                handBrakeTime = Mathf.LerpUnclamped(0.7f, 0.15f, aim / 0.9f);
				}
            }
		}
		// Under low slip the car counter-steers against the slip sign, and below 0.55 it also
		// brakes. Between 0.65 and 0.8 it halves steering that follows the slip.
		if (!sharpSteeringBlock && Mathf.Abs(CP.slip) < 0.8f)
		{
			if (Mathf.Abs(CP.slip) < 0.65f)
			{
				if (Mathf.Abs(CP.slip) < 0.55f)
				{
					predictedBlock = true;
				}
				steer = -Mathf.Sign(CP.slip);
			}
			else if (Mathf.Sign(steer) == Mathf.Sign(CP.slip))
			{
				steer *= 0.5f;
			}
		}

		if (CP.isReversing)
		{
			// Steering is mirrored when moving backward so the car still turns toward the target.
			steer = -steer;
		}
		//===

		//===== this section controls the brake, reverse, idle and forward displacement of the chase AI
		bool brake = false;
		if (predictedBlock)
		{
			// When moving slowly, brake instead of reversing
			if (mySpeed > 3f)
			{
				if (CP.isReversing)
				{
					throttle = 1f;
				}
				else
				{
					throttle = -1f;
				}
			}
			else
			{
				brake = true;
				throttle = 0f;
			}
		}
		// Is the AI stuck and need a reverse to free itself
		else if (reverseBlock)
		{
			throttle = -1f;
		}
		else
		{
			throttle = 1f;
		}

		//brake steer does a u turn when too close to the target
		//I don't know about this because it might act up if you aren't careful leave this controller a good distance behind the target
		if (sharpSteeringBlock)
        {
			if(canHandbrake)
				StartCoroutine(HandbrakeSteer());
		}

		//doesn't matter if the ChaseAI is reversing the script will be a control of the pursuit.
		//it wastes resources but it is needed.
		//===

		LastThrottle = MathExtension.SmoothMoveFloat(LastThrottle, throttle, 8f);
		LastSteer = MathExtension.SmoothMoveFloat(LastSteer, steer, 4f);
		// Rounding turns the smoothed throttle into -1, 0 or 1.
		CP.UpdateInput(CP.OverrideHandbrake ? 0f : Mathf.Round(LastThrottle), LastSteer, handbrake || brake);

		//Added a morphing update input so that predicted throttle, steer can smoothen out based on a factor
		//it will not look so digital anymore
		RestoreLayers();
	}
}
