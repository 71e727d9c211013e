/*
 * Tracks whether the player car is driving against traffic along the waypoint lanes and exposes
 * the result through the static isOncoming flag. Each physics step IsOncoming aims a reusable
 * helper transform along each waypoint segment and projects the player onto it. A result of 1
 * clears the flag, -1 sets it, and 0 leaves the previous value.
 */
using System;
using UnityEngine;

public class LaneDetector : MonoBehaviour 
{
	void FixedUpdate()
	{
		if (CarPhysics.Player == null)
		{
			isOncoming = false;
			return;
		}

		if (!CarPhysics.Player.Enabled)
		{
			isOncoming = false;
			return;
		}

		int o = IsOncoming(CarPhysics.Player.attachedRigidbody);
		if (o == 1)
		{
			isOncoming = false;
		}
		else if (o == -1)
		{
			isOncoming = true;
		}
	}

	public static bool isOncoming {get;private set;}
	Transform helper;
	void Start()
	{
		helper = new GameObject().transform;
		helper.hideFlags = HideFlags.DontSave;
		DontDestroyOnLoad(helper);
	}

	void OnDestroy()
	{
		if (helper)
			Destroy(helper.gameObject);
	}

	public int IsOncoming(Rigidbody rb)
	{
		Vector3 pos = rb.position;
		int direction = 0;
		float nearestLaneOffset = 50f;
		// 225 is 15 squared, so a car slower than 15 units per second is reported as going with
		// traffic.
		if (rb.velocity.sqrMagnitude > 225f)
		{
			for (int i = 0; i < WaypointTraffic.AllWaypoints.Count; i++)
			{
				helper.transform.position = WaypointTraffic.AllTransforms(i).position;
				if (WaypointTraffic.AllWaypoints[i].nextWaypoints.Count <= 0)
				{
					continue;
				}

				Vector3 v = WaypointTraffic.AllWaypoints[i].nextWaypoints[0].transform.position - WaypointTraffic.AllTransforms(i).position;
				helper.forward = v;
				// Skips segments whose start is farther from the car than the segment length times
				// the square root of 1.05, about 2.5% over.
				if ((rb.position - helper.position).sqrMagnitude > v.sqrMagnitude * (1f + 1f / 20f))
				{
					continue;
				}

				v = helper.InverseTransformPoint(rb.position);
				if (v.z < 0)
				{
					continue;
				}
				nearestLaneOffset = Mathf.Min(nearestLaneOffset, Mathf.Abs(v.x));
				if (Mathf.Abs(v.x) > 1.5f)
				{
					continue;
				}
				if (!WaypointTraffic.AllWaypoints[i].canSpawn)
				{
					continue;
				}
				// Later qualifying segments overwrite earlier ones, so the last match in list
				// order decides the sign.
				direction = MathExtension.Sign(Vector3.Dot(rb.velocity, helper.forward));
			}

			// If no segment ahead lies within 5 lateral units, the car counts as off the lanes and
			// is reported as going with traffic.
			if (nearestLaneOffset > 5)
			{
				direction = 1;
			}
		}
		else
		{
			direction = 1;
		}
		return direction;
	}
}
