/*
 * Forms a network of waypoints that route traffic. Each waypoint registers in AllWaypoints on
 * Start, and a car entering one is sent a NewTarget message with the next waypoint and speed
 * limit, or told to pool itself when there is nowhere to go. Routes come from nextWaypoints or
 * from a waypoint found by nextWaypointName. After routing a car, a waypoint holds CanSpawn false
 * for a cooldown, which TrafficSpawner checks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How this works:
/// Each waypoint has at least one
/// next waypoint. The parameters accepted
/// by the collision function are parented
/// under a vehilce class. This can be easily
///  removed to work independently if need
/// be.
/// </summary>

[ExecuteInEditMode]
public class WaypointTraffic : MonoBehaviour {

	/// <summary>
	/// Message payload: the sending waypoint, the leg's speed limit, its destination, and
	/// OverrideWaypoint, which is true when sent from OverrideRelocate.
	/// </summary>
	public struct Params {
		public Transform t;
		public float speedLimit;
		public Transform next;
		public bool OverrideWaypoint;

		public Params (Transform T, float SpeedLimit, Transform Next, bool Override) {
			t = T;
			speedLimit = SpeedLimit;
			next = Next;
			OverrideWaypoint = Override;
		}
		static Params m_NullParams = new Params(null, 0, null, true);
		public static Params NullParams {
			get {
				return m_NullParams;
			}
		}
	}
	public static List<WaypointTraffic> AllWaypoints = new List<WaypointTraffic>();
	public static float DensityMultiplier = 1;
	private bool m_canSpawn = false;
	public bool canSpawn = true;
	/// <summary>
	/// Indexed in parallel with nextWaypoints, so it needs at least as many entries; a named next
	/// waypoint uses only entry 0.
	/// </summary>
	public float[] speedLimit = new float[1];
	public List<WaypointTraffic> nextWaypoints = new List<WaypointTraffic>();
	Transform next;
	public string nextWaypointName;
	public float carLimit = 15;
	Transform[] t_nextWaypoints;
	Transform m_transform;
	public const float LimitMultiplier = .6f;

	public bool CanSpawn {
		get {
			return m_canSpawn;
		}
	}
	public static Transform AllTransforms(int index) {
		return AllWaypoints[index].transform;
	}
	void Start() {
		AllWaypoints.Add(this);
		m_transform = transform;
		// The Transform array is built only when routing by list; otherwise it stays empty.
		if (string.IsNullOrEmpty(nextWaypointName)) {
			t_nextWaypoints = new Transform[nextWaypoints.Count];
			for (int i = 0; i < nextWaypoints.Count; i++) {
				t_nextWaypoints[i] = nextWaypoints[i].transform;
			}
		}
		if (t_nextWaypoints == null) {
			t_nextWaypoints = new Transform[0];
		}
	}
	void OnEnable () {
		m_canSpawn = canSpawn;
	}
	void OnDisable() {
		m_canSpawn = canSpawn;
	}
	/// <summary>
	/// CanSpawn stays false for 1 second after Relocate and 10 seconds after OverrideRelocate, then
	/// returns to the canSpawn setting.
	/// </summary>
	IEnumerator SpawnCoolDown(bool Long) {		
		int waitTime = 1;
		if (Long) {
			waitTime = 10;
		}
		m_canSpawn = false;
		yield return new WaitForSeconds(waitTime);
		m_canSpawn = canSpawn;
	}
	void OnDestroy() {
		AllWaypoints.Remove(this);
	}
	public Transform GetFirstWaypoint() {
		if (next) {
			return next;
		} else if (t_nextWaypoints.Length > 0) {
			return t_nextWaypoints[0];
		}
		return null;
	}
	void OnTriggerEnter(Collider other) {
		Transform t = other.transform; 
		Relocate(t);
	}
	public void Relocate(Transform t) {
		if (string.IsNullOrEmpty(nextWaypointName)) {
			if (t_nextWaypoints.Length > 0) {
				int r = (Random.Range(0, t_nextWaypoints.Length));
				Params p = new Params(m_transform, speedLimit[r], t_nextWaypoints[r], false);
				t.SendMessageUpwards("NewTarget", p, SendMessageOptions.DontRequireReceiver); //What happens after a collision
			} else {
				t.SendMessageUpwards("pool");
			}
		} else {
			if (!next) {
				GameObject findGO = null;
				// Scans every registered waypoint by name, keeping the last match, and caches it
				// in next so later cars skip the scan.
				for (int i = 0; i < AllWaypoints.Count; i++) {
					if (AllWaypoints[i].name.Equals(nextWaypointName)) {
						findGO = AllWaypoints[i].gameObject;
					}
				}
				if (findGO) {
					next = findGO.transform;
				}
			}
			if (next) {
				Params p = new Params(m_transform, speedLimit[0], next, false);
				t.SendMessageUpwards("NewTarget", p, SendMessageOptions.DontRequireReceiver); //What happens after a collision
			} else {
				// When the name matches no waypoint, the car still gets a NewTarget, with speed 0
				// and no destination.
				t.SendMessageUpwards("NewTarget", new Params(m_transform, 0, null, false), SendMessageOptions.DontRequireReceiver); //What happens after a collision
			}
		}
		
		StartCoroutine(SpawnCoolDown(false));
	}
	public void OverrideRelocate(Transform t) {
		// Over the limit, the car is pooled and no cooldown starts: carLimit 15 × 0.6 × 1 = 9, so
		// a count of 10 or more sends the car back.
		if (TrafficSpawner.instance.vehicleCount > carLimit * LimitMultiplier * DensityMultiplier) {
			t.SendMessageUpwards("pool");
			return;
		}
		if (string.IsNullOrEmpty(nextWaypointName)) {
			if (t_nextWaypoints.Length > 0) {
				int r = (Random.Range(0, t_nextWaypoints.Length));
				Params p = new Params(m_transform, speedLimit[r], t_nextWaypoints[r], true);
				t.SendMessageUpwards("NewTarget", p, SendMessageOptions.DontRequireReceiver);
			} else {
				t.SendMessageUpwards("pool");
			}
		} else {
			if (!next) {
				GameObject findGO = null;
				for (int i = 0; i < AllWaypoints.Count; i++) {
					if (AllWaypoints[i].name.Equals(nextWaypointName)) {
						findGO = AllWaypoints[i].gameObject;
					}
				}
				if (findGO) {
					next = findGO.transform;
				}
			}
			if (next) {
				Params p = new Params(m_transform, speedLimit[0], next, true);
				t.SendMessageUpwards("NewTarget", p, SendMessageOptions.DontRequireReceiver);
			} else {
				t.SendMessageUpwards("pool");
			}
		}
		
		StartCoroutine(SpawnCoolDown(true));
	}
}
