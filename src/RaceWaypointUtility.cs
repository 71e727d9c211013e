/*
 * Records a driven line as a chain of RaceWaypoints. While the static record flag is set,
 * FixedUpdate drops a waypoint at the car every quarter second and stores the velocity and
 * rotation at the same index. Each new waypoint links the previous one to it and sizes that one's
 * box collider across the track. ResumeFromPoint trims the lists back to resetFrame and puts the
 * car back at the last kept point.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaceWaypointUtility : MonoBehaviour {

	public static List<RaceWaypoints> Waypoints = new List<RaceWaypoints>();

	public int resetFrame;
	public Transform targetParent;

	static List<Vector3> Velocities = new List<Vector3>();
	static List<Vector3> Rotations = new List<Vector3>();
	public static bool record = false;
	float time;

	Transform m_transform;
	CarPhysics CP;
	Rigidbody rb;

	void Awake()
	{
		record = false;
		m_transform = transform;
		CP = GetComponent<CarPhysics>();
		rb = GetComponent<Rigidbody>();
		// Every created waypoint is parented here.
		targetParent = new GameObject().transform;

		targetParent.gameObject.name = "Waypoints";
	}

	public void CreateWaypoint(Vector3 position, float speed, Vector3 velocity)
	{
		Transform waypointPosition = new GameObject().transform;
		waypointPosition.gameObject.layer = LayerMask.NameToLayer("Cars/Coll");
		waypointPosition.position = position;
		waypointPosition.parent = targetParent;

		RaycastHit hit;

		// With ground below on mask 512, the waypoint sits 5 units above the hit; ResumeFromPoint
		// subtracts those 5 again.
		if(Physics.Raycast(position + (Vector3.up * 2), Vector3.down, out hit, 10.0f, 512))
		{
			waypointPosition.position = hit.point + Vector3.up * 5.0f;
		}

		RaceWaypoints script = waypointPosition.gameObject.AddComponent<RaceWaypoints>();

		BoxCollider childCollider = script.gameObject.AddComponent<BoxCollider>();

		childCollider.enabled = false;

		script.enabled = false;

		// While throttle is applied the waypoint stores -1, the field's default; otherwise it
		// stores the grip-scaled speed minus 5.
		speed /= CP.MaxGrip;
		if (CP.Throttle > 0)
		{
			script.maxSpeed = -1;
		}
		else
		{
			script.maxSpeed = speed - 5;
		}

		if (Waypoints.Count > 0)
		{
			RaceWaypoints thisWaypoint = Waypoints[Waypoints.Count - 1];
			thisWaypoint.SetNext(waypointPosition);

			BoxCollider c = thisWaypoint.gameObject.GetComponent<BoxCollider>();
			//First, set rotation to LookRotation to get rough axis for creating boxCollider
			thisWaypoint.transform.rotation = Quaternion.LookRotation((waypointPosition.position - thisWaypoint.transform.position).normalized, Vector3.up);
			Vector3 i = Vector3.zero;
			Vector3 k = Vector3.zero;

			if (Physics.Raycast(thisWaypoint.transform.position, thisWaypoint.transform.right, out hit, 100, 1, QueryTriggerInteraction.Ignore))
			{
				k = hit.point;
			}
			else
			{
				k = thisWaypoint.transform.position + thisWaypoint.transform.right * 100;
			}

			if (Physics.Raycast(thisWaypoint.transform.position, -thisWaypoint.transform.right, out hit, 100, 1, QueryTriggerInteraction.Ignore))
			{
				i = hit.point;
			}
			else
			{
				i = thisWaypoint.transform.position + thisWaypoint.transform.right * -100;
			}
			
			c.center = thisWaypoint.transform.InverseTransformPoint((k + i) / 2);
			c.size = new Vector3((i - k).magnitude + 2, 10, 10);
			c.enabled = false;
		}

		script.enabled = true;

		waypointPosition.name = "Waypoint" + Waypoints.Count.ToString();

		Waypoints.Add(script);
	}

	void FixedUpdate()
	{
		if (!record)
			return;

		// A waypoint is dropped on the first step after more than 0.25 s has gathered.
		if (time > 0.25f)
		{
			time = 0;
			CreateWaypoint(m_transform.position, CP.GetSpeedFloat(CarPhysics.Unit.MilesPerHour), rb.velocity);

			Velocities.Add(rb.velocity);
			Rotations.Add(m_transform.eulerAngles);
		}
		time += Time.fixedDeltaTime;
	}

	public void StartRecording()
	{
		record = true;

		time = 0;
		// Waypoints is static, so clearing it drops the chain for every instance.
		Waypoints.Clear();
		Velocities.Clear();
		Rotations.Clear();
	}

	public void StopRecording()
	{
		record = false;
	}

	public void ResumeRecording()
	{
		record = true;
	}

	public void ResumeFromPoint()
	{
		if (resetFrame >= Waypoints.Count)
		{
			ResumeRecording();
			return;
		}
		record = true;

		time = 0;

		// Removes from the end back to resetFrame; for example, 10 entries with resetFrame 6 keep
		// 0 to 5 and place the car at waypoint 5.
		while (resetFrame < Waypoints.Count)
		{
			Velocities.RemoveAt(resetFrame);
			Rotations.RemoveAt(resetFrame);

			Destroy(Waypoints[resetFrame].gameObject);
			Waypoints.RemoveAt(resetFrame);
		}

		m_transform.position = Waypoints[Waypoints.Count - 1].transform.position - Vector3.up * 5f;
		rb.velocity = Velocities[Waypoints.Count - 1];
		m_transform.eulerAngles = Rotations[Waypoints.Count - 1];
	}
}
