/*
 * Tracks how far each racer has got along the waypoint chain and ranks them. Every instance joins
 * a static list on Awake; the one on the PlayerController object becomes player. SetProgressPoint
 * counts one step for each expected waypoint reached, turns the count into a finishing value at
 * RaceInitializer.instance.endRace, and updates the lap display for the player. GetPosition ranks
 * racers by progress, then by distance to their next waypoint.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaceProgress : MonoBehaviour {
	/// <summary>
	/// Pairs the waypoint just reached with the one to aim for next.
	/// </summary>
	public struct ProgressParams {
		public Transform next;
		public Transform current;
		public ProgressParams(Transform Next, Transform Current){
			current = Current;
			next = Next;
		}
	}
	public Transform nextWaypoint;
	public int progress;
	public static RaceProgress player;
	public static List<RaceProgress> CurrentRace = new List<RaceProgress>();
	public Transform NextOptional;
	public int OptionalAdd;
	Transform m_transform;
	public float waypointDistance;
	static int playerPosition = 0;

	public static int PlayerPosition {
		get {
			return playerPosition;
		}
	}

	// Use this for initialization
	void Awake () {
		m_transform = transform;
		if(GetComponent<PlayerController>()){
			player = this;
		}
		CurrentRace.Add(this);
	}
	void OnDestroy()
	{
		CurrentRace.Remove(this);
	}
	void SetProgressPoint(ProgressParams p)
	{
		if (nextWaypoint == null) {
			Debug.Log("null",this.gameObject);
		}
		// Only the waypoint this racer is expecting advances it, so skipped or repeated waypoints
		// are ignored.
		if(p.current != nextWaypoint && nextWaypoint != null)
			return;
		// Finished racers hold a progress of 32768 or more, so they stop advancing.
		if (progress >= 32768)
			return;
		nextWaypoint = p.next;
		progress += 1;
		waypointDistance = (m_transform.position - nextWaypoint.position).magnitude;
		if (progress >= RaceInitializer.instance.endRace) {
			// On finishing, progress becomes 65536 minus place, e.g. 65535 for first and 65534 for
			// second. Finishers therefore outrank all racers still running and keep their order.
			progress = (65536-GetPosition(this));
			waypointDistance = GetPosition(this);
			if (player == this) {
				GameObjectExtension.FindGameObject("Canvas").SetActive(false);
				GameObjectExtension.FindGameObject("RaceResults").SetActive(true);
			}
		}
		if (player == this)
		{
			if (RaceInitializer.instance.laps.Length > 0) {
				// The lap is 2 plus the highest threshold index reached, e.g. laps [11, 21] and
				// progress 15 give lap 2.
				int Lap = 1;
				for (int i = 0; i < RaceInitializer.instance.laps.Length; i++) {
					if (progress >= RaceInitializer.instance.laps [i]) {
						Lap = i + 2;
					}
				}
				RaceInitializer.instance.SetLap (Lap);
			}
		}
	}
	/// <summary>
	/// Sets the target waypoint without counting progress; RaceInitializer.Start broadcasts it with
	/// firstWaypoint.
	/// </summary>
	public void SetProgressPointOverride(Transform next)
	{
		nextWaypoint = next;
		waypointDistance = (m_transform.position - nextWaypoint.position).magnitude;
		int Lap = 1;
		if (RaceInitializer.instance.laps.Length > 0) {
			Lap = 1;
			for (int i = 0; i < RaceInitializer.instance.laps.Length; i++) {
				if (progress >= RaceInitializer.instance.laps [i]) {
					Lap = i + 2;
				}
			}
			RaceInitializer.instance.SetLap (Lap);
		}
	}
	void FixedUpdate()
	{
		waypointDistance = (m_transform.position - nextWaypoint.position).magnitude;
		if (player == this)
		{
			if (!RaceInitializer.instance)
				return;
			if (RaceInitializer.instance.laps.Length > 0) {
				int Lap = 1;
				for (int i = 0; i < RaceInitializer.instance.laps.Length; i++) {
					if (progress >= RaceInitializer.instance.laps [i]) {
						Lap = i + 2;
					}
				}
				RaceInitializer.instance.SetLap (Lap);
			}
		}
	}
	/// <summary>
	/// Place is 1 plus every other racer that is further along, or level but closer to its next
	/// waypoint; the player's place is also cached.
	/// </summary>
	public static int GetPosition(RaceProgress raceProgress)
	{
		int position = 1;
		for (int i = 0; i < CurrentRace.Count; i++) {
			if (CurrentRace[i] == raceProgress)
				continue;
			if (CurrentRace [i].progress > raceProgress.progress) {
				position += 1;
			} else if (CurrentRace [i].progress == raceProgress.progress) {
				if (CurrentRace [i].waypointDistance < raceProgress.waypointDistance) {
					position += 1;
				}
			}
		}
		if (raceProgress == player) {
			playerPosition = position;
		}
		return position;
	}
}
