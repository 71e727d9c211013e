/*
 * Holds a named array of waypoint transforms set in the inspector.
 */
using UnityEngine;

public class RaceWaypointSystem : MonoBehaviour {
	public Transform[] Waypoints;
	public string WaypointName;
}
