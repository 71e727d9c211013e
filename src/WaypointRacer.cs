/*
 * Drives a CarPhysics car around Waypoints in a loop. It steers at the current waypoint, brakes on
 * sharp turns, backs up when stuck, and moves to the next waypoint on entering the current one's
 * trigger.
 */
using UnityEngine;

[RequireComponent(typeof(CarPhysics))]
public class WaypointRacer : MonoBehaviour {
	public Transform[] Waypoints;
	float throttle, steer;
	Transform lookObject;
	CarPhysics CP;
	int waypointNumber;
	bool brake;
	float reverseTimer, reversingTime;
	float myVelocity;

	void Start() {
		CP = GetComponent<CarPhysics>();
		lookObject = new GameObject().transform;
		lookObject.parent = transform;
		lookObject.localPosition = Vector3.zero;
	}
	public void PopulateList() {
		for (int i = 0; i < Waypoints.Length; i++) {
			Waypoints[i] = GameObject.Find (i.ToString()).transform;
		}
	}
	void FixedUpdate() {
		float targetDist = (lookObject.position - Waypoints[waypointNumber].position).sqrMagnitude;

		brake = false;
		myVelocity = CP.GetSpeed(CarPhysics.Unit.MilesPerHour);
		lookObject.LookAt(Waypoints[waypointNumber]);
		// The child's yaw toward the waypoint, wrapped to -180..180, becomes steering: 10° gives
		// 0.5. Within 30 units it is scaled down, so at 15 units it is multiplied by 225 / 900 =
		// 0.25.
		steer = lookObject.localEulerAngles.y;
		if (steer > 180) {
			steer -= 360;
		}
		if (Mathf.Abs(steer) > 25 && myVelocity > 25) {
			brake = true;
		}
		steer = Mathf.Clamp(steer / 20, -1, 1);
		if (targetDist < 30 * 30) {
			steer *= targetDist / (30 * 30);
		}

		bool backwards = false;
        // After 0.75 s grounded below 3 mph, the car reverses with steering flipped for about 1.5
        // s, then both timers reset.
        if (CP.isGrounded) {         
            if (myVelocity < 3) {
				reverseTimer += Time.fixedDeltaTime;
			} else if (reverseTimer > 0) {
				reverseTimer -= Time.fixedDeltaTime;
			} else {
				reverseTimer = 0;
			}
			if (reverseTimer > .75f) {
				if (reversingTime > 1.5f) {
					reverseTimer = 0;
					reversingTime = 0;
				} else {
					reverseTimer = 1;
					reversingTime += Time.fixedDeltaTime;
					backwards = true;
				}
			}
        }

		if (brake) {
			// Braking throttles against the current direction of travel.
			if (CP.isReversing) {
                throttle = 1;
            } else {
                throttle = -1;
            }
		} else if (backwards) {
			throttle = -1;
			steer *= -1;
		} else {
			throttle = 1;
		}
		CP.UpdateInput(throttle, steer, false);
	}
	void OnTriggerEnter(Collider other) {
		if (other.transform == Waypoints[waypointNumber]) {
			waypointNumber++;
			if (waypointNumber >= Waypoints.Length) {
				waypointNumber = 0;
			}
		}
	}
}
