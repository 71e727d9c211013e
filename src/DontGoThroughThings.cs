/*
 * Pulls fast-moving objects back out of obstacles they passed into. Each fixed step compares the
 * world centre of mass with its position at the previous step. Above DontClipCarsThreshold it runs
 * the DontClipCars added in Awake. Above SpeedThreshold it also casts from the old position along
 * the movement and moves back by any overlap.
 */
using UnityEngine;

//only use if an object is moving too fast to catch
[RequireComponent(typeof(CarPhysics))]
public class DontGoThroughThings : MonoBehaviour 
{
	Rigidbody rb;
	Transform t;
	Vector3 lastPosition;
    public const float SpeedThreshold = 40;
    public const float DontClipCarsThreshold = 20;
	LayerMask layerMask;
	public float Magnitude, VelocityMagnitude;
    Collider[] colliders;
    DontClipCars DCC;


    void Awake()
    {
        Debug.Log(layerMask.value + " " + (int)layerMask);
        rb = GetComponent<Rigidbody>();
        t = transform;
        BoxCollider[] BoxColliders = GetComponentsInChildren<BoxCollider>(true);
        lastPosition = t.TransformPoint(rb.centerOfMass);
        colliders = GetComponentsInChildren<Collider>(true);
        if (colliders == null) Debug.LogError("no colliders");
        if (colliders.Length == 0) Debug.LogError("No Colliders");
        ChaseAI ai = GetComponent<ChaseAI>();
        // Objects with a ChaseAI use the police mask and all others the player racer mask; the
        // added DontClipCars gets the same mask.
        if (!ai) layerMask = PhysicsUpdator.instance.PlayerRacerCollisionLayers;
        else layerMask = PhysicsUpdator.instance.PoliceCollisionLayers;

        DCC = gameObject.AddComponent<DontClipCars>();
        DCC.layerMask = layerMask;
    }
	
	void OnEnable () 
	{
        // Resets the reference so the gap while disabled is not read as movement.
        lastPosition = t.TransformPoint(rb.centerOfMass);
	}
	
	void FixedUpdate () 
	{
        Test();
	}
    void Test()
    {
        Vector3 pos = t.TransformPoint(rb.centerOfMass);

        Vector3 DeltaPos = (pos - lastPosition);
        float magDelta = DeltaPos.magnitude;
        DeltaPos /= magDelta;
        float speed = magDelta / Time.fixedDeltaTime;

        if (speed < DontClipCarsThreshold)
        {
            lastPosition = pos;
            return;
        }
        DCC.ClipTest(true);
        if (speed < SpeedThreshold)
        {
            lastPosition = pos;
            return;
        }
        Magnitude = speed * speed;
        VelocityMagnitude = rb.velocity.sqrMagnitude;
        // Skips steps whose displacement outruns the rigidbody velocity by more than about 5%: a
        // speed of 50 against a velocity of 45 gives 2500 > 2227.5.
        if (Magnitude > VelocityMagnitude*1.1f)
        {
            lastPosition = pos;
            return;
        }
        RaycastHit hit;
        // Casts back from 20 units ahead to find how far the enabled, active own colliders reach
        // forward; backRatio stays 30 on a miss.
        Ray behind = new Ray(pos + DeltaPos * 20, -DeltaPos);
        float backRatio = 30;
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].enabled == false || colliders[i].gameObject.activeInHierarchy == false) continue;
            if (colliders[i].Raycast(behind, out hit, 20))
            {
                backRatio = Mathf.Min(backRatio, hit.distance);
            }
        }
        if (backRatio > 25)
        {
            lastPosition = pos;
            Debug.Log("WaT");
            return;
        }
            // Distance from the old position to the current front: moving 1.2 with the front hit
            // at 17.5 gives 3.7, and an obstacle at 3.0 then pulls the object back 0.7.
            backRatio = 20 + magDelta - backRatio;

        DCC.DisableColliders();
        if (Physics.Raycast(lastPosition, DeltaPos, out hit, backRatio, layerMask.value, QueryTriggerInteraction.Ignore))
        {
            backRatio -= hit.distance;
            t.Translate(-backRatio * DeltaPos, Space.World);
            Debug.Log("Moved");
        }
        lastPosition = t.TransformPoint(rb.centerOfMass);
        DCC.EnableColliders();
    }
}
