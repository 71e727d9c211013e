/*
 * One node of a chain of waypoints, linked through next. The properties next1 to next5 walk up to
 * five nodes ahead and cache each step. Every 0.02 s Check tests each racer in
 * RaceProgress.CurrentRace against this waypoint. A racer that passes is sent SetNextWaypoint with
 * a Params and SetProgressPoint. A waypoint without next points to itself.
 */
using UnityEngine;

public class RaceWaypoints : MonoBehaviour {
	public Transform next;
	public Transform ProgressPoint;
	public float maxSpeed = -1;

	/// <summary>
	/// Unity's null test also treats destroyed objects as missing, so a stale cache entry is
	/// fetched again.
	/// </summary>
	RaceWaypoints rwNext1, rwNext2, rwNext3, rwNext4, rwNext5;
	public RaceWaypoints next1 {
		get {
			if (!rwNext1)
				rwNext1 = next.GetComponent<RaceWaypoints>();
			return rwNext1;
		}
	}
	/// <summary>
	/// Each step reads the next of the node before it, so every node up to that depth must have
	/// next set.
	/// </summary>
	public RaceWaypoints next2 {
		get {
			if (!rwNext1)
				rwNext1 = next.GetComponent<RaceWaypoints>();
			if (!rwNext2)
				rwNext2 = rwNext1.next.GetComponent<RaceWaypoints>();
			return rwNext2;
		}
	}
	public RaceWaypoints next3 {
		get {
			if (!rwNext1)
				rwNext1 = next.GetComponent<RaceWaypoints>();
			if (!rwNext2)
				rwNext2 = rwNext1.next.GetComponent<RaceWaypoints>();
			if (!rwNext3)
				rwNext3 = rwNext2.next.GetComponent<RaceWaypoints>();
			return rwNext3;
		}
	}
	public RaceWaypoints next4 {
		get {
			if (!rwNext1)
				rwNext1 = next.GetComponent<RaceWaypoints>();
			if (!rwNext2)
				rwNext2 = rwNext1.next.GetComponent<RaceWaypoints>();
			if (!rwNext3)
				rwNext3 = rwNext2.next.GetComponent<RaceWaypoints>();
			if (!rwNext4)
				rwNext4 = rwNext3.next.GetComponent<RaceWaypoints>();
			return rwNext4;
		}
	}
	public RaceWaypoints next5 {
		get {
			if (!rwNext1)
				rwNext1 = next.GetComponent<RaceWaypoints>();
			if (!rwNext2)
				rwNext2 = rwNext1.next.GetComponent<RaceWaypoints>();
			if (!rwNext3)
				rwNext3 = rwNext2.next.GetComponent<RaceWaypoints>();
			if (!rwNext4)
				rwNext4 = rwNext3.next.GetComponent<RaceWaypoints>();
			if (!rwNext5)
				rwNext5 = rwNext4.next.GetComponent<RaceWaypoints>();
			return rwNext5;
		}
	}
	/// <summary>
	/// Only the first cache entry is refreshed; rwNext2 to rwNext5 keep what they already held.
	/// </summary>
	public void SetNext(Transform t)
	{
		next = t;
		rwNext1 = t.gameObject.GetComponent<RaceWaypoints>();
	}

	BoxCollider box;
	// Use this for initialization
	void Start () {
		box = GetComponentInChildren<BoxCollider>();
		if (box) {
			box.enabled = false;
		}
		// InvokeRepeating uses scaled time, so checks pause while timeScale is 0.
		InvokeRepeating("Check", 0.02f, 0.02f);

		// The end of the chain loops to itself, so next1 never reads a missing next.
		if (next == null)
		{
			rwNext1 = this;
			next = transform;
		}
		else
			rwNext1 = next.GetComponent<RaceWaypoints>();
	}

	/// <summary>
	/// Payload of SetNextWaypoint; the three-argument constructor sets nextOptional to null and
	/// optionalIncrement to 0.
	/// </summary>
	public struct Params
	{
		public RaceWaypoints next;
		public Transform current;
		public float maxSpeed;

		public Transform nextOptional;
		public int optionalIncrement;
		
		public Params(RaceWaypoints Next, Transform Current, float MaxSpeed)
		{
			next = Next;
			current = Current;
			maxSpeed = MaxSpeed;
			
			nextOptional = null;
			optionalIncrement = 0;
		}
		
		public Params(RaceWaypoints Next, Transform Current, float MaxSpeed, Transform NextOptional, int OptionalIncrement)
		{
			next = Next;
			current = Current;
			maxSpeed = MaxSpeed;
			
			nextOptional = NextOptional;
			optionalIncrement = OptionalIncrement;
		}
	}

	void Check()
	{
		for (int i = 0; i < RaceProgress.CurrentRace.Count; i++) {
			bool b = transform.CheckWaypoint(RaceProgress.CurrentRace[i].transform.position);
			if (b) {
				RaceProgress.CurrentRace[i].SendMessage("SetNextWaypoint", new Params(rwNext1, transform, maxSpeed), SendMessageOptions.DontRequireReceiver);
				// When ProgressPoint is set it replaces next as the progress target.
				if(ProgressPoint == null)
					RaceProgress.CurrentRace[i].SendMessage("SetProgressPoint", new RaceProgress.ProgressParams(next, transform));
				else
					RaceProgress.CurrentRace[i].SendMessage("SetProgressPoint", new RaceProgress.ProgressParams(ProgressPoint, transform));
			}
		}
	}
}
