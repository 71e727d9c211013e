/*
 * Places pooled traffic cars at waypoints around the camera. SpawnCar runs repeatedly on a timer
 * set by UpdateSpawnTime, and SpawnFull fills the area at once. Both only draw on TrafficPool
 * without instantiating, so they stop when the pool is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrafficSpawner : MonoBehaviour {

	protected static float m_spawnTime = .3f;
	/// <summary>
	/// Distances are squared to compare with sqrMagnitude: 30, 200 and 250 units.
	/// </summary>
	public const float minSpawnClose = 30 * 30;
	public const float clipDistClose = 200 * 200;
	public const float clipDistLong = 250 * 250;
	public static TrafficSpawner instance;
	public static bool CanSpawn = true;
	public static float zoneLimit = 100;
	public float vehicleCount;
	List<Vector3> positions = new List<Vector3>();
	List<WaypointTraffic> WTPositions = new List<WaypointTraffic>();

	/// <summary>
	/// Setting it restarts the repeating SpawnCar call on instance, so Awake must have run first.
	/// </summary>
	public static float spawnTime {
		get {
			return m_spawnTime;
		}
		set {
			instance.UpdateSpawnTime(value);
		}
	}

	void Awake () {
		instance = this;
		CanSpawn = true;
		UpdateSpawnTime(m_spawnTime);
		ParkedCarSpawner.StoredCars.Clear();
		ParkedCarSpawner.StoredPolice.Clear();
		ParkedCarSpawner.StoredStatic.Clear();
		ParkedCarSpawner.Spawners.Clear();
	}
	void OnDestroy() {
		ParkedCarSpawner.StoredCars.Clear();
		ParkedCarSpawner.StoredPolice.Clear();
		ParkedCarSpawner.StoredStatic.Clear();
		ParkedCarSpawner.Spawners.Clear();
	}
	public void SpawnFull() {
		for (int i = 0; i < WaypointTraffic.AllWaypoints.Count; i++) {
			float distance = (WaypointTraffic.AllTransforms(i).position - CameraManager.TransformCurrent.position).sqrMagnitude;
			if (distance < clipDistClose && distance > minSpawnClose) {
				positions.Add(WaypointTraffic.AllTransforms(i).position);
			}
		}
		// Places up to 30 cars at random waypoints between 30 and 200 units from the camera;
		// several cars can land on the same spot.
		for (int i = 0; i < 30 && positions.Count > 0; i++) {
			GameObject car = TrafficPool.Spawn(Vector3.zero, Vector3.zero, false);
			if (car == false) {
				break;
			}
			car.transform.position = positions[Random.Range(0, positions.Count)];
		}
		positions.Clear();
		WTPositions.Clear();
	}
	public void UpdateSpawnTime(float time) {
		m_spawnTime = time;
		instance.CancelInvoke();
		instance.InvokeRepeating("SpawnCar", time, time);
	}
	protected void SpawnCar() {
		if (!CanSpawn) {
			return;
		}
		vehicleCount = GlobalVehicles.Count;
		// Candidates are waypoints 200 to 250 units away whose canSpawn flag is set, or waypoints
		// 100 to 200 units away behind the camera whose CanSpawn cooldown allows it.
		if (vehicleCount < zoneLimit) {
			Vector3 CameraPosition = CameraManager.TransformCurrent.position;
			Vector3 CameraForward = CameraManager.TransformCurrent.forward;
			for (int i = 0; i < WaypointTraffic.AllWaypoints.Count; i++) {
				Vector3 pos = WaypointTraffic.AllWaypoints[i].transform.position - CameraPosition;
				float distance = pos.sqrMagnitude;

				if (distance < clipDistLong) {
					if (distance > clipDistClose) {
						if (WaypointTraffic.AllWaypoints[i].canSpawn) {
							WTPositions.Add(WaypointTraffic.AllWaypoints[i]);
						}
					} else if (distance > 100 * 100 && Vector3.Dot(CameraForward, pos) < 0) {
						if (WaypointTraffic.AllWaypoints[i].CanSpawn) {
							WTPositions.Add(WaypointTraffic.AllWaypoints[i]);
						}
					}
				}
			}
			if (WTPositions.Count > 0) {
				GameObject Car = TrafficPool.Spawn(Vector3.zero, Vector3.zero, false);
				// OverrideRelocate gives the car its route and may return it to the pool when the
				// waypoint is over its car limit.
				if (Car != false) {
					int i = (Random.Range(0, WTPositions.Count));
					Car.transform.position = WTPositions[i].transform.position;
					WTPositions[i].OverrideRelocate(Car.transform);
				}
			}
		}
		positions.Clear();
		WTPositions.Clear();
	}
}
