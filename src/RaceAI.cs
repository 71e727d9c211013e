using System.Collections;
using UnityEngine;

[RequireComponent(typeof(RaceProgress))]
public class RaceAI : MonoBehaviour {
    /// <summary>
    /// Waypoint the car is currently heading for; nextWaypoint2, next4 and next6 are taken from the
    /// params' next, next3 and next5 entries, further along the route.
    /// </summary>
    public Transform nextWaypoint;
    public Transform nextWaypoint2;
    Transform next4;
    /// <summary>
    /// Unit direction from nextWaypoint2 to next4, with its length kept separately in
    /// next2To4Magnitude; together they give the direction and range of the second-stage collision
    /// rays.
    /// </summary>
    Vector3 next2To4;
    float next2To4Magnitude;
    Transform next6;
    Vector3 next4to6;
    float next4To6Magnitude;

    /// <summary>
    /// Child transforms used as probes: after LookAt, their localEulerAngles.y is the bearing to a
    /// point relative to the car's heading.
    /// </summary>
    Transform steerTracker;
    Transform waypointTracker;

    CarPhysics CP;
    RaceProgress RP;
    Transform m_transform;
    Rigidbody rb;

    /// <summary>
    /// Persists across steps; it is set only when cornering too fast and cleared by several later
    /// checks in FixedUpdate.
    /// </summary>
    bool handbrake;

    float handBrakeTime;

    /// <summary>
    /// Time spent in the current stuck-reverse manoeuvre; reverseTimer grows while the grounded car
    /// is nearly stopped.
    /// </summary>
    float reversingTime;

    float reverseTimer;

    [HideInInspector]
    public float maxSpeed;
    [HideInInspector]
    public NitroVisuals[] nV;
    [Header("Nitro")]
    public Transform[] Nitro = new Transform[0];
    NitroSounds nitroSounds;
    bool nitro;

    /// <summary>
    /// Offsets added to the captured defaults on every active step, so values set here do not build
    /// up over repeated steps.
    /// </summary>
    [HideInInspector]
    public float forceAdd;
    /// <summary>
    /// Stays -1 until the first active FixedUpdate copies CP.MaxTorque into it.
    /// </summary>
    float defaultForce = -1f;
    float defaultBrakeForce;
    [HideInInspector]
    public float brakeAdd;
    [HideInInspector]
    public float gripAdd;

    [Header("Driving Style")]
    public float NitroUse = 1f;
    /// <summary>
    /// Sets the steer threshold for the handbrake to 1 - HandbrakeUse * 0.1, so 0.2 gives 0.98; 0
    /// or below turns the handbrake off entirely.
    /// </summary>
    public float HandbrakeUse = 0.2f;
    bool initialized;

    public float Difficulty = 1f;

    /// <summary>
    /// Multiplies the waypoint speed limit, both for cornering and for the kinematic far-away mode.
    /// </summary>
    public float Aggressiveness = 1f;

    /// <summary>
    /// Engine pitch range captured at initialization; the nitro variants are 1.2 times these
    /// values.
    /// </summary>
    float maxPitch;
    float nitroMaxPitch;

    float minPitch;
    float nitroMinPitch;

    /// <summary>
    /// Ramp from 0 to 1 that blends the pitch toward the nitro range; it moves by 2 per second, so
    /// a full ramp takes 0.5 s.
    /// </summary>
    float nitroLerp;

    /// <summary>
    /// True while the car runs in kinematic far-away mode instead of rigidbody physics.
    /// </summary>
    bool disablePhysics;

    /// <summary>
    /// The velocity.
    /// </summary>
    public Vector3 velocity {
        // In far mode the rigidbody is kinematic with zeroed velocity, so the speed is rebuilt as
        // forward times disabledSpeed, in meters per second.
        get {
            if (disablePhysics) {
                return m_transform.forward * disabledSpeed;
            } else {
                return CP.attachedRigidbody.velocity;
            }
        }
    }

    /// <summary>
    /// The squared distance for certain optimizations.
    /// </summary>
    public const float disableDistance = 22500f;

    /// <summary>
    /// Speed in meters per second, integrated by hand while in far mode; it is written back into
    /// the rigidbody when physics resumes.
    /// </summary>
    float disabledSpeed;

    DontGoThroughThings dontClip;
    /// <summary>
    /// Last ground hit found in far mode; it sets the body's orientation and the position where
    /// physics resumes.
    /// </summary>
    RaycastHit lastGroundedPosition;

    /// <summary>
    /// Accepts params only for the waypoint the car is already targeting, or for any waypoint when
    /// there is no target yet. The old target becomes point1 and the new one point2. Example:
    /// target A, params.current A, params.next B gives point1 = A, nextWaypoint = B.
    /// </summary>
    void SetNextWaypoint(RaceWaypoints.Params m_params) {
        if(m_params.current != nextWaypoint && nextWaypoint != null) {
            return;
        }
        if(nextWaypoint == null) {
            point1 = transform.position;
        } else {
            point1 = nextWaypoint.position;
        }
        nextWaypoint = m_params.next.transform;
        maxSpeed = m_params.maxSpeed;
        nextWaypoint2 = m_params.next.next1.transform;
        next4 = m_params.next.next3.transform;
        next2To4 = next4.position - nextWaypoint2.position;
        next2To4Magnitude = next2To4.magnitude;
        next2To4 /= next2To4Magnitude;
        next6 = m_params.next.next5.transform;
        next4to6 = next6.position - next4.position;
        next4To6Magnitude = next4to6.magnitude;
        next4to6 /= next4To6Magnitude;
        point2 = nextWaypoint.position;
        line1 = point2 - point1;
        line1Magnitude = line1.magnitude;
        line1 /= line1Magnitude;
        if(nextWaypoint2) {
            line2 = (nextWaypoint2.position - point2).normalized;
        }
    }

    /// <summary>
    /// Same caching as SetNextWaypoint but without the current-waypoint check, and the segment
    /// starts at the car's own position instead of the previous waypoint.
    /// </summary>
    void SetWaypointOverride(RaceWaypoints.Params m_params) {
        nextWaypoint = m_params.next.transform;
        maxSpeed = m_params.maxSpeed;
        nextWaypoint2 = m_params.next.next1.transform;
        next4 = m_params.next.next3.transform;
        next2To4 = next4.position - nextWaypoint2.position;
        next2To4Magnitude = next2To4.magnitude;
        next2To4 /= next2To4Magnitude;
        next6 = m_params.next.next5.transform;
        next4to6 = next6.position - next4.position;
        next4To6Magnitude = next4to6.magnitude;
        next4to6 /= next4To6Magnitude;
        point1 = transform.position;
        point2 = nextWaypoint.position;
        line1 = point2 - point1;
        line1Magnitude = line1.magnitude;
        line1 /= line1Magnitude;
        if(nextWaypoint2) {
            line2 = (nextWaypoint2.position - point2).normalized;
        }
    }

    /// <summary>
    /// point1 to point2 is the current segment; line1 is its unit direction, line1Magnitude its
    /// length, and line2 the unit direction to the waypoint after.
    /// </summary>
    Vector3 point1;
    Vector3 point2;
    Vector3 point3;

    Vector3 line1;
    Vector3 line2;

    float line1Magnitude;

    /// <summary>
    /// Projects the car onto the segment line through NearestPointOnLine and moves 10 units further
    /// along it. The result is returned while isBetween accepts it or it lies behind point1;
    /// otherwise point2 is returned. Example: points at z=0 and z=30 with the car at z=5 gives
    /// z=15; at z=25 it gives point2.
    /// </summary>
    Vector3 determineLookPoint() {
        Vector3 nearestPoint = MathExtension.NearestPointOnLine(point1, line1, m_transform.position);
        nearestPoint += line1 * 10f;
        if(MathExtension.isBetween(nearestPoint, point1, point2) || Vector3.Dot(line1, nearestPoint - point1) < 0f) {
            return nearestPoint;

        } else {
            return point2;
        }
    }

    /// <summary>
    /// Remembers the car's own transmission setting: Start forces automatic, and OnDestroy calls
    /// SetManual when this was set.
    /// </summary>
    bool Manual;

    float lastThrottle = 1f;

    /// <summary>
    /// Drifts toward random values while CP.OverrideHandbrake holds, so the engine revs unevenly.
    /// </summary>
    float revThrottle = 0.5f;
    
    /// <summary>
    /// NitroOn and NitroOff alternate by starting each other. A burst lasts 3 to 9 s times NitroUse
    /// and a pause lasts 4 to 10 s. With NitroUse at 0 or below, the flag is cleared before the
    /// first yield, so it is never true at a yield. OnDisable stops the chain.
    /// </summary>
    IEnumerator NitroOn() {
        nitro = true;
        if(NitroUse <= 0f) {
            nitro = false;
            yield return new WaitForEndOfFrame();
        }else {
            yield return new WaitForSeconds(Random.Range(3f, 9f) * NitroUse);
        }
        StartCoroutine(NitroOff());
    }

    IEnumerator NitroOff() {
        nitro = false;
        yield return new WaitForSeconds(Random.Range(4f, 10f));
        StartCoroutine(NitroOn());
    }

    /// <summary>
    /// Sets up the car. It creates one nitro visual per Nitro transform, caches components and
    /// forces automatic gearing. It also registers CP with TrafficCop, creates the probe and
    /// tracker children, and records every collider's layer for RestoreLayers.
    /// </summary>
    void Start() {
        if(Nitro.Length > 0) {
            nitroSounds = gameObject.AddComponent<NitroSounds>();
            nV = new NitroVisuals[Nitro.Length];
            for(int i = 0; i < Nitro.Length; i++) {
                nV[i] = NitroVisuals.SpawnNitro(Nitro[i]);
                nV[i].Enabled = false;
                nitroSounds.NitroOn = false;
            }
        }
        RP = GetComponent<RaceProgress>();
        m_transform = transform;
        CP = GetComponent<CarPhysics>();
        Manual = CP.ManualTransmission;
        CP.ManualTransmission = false;
        // Unity runs OnEnable before Start, when CP is still null, so the first registration
        // happens here rather than in OnEnable.
        TrafficCop.targets.Add(CP);
        rb = GetComponent<Rigidbody>();
        steerTracker = new GameObject().transform;
        steerTracker.parent = transform;
        steerTracker.localPosition = Vector3.zero;
        waypointTracker = new GameObject().transform;
        waypointTracker.parent = transform;
        waypointTracker.localPosition = Vector3.zero;
        rubberBander = gameObject.AddComponent<RacerRubberBander>();

        tracker = new GameObject().transform;
        tracker.parent = m_transform;
        tracker.gameObject.name = "Tracker";
        // The true argument includes colliders on inactive children, so all of them are moved and
        // restored together.
        colliders = GetComponentsInChildren<Collider>(true);
        // Index-aligned with colliders; RestoreLayers depends on both arrays keeping the same
        // order.
        layers = new int[colliders.Length];
        for(int i = 0; i < layers.Length; i++) {
            layers[i] = colliders[i].gameObject.layer;
        }
    }

    Collider[] colliders;

    int[] layers;

    /// <summary>
    /// Divides the bearing in degrees into a steer value. Example: a target 15 degrees right gives
    /// 2, which is clamped to 1 later, so 7.5 degrees already reaches full lock unless avoidance
    /// changes it.
    /// </summary>
    public const float SteerDivisionConstant = 7.5f;

    /// <summary>
    /// Moves the car's colliders to layer 2, Unity's built-in Ignore Raycast layer, so the car's
    /// own raycasts skip its body. Every path through FixedUpdate that calls this also calls
    /// RestoreLayers before returning.
    /// </summary>
    void SetLayers() {
        for(int i = 0; i < colliders.Length; i++) {
            colliders[i].gameObject.layer = 2;
        }
    }

    void RestoreLayers() {
        for(int i = 0; i < colliders.Length; i++) {
            colliders[i].gameObject.layer = layers[i];
        }
    }

    /// <summary>
    /// Counts active steps since the car was last paused or disabled. Far mode needs a count above
    /// 3, so the first three active steps always use full physics.
    /// </summary>
    int disableCounter;

    void OnEnable() {
        if(CP != null) {
            TrafficCop.targets.Add(CP);
        }
        StartCoroutine(NitroOff());
    }

    void OnDisable() {
        TrafficCop.targets.Remove(CP);
        StopAllCoroutines();
    }

    private RacerRubberBander rubberBander;

    void OnDestroy() {
        Destroy(rubberBander);
        if(Manual) {
            CP.SetManual();
        }
    }

    /// <summary>
    /// Makes the next active step capture fresh defaults from CP.
    /// </summary>
    public void UnInitialize() {
        initialized = false;
    }

    void FixedUpdate() {
        // During a handbrake override, nitro is shut off and the controller only revs the engine.
        // While RaceInitializer.CountTimer is above 1, the smoothed random value rounds to 0 or 1
        // throttle; otherwise it is full throttle.
        if(CP.OverrideHandbrake) {
            for(int i = 0; i < nV.Length; i++) {
                nV[i].Enabled = false;
            }
            if(nitroSounds) {
                nitroSounds.NitroOn = false;
            }
            disableCounter = 0;
            revThrottle = MathExtension.SmoothMoveFloat(revThrottle, Random.value, 1f);
            CP.UpdateInput(RaceInitializer.CountTimer <= 1? 1f : Mathf.Round(revThrottle), 0f, false);
            return;
        }
        // With CP disabled, nitro is shut off and no input is sent; disableCounter restarts so far
        // mode is delayed again.
        if(!CP.Enabled) {
            for(int i = 0; i < nV.Length; i++) {
                nV[i].Enabled = false;
            }
            if(nitroSounds) {
                nitroSounds.NitroOn = false;
            }
            disableCounter = 0;
            return;
        }
        SetLayers();
        // Defaults are captured once because the end of each step overwrites CP.MaxTorque,
        // maxBrakeForce and the pitches. Reading them again would add the offsets on top of
        // themselves.
        if(!initialized) {
            initialized = true;
            defaultForce = CP.MaxTorque;
            defaultBrakeForce = CP.maxBrakeForce;
            minPitch = CP.minPitch;
            nitroMinPitch = CP.minPitch * 1.2f;
            maxPitch = CP.maxPitch;
            nitroMaxPitch = CP.maxPitch * 1.2f;
            dontClip = GetComponent<DontGoThroughThings>();
        }
        disableCounter++;
        // In mph; all speed thresholds in the full-physics path use this unit.
        float speed = CP.GetSpeed(CarPhysics.Unit.MilesPerHour);
        // Aims at the waypoint two ahead when it exists. Subtracting a negative y raises the point
        // by 4.5 units.
        Vector3 lookPoint = nextWaypoint2? nextWaypoint2.position : nextWaypoint.position;
        lookPoint -= new Vector3(0f, -4.5f, 0f);
        // 22500 is a squared distance, so this means more than 150 units from the current camera.
        if((m_transform.position - CameraManager.TransformCurrent.position).sqrMagnitude > disableDistance && disableCounter > 3) {
            // On entering far mode, the current speed in m/s is kept and the rigidbody is frozen
            // so it no longer simulates.
            if(!disablePhysics) {
                disabledSpeed = CP.GetSpeedFloat(CarPhysics.Unit.MetersPerSecond);

                rb.isKinematic = true;

                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }
            if(dontClip) {
                dontClip.enabled = false;
            }
            disablePhysics = true;
            steerTracker.localPosition = new Vector3(0f, 0.75f, -0.5f);
            steerTracker.LookAt(lookPoint);
            Vector3 euler = m_transform.eulerAngles;
            float y = euler.y;
            // localEulerAngles.y lies from 0 to 360; values above 180 are shifted into a signed
            // range, so 350 becomes -10.
            float lookAngle = steerTracker.localEulerAngles.y;
            if(lookAngle > 180f) {
                lookAngle -= 360f;
            }
            // Two 10-unit rays start 1 unit behind the probe and 1 unit to either side. 12 means
            // no hit: left takes the ray offset along steerTracker.right, right the one offset the
            // other way.
            RaycastHit avoidHit;
            float left = 12f;
            float right = 12f;
            if(Physics.Raycast(steerTracker.position + (steerTracker.right * 1f) + (steerTracker.forward * -1f), steerTracker.forward, out avoidHit, 10f, PhysicsUpdator.instance.RacerAvoidanceLayers.value)) {
                left = avoidHit.distance;
            }
            if(Physics.Raycast(steerTracker.position + (-steerTracker.right * 1f) + steerTracker.forward * -1f, steerTracker.forward, out avoidHit, 10f, PhysicsUpdator.instance.RacerAvoidanceLayers.value)) {
                right = avoidHit.distance;
            }
            // An obstacle within 11 units brakes at twice the default brake force per second, but
            // not below 10 m/s. The car turns 135 degrees per second toward the ray that had more
            // clearance.
            if(left < 11f || right < 11f) {
                if(disabledSpeed > 10f) {
                    disabledSpeed -= (defaultBrakeForce * 2f) * Time.deltaTime;
                    if(disabledSpeed < 10f) {
                        disabledSpeed = 10f;
                    }
                }
                if(left < right) {
                    y -= 135f * Time.deltaTime;
                } else {
                    y += 135f * Time.deltaTime;
                }
            } else {
                // The Lerp factor is the bearing divided by 1 and clamped at 1. Any bearing of 1
                // degree or more costs max(defaultForce, 12) + 2 m/s per second; 0.5 degrees costs
                // half. Yaw then turns up to 75 degrees per second without passing the bearing.
                disabledSpeed -= Time.deltaTime * Mathf.Lerp(0f, Mathf.Max(defaultForce, 12f) + 2f, Mathf.Abs(lookAngle) / 1f);
                if(lookAngle > 0f) {
                    y += Mathf.Min(75f * Time.deltaTime, lookAngle);
                } else {
                    y += Mathf.Max(-75f * Time.deltaTime, lookAngle);
                }
            }
            float topSpeed = CP.GetTopSpeed(CarPhysics.Unit.MetersPerSecond);
            // Converts the mph limit to m/s. Above that limit times grip, the car brakes.
            // Otherwise it accelerates with a force that falls from defaultForce + forceAdd toward
            // 0.05 as speed nears top speed. Example: force 10 at half top speed gives about 5.03
            // m/s per second.
            float max = (Aggressiveness * maxSpeed / MathExtension.MetersPerSecondToMilesPerHour);
            if(disabledSpeed > max * (CP.MaxGrip + gripAdd) && max >= 0f) {
                disabledSpeed -= (defaultBrakeForce * 2f) * Time.deltaTime;
            } else {
                disabledSpeed += Mathf.Lerp(defaultForce + forceAdd, 0.05f, disabledSpeed / topSpeed) * Time.deltaTime;
            }
            disabledSpeed = Mathf.Clamp(disabledSpeed, 0f, topSpeed);
            steerTracker.LookAt(lookPoint);
            // Position moves straight toward lookPoint; the yaw computed above only sets which way
            // the body faces.
            m_transform.position = m_transform.position + (steerTracker.forward * disabledSpeed * Time.deltaTime);
            RaycastHit groundHit;
            // Casts 40 units down from 4 units above the car and snaps it onto the ground hit and
            // its normal.
            if(Physics.Raycast(m_transform.position + Vector3.up * 4f, Vector3.down, out groundHit, 40f, CP.groundLayers.value)) {
                lastGroundedPosition = groundHit;
                m_transform.position = lastGroundedPosition.point;
                m_transform.up = lastGroundedPosition.normal;
            }
            euler = m_transform.eulerAngles;
            euler.y = y;
            m_transform.eulerAngles = euler;

            // LookRotation puts local z on the ground normal and local y along the backward
            // heading. The 90-degree turn about local x then leaves up on the normal and forward
            // along the yaw set just above.
            m_transform.rotation = Quaternion.LookRotation(lastGroundedPosition.normal, -m_transform.forward);
            m_transform.Rotate(Vector3.right, 90f);
            RestoreLayers();
            return;
        }
        // Returning to physics: the stored speed becomes forward velocity, and the car is placed
        // 0.05 above the last ground point with its yaw kept and its up along the ground normal.
        if(disablePhysics) {
            if(dontClip) {
                dontClip.enabled = true;
            }
            rb.isKinematic = false;
            rb.angularVelocity = Vector3.zero;
            rb.velocity = m_transform.TransformDirection(0f, 0f, disabledSpeed);
            m_transform.position = lastGroundedPosition.point + Vector3.up * 0.05f;
            float yaw = m_transform.eulerAngles.y;
            m_transform.up = lastGroundedPosition.normal;
            Vector3 groundedEuler = m_transform.eulerAngles;
            groundedEuler.y = yaw;
            m_transform.eulerAngles = groundedEuler;
        }
        disablePhysics = false;
        bool isReversing2 = false;
        float steering;
        float steer = 0f;
        // Bearing to lookPoint divided by 7.5. Example: a point 20 degrees left reads 340, becomes
        // -20 and then about -2.67.
        steerTracker.localPosition = new Vector3(0f, 0.75f, -0.5f);
        waypointTracker.localPosition = new Vector3(0f, 0.75f, -0.5f);
        waypointTracker.LookAt(lookPoint);
        steer = waypointTracker.localEulerAngles.y;
        if(steer > 180f) {
            steer -= 360f;
        }
        steer /= SteerDivisionConstant;
        steering = steer;
        #region Collision Prediction
        RaycastHit hit;
        Vector3 velocity = CP.Velocity;
        // Vector from the probe to nextWaypoint2 lowered by 4.5; its length is the range of the
        // first-stage rays.
        Vector3 next2To4Backwards = nextWaypoint2.position - waypointTracker.position - Vector3.up * 4.5f;
        float next2Distance = next2To4Backwards.magnitude;
        // For each lane, the distance to an obstacle and a danger value from CalculateDV; both
        // stay 0 when nothing is found.
        float distanceCenter = 0f;
        float distanceLeft = 0f;
        float distanceRight = 0f;
        float dvCenter = 0f;
        float dvLeft = 0f;
        float dvRight = 0f;

        // Side clearances default to 10, which counts as nothing near in the steering formulas
        // below.
        float distanceFL = 10f;
        float distanceFR = 10f;
        float distanceBL = 10f;
        float distanceBR = 10f;
        // Forward speed in the car's local frame, in m/s, used to compute closing speeds.
        float velocityF = m_transform.InverseTransformVector(velocity).z;
        waypointTracker.LookAt(nextWaypoint2.position - Vector3.down * 4.5f);
        // The direction toward the raised nextWaypoint2 is flattened in the car's own frame, not
        // world space, so ground slope does not tilt the ray.
        Vector3 dir = m_transform.InverseTransformVector(waypointTracker.forward);
        dir.y = 0f;
        dir = m_transform.TransformVector(dir);
        dir.Normalize();
        // Each lane searches three stages in turn: car to nextWaypoint2, nextWaypoint2 to next4,
        // then next4 to next6. Distance is added up along the route. A body with a rigidbody gives
        // a closing speed, for example 20 m/s against 15 m/s ahead gives 5; a static hit uses the
        // full forward speed.
        if(Physics.Raycast(waypointTracker.position, dir, out hit, 
            next2Distance, PhysicsUpdator.instance.RacerAvoidanceLayers.value, QueryTriggerInteraction.Ignore)) {
            distanceCenter = hit.distance;
            if(hit.rigidbody) {
                // Temporarily turns the probe along the ray so InverseTransformDirection(...).z
                // measures the other body's speed along the ray.
                waypointTracker.forward = dir;
                dvCenter = velocityF - waypointTracker.InverseTransformDirection(hit.rigidbody.velocity).z;
            } else {
                dvCenter = velocityF;
            }
            dvCenter = CarPhysics.CalculateDV(dvCenter, distanceCenter);
        } else if(Physics.Raycast(nextWaypoint2.position - Vector3.up * 4.5f, next2To4, out hit, 
            next2To4Magnitude, PhysicsUpdator.instance.RacerAvoidanceLayers.value, QueryTriggerInteraction.Ignore)) {
            distanceCenter = hit.distance + next2Distance;
            if(hit.rigidbody) {
                waypointTracker.forward = next2To4;
                dvCenter = velocityF - waypointTracker.InverseTransformDirection(hit.rigidbody.velocity).z;
            } else {
                dvCenter = velocityF;
            }
            dvCenter = CarPhysics.CalculateDV(dvCenter, distanceCenter);
        } else if(Physics.Raycast(next4.position - Vector3.up * 4.5f, next4to6, out hit, 
            next4To6Magnitude, PhysicsUpdator.instance.RacerAvoidanceLayers.value, QueryTriggerInteraction.Ignore)) {
            distanceCenter = hit.distance + next2Distance + next2To4Magnitude;
            if(hit.rigidbody) {
                waypointTracker.forward = next4to6;
                dvCenter = velocityF - waypointTracker.InverseTransformDirection(hit.rigidbody.velocity).z;
            } else {
                dvCenter = velocityF;
            }
            dvCenter = CarPhysics.CalculateDV(dvCenter, distanceCenter);
        }

        // The lane offset 1.5 units along +right feeds the Left values and the one along -right
        // feeds Right. Because dvLeft is later subtracted from steering, obstacles on the +right
        // side steer the car toward -right.
        if(Physics.Raycast(waypointTracker.position + waypointTracker.right * 1.5f, dir, 
            out hit, next2Distance, PhysicsUpdator.instance.RacerAvoidanceLayers.value, QueryTriggerInteraction.Ignore)) {
            distanceLeft = hit.distance;
            if(hit.rigidbody) {
                waypointTracker.forward = dir;
                dvLeft = velocityF - waypointTracker.InverseTransformDirection(hit.rigidbody.velocity).z;
            } else {
                dvLeft = velocityF;
            }
            dvLeft = CarPhysics.CalculateDV(dvLeft, distanceLeft);
        } else if(Physics.Raycast(nextWaypoint2.position - Vector3.up * 4.5f + nextWaypoint2.right * 1.5f, 
            next2To4, out hit, next2To4Magnitude, PhysicsUpdator.instance.RacerAvoidanceLayers.value, QueryTriggerInteraction.Ignore)) {
            distanceLeft = hit.distance + next2Distance;
            if(hit.rigidbody) {
                waypointTracker.forward = next2To4;
                dvLeft = velocityF - waypointTracker.InverseTransformDirection(hit.rigidbody.velocity).z;
            } else {
                dvLeft = velocityF;
            }
            dvLeft = CarPhysics.CalculateDV(dvLeft, distanceLeft);
        }
        else if (Physics.Raycast(next4.position - Vector3.up * 4.5f + next4.right * 1.5f, 
            next4to6, out hit, next4To6Magnitude, PhysicsUpdator.instance.RacerAvoidanceLayers.value, QueryTriggerInteraction.Ignore)) {
            distanceLeft = hit.distance + next2Distance + next2To4Magnitude;
            if (hit.rigidbody) {
                waypointTracker.forward = next4to6;
                dvLeft = velocityF - waypointTracker.InverseTransformDirection(hit.rigidbody.velocity).z;
            } else {
                dvLeft = velocityF;
            }
            dvLeft = CarPhysics.CalculateDV(dvLeft, distanceLeft);
        }

        if(Physics.Raycast(waypointTracker.position - waypointTracker.right * 1.5f, dir, 
            out hit, next2Distance, PhysicsUpdator.instance.RacerAvoidanceLayers.value, QueryTriggerInteraction.Ignore)) {
            distanceRight = hit.distance;
            if(hit.rigidbody) {
                waypointTracker.forward = dir;
                dvRight = velocityF - waypointTracker.InverseTransformDirection(hit.rigidbody.velocity).z;
            } else {
                dvRight = velocityF;
            }
            dvRight = CarPhysics.CalculateDV(dvRight, distanceRight);
        } else if(Physics.Raycast(nextWaypoint2.position - Vector3.up * 4.5f - nextWaypoint2.right * 1.5f,
            next2To4, out hit, next2To4Magnitude, PhysicsUpdator.instance.RacerAvoidanceLayers.value, QueryTriggerInteraction.Ignore)) {
            distanceRight = hit.distance + next2Distance;
            if(hit.rigidbody) {
                waypointTracker.forward = next2To4;
                dvRight = velocityF - waypointTracker.InverseTransformDirection(hit.rigidbody.velocity).z;
            } else {
                dvRight = velocityF;
            }
            dvRight = CarPhysics.CalculateDV(dvRight, distanceRight);
        }
        else if (Physics.Raycast(next4.position - Vector3.up * 4.5f - next4.right * 1.5f,
            next4to6, out hit, next4To6Magnitude, PhysicsUpdator.instance.RacerAvoidanceLayers.value, QueryTriggerInteraction.Ignore)) {
            distanceRight = hit.distance + next2Distance + next2To4Magnitude;
            if (hit.rigidbody) {
                waypointTracker.forward = next4to6;
                dvRight = velocityF - waypointTracker.InverseTransformDirection(hit.rigidbody.velocity).z;
            } else {
                dvRight = velocityF;
            }
            dvRight = CarPhysics.CalculateDV(dvRight, distanceRight);
        }

        // A 5-unit sideways ray. distanceFR moves from 10 toward the hit distance as velocity
        // meets the surface more head-on; Lerp clamps, so surfaces met at a glancing angle stay at
        // 10. The danger bump is 1 at contact and 0 from 1.5 units, for example 0.5 at 0.75.
        if(Physics.Raycast(waypointTracker.position, m_transform.right,
            out hit, 5f, PhysicsUpdator.instance.RacerAvoidanceLayers.value, QueryTriggerInteraction.Ignore)) {
            distanceFR = Mathf.Lerp(10f, hit.distance, -Vector3.Dot(CP.VelocityNormalized, hit.normal));
            distanceBL = hit.distance;
            dvLeft += Mathf.InverseLerp(1f, 0f, distanceBL / 1.5f);
        }

        if(Physics.Raycast(waypointTracker.position, -m_transform.right,
            out hit, 5f, PhysicsUpdator.instance.RacerAvoidanceLayers.value, QueryTriggerInteraction.Ignore)) {
            distanceFL = Mathf.Lerp(10f, hit.distance, -Vector3.Dot(CP.VelocityNormalized, hit.normal));
            distanceBR = hit.distance;
            dvRight += Mathf.InverseLerp(1f, 0f, distanceBR / 1.5f);
        }
        // Aims the probe at nextWaypoint2 without the height offset, only to test whether the
        // route lies ahead of the car's facing.
        waypointTracker.LookAt(nextWaypoint2);

        if(Vector3.Dot(waypointTracker.forward, m_transform.forward) > 0f) {
            // Wall proximity is added to the opposite lane's danger. Lerp(1, 0, d / 5) is 1 at
            // contact and 0 from 5 units; InverseLerp(3, 2, d) is 0 from 3 units and 1 at 2 units
            // or less.
            if (dvLeft + dvRight + dvCenter > 0f) {
                dvRight += Mathf.Lerp(1f, 0f, distanceFL / 5f) + Mathf.InverseLerp(3f, 2f, distanceBR);
                dvLeft += Mathf.Lerp(1f, 0f, distanceFR / 5f) + Mathf.InverseLerp(3f, 2f, distanceBL);
                // Danger above 1.75 at more than 30 mph switches to the opposite-direction
                // throttle used for braking or reversing.
                if(Mathf.Max(dvLeft, Mathf.Max(dvRight, dvCenter)) > 1.75f && speed > 30f) {
                    isReversing2 = true;
                }
                // When the two sides score Approximately the same within the 0.2 argument, the tie
                // is broken by probes that open out toward the route. The two rays point along
                // unit (±1, 0, 2) / √5, about 26.6 degrees off forward, with a reach equal to the
                // mph value.
                if (dvRight.Approximately(dvLeft, 0.2f)) {
                    distanceFR = distanceFL = 9000f;
                    if(Physics.Raycast(waypointTracker.position, m_transform.TransformDirection(0.4472136f, 0f, 0.8944272f), out hit, speed, PhysicsUpdator.instance.RacerAvoidanceLayers, QueryTriggerInteraction.Ignore)) {
                        distanceFR = hit.distance;
                    }
                    if(Physics.Raycast(waypointTracker.position, m_transform.TransformDirection(-0.4472136f, 0f, 0.8944272f), out hit, speed, PhysicsUpdator.instance.RacerAvoidanceLayers, QueryTriggerInteraction.Ignore)) {
                        distanceFL = hit.distance;
                    }
                    // 9000 marks a miss. Both missing or equal clearance steers toward +right with
                    // the highest danger; a nearer +right hit steers the other way.
                    if(Mathf.Min(distanceFR, distanceFL) > 8000f) {
                        dvRight = Mathf.Max(dvLeft, Mathf.Max(dvRight, dvCenter));
                        dvLeft = 0f;
                    } else if(distanceFL.Approximately(distanceFR, 0.2f)) {
                        dvRight = Mathf.Max(dvLeft, Mathf.Max(dvRight, dvCenter));
                        dvLeft = 0f;
                    } else if(distanceFR < distanceFL) {
                        dvLeft = Mathf.Max(dvLeft, Mathf.Max(dvRight, dvCenter));
                        dvRight = 0f;
                    } else {
                        dvRight = Mathf.Max(dvLeft, Mathf.Max(dvRight, dvCenter));
                        dvLeft = 0f;
                    }
                }
                else if (dvLeft < dvRight) {
                    dvRight = Mathf.Max(dvLeft, Mathf.Max(dvRight, dvCenter));
                    dvLeft = 0f;
                }else {
                    dvLeft = Mathf.Max(dvLeft, Mathf.Max(dvRight, dvCenter));
                    dvRight = 0f;
                }
                steering += dvRight;
                steering -= dvLeft;
            } else {
                // With no danger ahead, the car only eases away from walls within 5 units; the
                // default 10 adds nothing.
                steering += Mathf.Lerp(1f, 0f, distanceFL / 5f);
                steering -= Mathf.Lerp(1f, 0f, distanceFR / 5f);
            }
        } else {
            if (speed > 10f) {
                isReversing2 = true;
            }
        }
        steering = Mathf.Clamp(steering, -1f, 1f);
        // Corner speed in mph: the waypoint limit scaled by grip and Aggressiveness.
        float maxCornerSpeed = maxSpeed * CP.MaxGrip * Aggressiveness;
        // Cosine between the direction of travel and the facing: 1 means straight, 0 sideways, and
        // below 0 moving backward.
        float forwardness = Vector3.Dot(velocity / CP.GetSpeedFloat(CarPhysics.Unit.MetersPerSecond), m_transform.forward);
        float rbY = Mathf.Sign(m_transform.InverseTransformDirection(rb.angularVelocity).y);
        // Uses the raw bearing term, before avoidance. It must exceed the HandbrakeUse threshold
        // while the car is above a positive corner speed; then the car locks full steer in the
        // bearing's direction and pulls the handbrake.
        if(Mathf.Abs(steer) > 1f - (HandbrakeUse * 0.1f) && speed > maxCornerSpeed && maxCornerSpeed > 0f) {
            steering = Mathf.Sign(steer);
            handbrake = true;
        }
        // Releases below 40 mph times grip, so 40 mph with grip 1.
        if(speed < 40f * CP.MaxGrip) {
            handbrake = false;
        }

        // Below 0.85, about 32 degrees of slip, the handbrake is released. Above 30 mph and under
        // 0.6, about 53 degrees, the car counter-steers against its yaw rate. When moving
        // backward, steering is mirrored.
        if(forwardness < 0.85f) {
            if(speed > 30f && forwardness < 0.6f) {
                steering = -rbY;
            }
            if(forwardness < 0f) {
                steering = -steering;
            }
            handbrake = false;
        }

        // The drift ratio is speed over three times the skid velocity, mapped to a cap between 0.2
        // and 1. Example: skid velocity 20 at speed 30 gives 0.5, then 0.6. The cap applies only
        // when SignEqual reports steering in the direction of the yaw rate.
        float maxDriftVelocity = CarPhysics.GetSkidsVelocity(CP.MaxTorque, CP.MaxGrip) * 3f;
        maxDriftVelocity = Mathf.Abs(speed / (maxDriftVelocity));
        bool signEq = rb.angularVelocity.y.SignEqual(steering);
        maxDriftVelocity = Mathf.Lerp(0.2f, 1f, maxDriftVelocity);
        if(signEq) {
            steering = Mathf.Clamp(steering, -maxDriftVelocity, maxDriftVelocity);
        }

        lastSteer = MathExtension.SmoothMoveFloat(lastSteer, steering, 4f);
        // Mathf.Sign returns ±1, so the handbrake survives only when smoothed steer rounds to the
        // same sign, at least 0.5 in size, as the yaw rotation.
        if(rbY != Mathf.Round(lastSteer)) {
            handbrake = false;
        }
        // The cross product's sign gives which way the next segment bends; steering the other way
        // drops the handbrake. line2.y is zeroed in the stored field itself.
        if(nextWaypoint2) {
            line2.y = 0f;
            if(MathExtension.Sign(Vector3.Cross(new Vector3(m_transform.forward.x, 0f, m_transform.forward.z), line2).y) != MathExtension.Sign(steering)) {
                handbrake = false;
            }
        }
        // Stuck detection. Grounded below 3 mph for over 1.2 s starts a full reverse lasting up to
        // Lerp(3, 0.8, MaxTorque / 15) seconds, for example 1.9 s at torque 7.5. Pinning the timer
        // at 1.45 keeps it triggered until that time runs out. In the air the timers are frozen.
        bool overrideRev = false;
        if(CP.isGrounded) {
            if(speed < 3f) {
                reverseTimer += Time.fixedDeltaTime;
            } else if(reverseTimer > 0f) {
                reverseTimer -= Time.fixedDeltaTime;
            } else {
                reverseTimer = 0f;
            }
            if(reverseTimer > 1.2f) {
                if(reversingTime > Mathf.Lerp(3f, 0.8f, ((CP.MaxTorque / 15f)))) {
                    reverseTimer = 0f;
                    reversingTime = 0f;
                } else {
                    reverseTimer = 1.45f;
                    reversingTime += Time.fixedDeltaTime;
                    overrideRev = true;
                }
            }
        }
        float throttle;
        // A limit from 0 up to 5 is a stop request. Above 1 mph the input opposes the current
        // direction of motion, so the car brakes to a halt and then holds 0.
        if(maxSpeed < 5f && maxSpeed >= 0f) {
            if(speed > 1f) {
                if(CP.isReversing) {
                    throttle = 1f;
                } else {
                    throttle = -1f;
                }
            } else {
                throttle = 0f;
            }
        } else if(isReversing2) {
            if(CP.isReversing) {
                throttle = 1;
            } else {
                throttle = -1;
            }
        } else if(overrideRev) {
            throttle = -1f;
        } else {
            // Within 2 mph over the limit, throttle tapers from 1 to 0; up to 3 over, the car
            // coasts; beyond that, braking ramps to full at 5 over. Examples: 1 over gives 0.5, 4
            // over gives -0.5.
            if(speed > maxCornerSpeed && maxCornerSpeed >= 0f) {
                float speedDiff = speed - maxCornerSpeed;
                if(speedDiff < 2f) {
                    throttle = Mathf.Lerp(1f, 0f, speedDiff / 2f);
                } else if(speedDiff > 3f) {
                    throttle = Mathf.Lerp(0f, -1f, (speedDiff - 3f) / 2f);
                } else {
                    throttle = 0f;
                }
            } else {
                throttle = 1f;
            }
        }
        // Smoothed throttle is quantized to half steps through RoundToInt of twice the value.
        // Example: 0.7 gives 1.4, which rounds to 1 and becomes 0.5. Any result outside the listed
        // cases gives 0.
        lastThrottle = MathExtension.SmoothMoveFloat(lastThrottle, throttle, 8f);
        switch(Mathf.RoundToInt(lastThrottle * 2f)) {
            default:
                throttle = 0f;
                break;
            case 1:
                throttle = 0.5f;
                break;
            case 2:
                throttle = 1f;
                break;
            case -1:
                throttle = -0.5f;
                break;
            case -2:
                throttle = -1f;
                break;
        }
        if(HandbrakeUse <= 0f) {
            handbrake = false;
        }
        CP.UpdateInput(throttle, lastSteer, handbrake);
        #endregion
        // Nitro fires only during an on phase with full quantized throttle. Torque jumps by 3 at
        // once while pitch ramps over 0.5 s; otherwise torque returns to default plus forceAdd.
        if(nitro && throttle > 0.9f) {
            nitroLerp += (Time.fixedDeltaTime * 2f);
            nitroLerp = Mathf.Min(nitroLerp, 1f);
            CP.maxPitch = Mathf.Lerp(maxPitch, nitroMaxPitch, nitroLerp);
            CP.minPitch = Mathf.Lerp(minPitch, nitroMinPitch, nitroLerp);
            CP.MaxTorque = defaultForce + forceAdd + 3f;
            for(int i = 0; i < nV.Length; i++) {
                nV[i].Enabled = true;
            }
            if(nitroSounds) {
                nitroSounds.NitroOn = true;
            }
        } else {
            nitroLerp -= (Time.fixedDeltaTime * 2f);
            nitroLerp = Mathf.Max(nitroLerp, 0f);
            CP.maxPitch = Mathf.Lerp(maxPitch, nitroMaxPitch, nitroLerp);
            CP.minPitch = Mathf.Lerp(minPitch, nitroMinPitch, nitroLerp);
            CP.MaxTorque = defaultForce + forceAdd;
            for(int i = 0; i < nV.Length; i++) {
                nV[i].Enabled = false;
            }
            if(nitroSounds) {
                nitroSounds.NitroOn = false;
            }
        }
        // Brake force is rebuilt from the captured default each step, so brakeAdd changes take
        // effect without building up.
        CP.maxBrakeForce = defaultBrakeForce + brakeAdd;
        CP.SetGripDontChange(CP.MaxGrip + gripAdd);
        // The child named Tracker is moved to the current aim point on each full-physics step.
        tracker.position = lookPoint;
        RestoreLayers();
    }

    /// <summary>
    /// Smoothed steering that is sent to CarPhysics; it is also compared against the yaw-rate sign
    /// for the handbrake check.
    /// </summary>
    float lastSteer;

    Transform tracker;
}
