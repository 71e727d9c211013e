/*
 * Spawns a set of prefab objects when the player's race progress equals this spawner's Progress,
 * placing each on its matching initial transform with a preset velocity and turning on its ChaseAI
 * at once or after a delay. Start derives Progress by walking the waypoint chain from the race's
 * first waypoint to activePoint. If a saved race has already reached that point, Start skips
 * spawning and, with saveCars, rebuilds the objects from ArrayPrefs. Started spawners join the
 * static Spawners list so Save can store every one's objects; OnDestroy removes the spawner and,
 * unless the game is quitting, deletes its saved keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ActionSpawner : MonoBehaviour {
	/// <summary>
	/// Registry of started spawners: added in Start, removed in OnDestroy, walked by Save.
	/// </summary>
	public static List<ActionSpawner> Spawners = new List<ActionSpawner> ();
	/// <summary>
	/// Keeps its inspector value when activePoint is not set.
	/// </summary>
	public int Progress;

	public bool inLocalSpace;
	public Vector3[] velocity;

	public GameObject[] Prefabs;
	public float EnableDelay;
	public bool Throttle=true;

	/// <summary>
	/// InitialPositions, velocity and DestroyWhenFinished are indexed by the same index as Prefabs,
	/// so each must be at least as long as Prefabs.
	/// </summary>
	public Transform[] InitialPositions;
	public bool[] DestroyWhenFinished;
	private GameObject[] objects;

	private bool spawned;
	public bool saveCars;
	public RaceWaypoints activePoint;
    private bool isApplicationQuitting;


	void Start(){
	Spawners.Add(this);
	int lastProgress = 0;
	if (activePoint)
	{
		// Counting starts at 1 for the first waypoint: if activePoint is two ProgressPoint links
		// past it, the loop runs twice and Progress ends at 3.
		Progress = 1;
			RaceWaypoints c = GetComponentInParent<RaceInitializer>().firstWaypoint.GetComponent<RaceWaypoints>();
		while (c!=activePoint)
		{
			if (c.ProgressPoint)
			{
					Progress++;
				c = c.ProgressPoint.GetComponent<RaceWaypoints>();
			}
			else 
			{
					Debug.LogError("Waypoint not found");
				break;
			}
		}
	}
	// Saved progress counts only when both flags are set; otherwise lastProgress stays 0, so a
	// spawner with positive Progress spawns normally.
	if (ArrayPrefs.GetBool("FinishedCountdown") && ArrayPrefs.GetBool("SaveRace")) {
		lastProgress = PlayerPrefs.GetInt("PlayerProgress");
		Debug.Log(lastProgress);
	}
	if (lastProgress >= Progress) {
Debug.Log("DF");
		// Disabling the component and marking spawned keeps update from spawning these objects a
		// second time.
		enabled = false;
		spawned = true;
		if (saveCars) {
			objects = new GameObject[Prefabs.Length];
			for (int j = 0; j < Prefabs.Length; j++) {
				// The per-index flag comes from save; a false or missing flag leaves objects[j]
				// null.
				if (ArrayPrefs.GetBool (name + j, false)) {
					objects [j] = Instantiate (
						Prefabs [j], ArrayPrefs.GetVector3 (name + "position" + j),
						Quaternion.Euler (ArrayPrefs.GetVector3 (name + "rotation" + j))) as GameObject;

					Sleep sl = objects [j].GetComponent<Sleep> ();
					if (sl) {
						Destroy (sl);
					}
					Rigidbody r = objects [j].GetComponent<Rigidbody> ();
					r.velocity = ArrayPrefs.GetVector3 (name + "velocity" + j);
					r.angularVelocity = ArrayPrefs.GetVector3 (name + "angularVelocity" + j);
				}
			}
		} else {
			// An empty array makes the loops in OnDestroy run zero times.
			objects = new GameObject[0];
		}
	}

	}
	protected void save()
	{
		// Keys are built from the object name plus index, so spawners sharing a name overwrite
		// each other's saved state.
		if (!saveCars) return;
		if (!spawned) return;
		Debug.Log("dkl;asfsdalkf");
		for (int j = 0; j < objects.Length; j++) {
			// A destroyed object stores false, so Start will not recreate it.
			if (!objects[j]) {
				ArrayPrefs.SetBool (name + j, false);
				Debug.Log("PO");
			}
			else {
				ArrayPrefs.SetBool (name + j, true);
				
				ArrayPrefs.SetVector3(name + "position" + j, objects[j].transform.position);
				ArrayPrefs.SetVector3(name + "rotation" + j, objects[j].transform.eulerAngles);
				Rigidbody r = objects[j].GetComponent<Rigidbody>();
				ArrayPrefs.SetVector3(name + "velocity" + j, r.velocity);
				ArrayPrefs.SetVector3(name + "angularVelocity" + j, r.angularVelocity);

			}

		}
	}
	public static void Save()
		{
		for (int i = 0; i < Spawners.Count; i++) {
			Spawners [i].save ();
		}
		}

	/// <summary>
	/// Update and FixedUpdate both run the check, so spawning happens on whichever tick first sees
	/// a matching progress.
	/// </summary>
	void Update() {
	update();
	}
	void FixedUpdate() {
	update();
	}
	void OnApplicationQuit(){
    isApplicationQuitting = true;
}
	void update()
	{
		if (spawned) return;
		if (!RaceProgress.player) return;
		// Equality, not at-least: spawning happens only while player progress is exactly Progress.
		if (RaceProgress.player.progress == Progress)
		{
			if (	 objects==null)
			{
				objects = new GameObject[Prefabs.Length];
				for (int j = 0; j < Prefabs.Length; j++){
					objects[j] = Instantiate(Prefabs[j]);

				}
			}
			for (int i = 0; i < objects.Length; i++) {
					
				objects[i].transform.rotation = InitialPositions[i].rotation;
				objects[i].transform.position = InitialPositions[i].position;
				objects[i].SetActive(true);
				TrafficCop tc = objects[i].GetComponent<TrafficCop>();
				if (tc) tc.ChaseTarget(CarPhysics.Player);
				Sleep sl = objects[i].GetComponent<Sleep>();
				if (sl) {Destroy(sl);}
					ChaseAI ch = objects[i].GetComponent<ChaseAI>();
					// ChaseAI stays off while CarPhysics gets the starting input: full throttle or
					// none, with no steering.
					if (ch) {
						ch.enabled = false;
						if (Throttle)
							objects[i].GetComponent<CarPhysics>().UpdateInput(1, 0,false);
						else
							objects[i].GetComponent<CarPhysics>().UpdateInput(0, 0,false);
					}
					// With inLocalSpace, velocity[i] is rotated by the object's orientation, so
					// (0,0,10) means 10 along its forward axis.
					if (inLocalSpace)
						objects[i].GetComponent<Rigidbody>().velocity = objects[i].transform.TransformDirection(velocity[i]);
					else objects[i].GetComponent<Rigidbody>().velocity = velocity[i];
					
			}
			if (EnableDelay>0) StartCoroutine(Enable());
			else {
					for (int i = 0; i < objects.Length; i++) {
					if (!objects[i]) continue;
				ChaseAI ch = objects[i].GetComponent<ChaseAI>();
						if (!ch) continue;
				ch.enabled = true;
					}
			}
			spawned = true;
		}
	}
	/// <summary>
	/// Waits EnableDelay seconds of scaled time, then turns on ChaseAI on objects that still exist.
	/// </summary>
	System.Collections.IEnumerator Enable(){
		yield return new WaitForSeconds(EnableDelay);
		for (int i = 0; i < objects.Length; i++) {
			if (!objects[i]) continue;
			ChaseAI ch = objects[i].GetComponent<ChaseAI>();
				if (!ch) continue;
			ch.enabled = true;
		}
	}
	void OnDestroy() {
		if (objects != null)
		{
		for (int i = 0; i < objects.Length; i++) {
			// Only objects flagged in DestroyWhenFinished go with the spawner; the rest stay in
			// the scene.
			if (objects[i] && DestroyWhenFinished[i])
			Destroy (objects [i]);
		}
		}
		Spawners.Remove(this);
		if (!saveCars) return;
       // When quitting, saved state is kept for the next run; otherwise each index's keys are
       // deleted.
       if (isApplicationQuitting) return;
		if (objects != null)
		{
		for (int j = 0; j < objects.Length; j++) {
			ArrayPrefs.DeleteBool (name + j);
			ArrayPrefs.DeleteVector3(name + "position" + j);
			ArrayPrefs.DeleteVector3(name + "rotation" + j);
			ArrayPrefs.DeleteVector3(name + "velocity" + j);
			ArrayPrefs.DeleteVector3(name + "angularVelocity" + j);
		}

		}
	}
}
