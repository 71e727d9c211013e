/*
 * Links the named waypoint to this one as next and progress point, then recomputes race endpoints
 * from all waypoints.
 */
using UnityEngine;

public class JoinWaypoints : MonoBehaviour {
    public string WaypointName;
	// Use this for initialization
	void Start () {
        var t = GameObject.Find(WaypointName).GetComponent<RaceWaypoints>();
        t.SetNext(transform);
        t.ProgressPoint = transform;
        RaceInitializer.instance.CalculateEndpoints(UnityEngine.Object.FindObjectsOfType<RaceWaypoints>());
	}
}
