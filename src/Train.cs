/*
 * Builds a path from waypoints and precomputes each segment's length and unit direction. It then
 * spawns TotalTrains sets of TrainCount cars, each set placed an equal share of the path length
 * apart. A shared progress distance advances by speed per second and wraps at the path length. It
 * advances in FixedUpdate when the first car has a Rigidbody and in LateUpdate otherwise, so
 * exactly one of them moves the train. MoveTrain places each car on the path from that distance,
 * and SaveTrains and Start store and restore progress in PlayerPrefs under the object's name.
 */
using System.Collections.Generic;
using UnityEngine;

public class Train : MonoBehaviour
{
	/// <summary>
	/// Filled in Start and emptied in OnDestroy; SaveTrains writes one entry per train in it.
	/// </summary>
	public static List<Train> AllTrains = new List<Train>();
	[HideInInspector]
	public enum TrainEndBehavior
	{
		Loop,
		Teleport,
		Reverse,
	}
	
	public float speed = 20f;
	public Transform[] WaypointHolders;
	public GameObject TrainFrontPrefab;
	public GameObject[] TrainCarPrefabs;
	public int TrainCount = 5;
	public int TotalTrains = 1;
	public float TrainWheelBase = 8f;
	public float TrainSpacing = 11f;
	private Transform[] waypoints;
	/// <summary>
	/// Distances[i] is the length from waypoint i to the next one, with the last entry leading back
	/// to waypoint 0.
	/// </summary>
	private float[] Distances;

	public Transform[] Trains;
	public float progress;
	public float NormalizedProgress;
	public int Index;
	private Vector3[] NormalizedVectors;
	public TrainEndBehavior EndBehavior;
	public float TotalDistance;
	public bool save;
	void Start()
	{
		AllTrains.Add(this);
		if(WaypointHolders == null)
		{
			WaypointHolders = new Transform[0];
		}
		// Waypoints are the children of each holder in order, holder after holder.
		if(WaypointHolders.Length > 0)
		{
			List<Transform> W = new List<Transform>();
			for(int w = 0; w < WaypointHolders.Length ;w++)
			{
				for(int c = 0; c < WaypointHolders[w].childCount;c++)
				{
					W.Add(WaypointHolders[w].GetChild(c));
				}
			}
			waypoints = W.ToArray();
			W.Clear();
			W = null;
		}
		else
		{
			waypoints = new Transform[transform.childCount];
			for(int i = 0; i < waypoints.Length; i++)
			{
				waypoints[i] = transform.GetChild(i);
			}
		}
		Distances = new float[waypoints.Length];
		NormalizedVectors = new Vector3[waypoints.Length];
		for(int i = 0;i < waypoints.Length;i++)
		{
			// With Teleport the last segment gets zero length and a placeholder up direction, so
			// the walk in MoveTrain passes straight on to waypoint 0. Otherwise the segment closes
			// the loop back to waypoint 0.
			if(i == waypoints.Length - 1)
			{
				if(EndBehavior == TrainEndBehavior.Teleport)
				{
					NormalizedVectors[i] = Vector3.up;
					Distances[i] = 0;
					continue;
				}
				else
				{
					NormalizedVectors[i] = waypoints[0].position - waypoints[i].position;
				}
			}
			else
			{
				NormalizedVectors[i] = waypoints[i + 1].position - waypoints[i].position;
			}
			Distances[i] = NormalizedVectors[i].magnitude;
			// Dividing by the length gives a unit vector: an offset of (0,0,30) has length 30 and
			// direction (0,0,1).
			NormalizedVectors[i] = NormalizedVectors[i]/Distances[i];
		}
		for(int i = 0; i < Distances.Length; i++)
		{
			TotalDistance += Distances[i];
		}
		// Saved progress is restored from "Train_" plus the object name. Without saved progress,
		// the train starts at a fraction of the path: 0.25 of 400 gives 100.
		if(ArrayPrefs.GetBool("TrainsEnabled", false))
		{
			progress = PlayerPrefs.GetFloat("Train_" + gameObject.name, 0);
		}
		else
		{
			progress = TotalDistance * NormalizedProgress;
		}
		Trains = new Transform[TrainCount * TotalTrains];
		rb = new Rigidbody[TrainCount * TotalTrains];
		for(int i = 0; i < TotalTrains; i++)
		{
			for(int per = i * TrainCount; per < (i + 1) * TrainCount; per++)
			{
				// The last slot of each set gets the front prefab; with TrainCount 5, indices 4
				// and 9 are fronts.
				if(per % TrainCount == TrainCount - 1)
				{
					Trains[per] = Instantiate(TrainFrontPrefab).transform;
				}
				else
				{
					Trains[per] = Instantiate(TrainCarPrefabs[MathExtension.Loop(per,TrainCarPrefabs.Length)]).transform;
				}
				// Each rigidbody is set to interpolate, with no gravity or drag and maximum mass,
				// and MoveTrain sets its pose and velocity every step.
				rb[per] = Trains[per].GetComponent<Rigidbody>();
				if(rb[per])
				{
					rb[per].interpolation = RigidbodyInterpolation.Interpolate;
					rb[per].isKinematic = false;
					rb[per].drag = 0;
					rb[per].mass = float.MaxValue;
					rb[per].useGravity = false;
				}
				Trains[per].gameObject.hideFlags = HideFlags.NotEditable;
				MoveTrain(per);
			}
		}
	}
	void OnDestroy()
	{
		AllTrains.Remove(this);
	}
	void FixedUpdate()
	{
		// When the first car has a Rigidbody, FixedUpdate drives the train and LateUpdate returns
		// early.
		if(!rb[0])
		{
			return;
		}
		progress += Time.deltaTime * speed;
		// Wraps the distance around the loop: with a total of 400, progress 405 becomes 5.
		while(progress > TotalDistance)
		{
			progress -= TotalDistance;
		}
		for(int i = 0; i < Trains.Length; i++)
		{
			MoveTrain(i);
		}
	}
	void LateUpdate()
	{
		if(rb[0])
		{
			return;
		}
		progress += Time.deltaTime * speed;
		while(progress > TotalDistance)
		{
			progress -= TotalDistance;
		}
		for(int i = 0; i < Trains.Length; i++)
		{
			MoveTrain(i);
		}
	}
	public static void SaveTrains()
	{
		string[] names = new string[AllTrains.Count];
		Debug.Log(AllTrains.Count);
		ArrayPrefs.SetBool("TrainsEnabled", AllTrains.Count > 0);
		for(int i = 0; i < AllTrains.Count; i++)
		{
			names[i] = AllTrains[i].gameObject.name;
			// Uses the same key that Start reads. Trains sharing a name write the same key, which
			// is logged as an error.
			PlayerPrefs.SetFloat("Train_" + names[i],AllTrains[i].progress);
			for(int check = 0; check < i; check++)
			{
				if(names[i].Equals(names[check]))
				{
					Debug.LogError("Same Names", AllTrains[i]);
				}
			}
		}
	}
	void MoveTrain(int i)
	{
		// slot is i modulo TrainCount and totalToOrder is the set index. With TrainCount 5,
		// TotalTrains 2, spacing 11, a path of 400 and progress 10, i = 7 gives 10 + 22 + 200 =
		// 232.
		int slot = i;
		while(slot >= TrainCount)
		{
			slot -= TrainCount;
		}
		float totalToOrder = Mathf.Floor((float)i / (float)TrainCount);
		float DistFromStart = progress + slot * TrainSpacing + (totalToOrder / TotalTrains) * TotalDistance;
		int DistanceIndex = Index;
		// Walks forward from segment Index, subtracting segment lengths and wrapping past the last
		// waypoint, until the remaining distance fits in one segment.
		while(DistFromStart > Distances[DistanceIndex])
		{
			DistFromStart-=Distances[DistanceIndex];
			DistanceIndex++;
			while(DistanceIndex >= waypoints.Length)
			{
				DistanceIndex-=waypoints.Length;
			}
		}
		Vector3 f = waypoints[DistanceIndex].position + NormalizedVectors[DistanceIndex] * DistFromStart;

		// Point b lies one wheelbase further along the path than f. The car sits midway between
		// them and faces from f toward b, so it follows curves.
		DistFromStart += TrainWheelBase;

		while(DistFromStart > Distances[DistanceIndex])
		{
			DistFromStart-=Distances[DistanceIndex];
			DistanceIndex++;
			while(DistanceIndex >= waypoints.Length)
			{
				DistanceIndex-=waypoints.Length;
			}
		}

		Vector3 b = waypoints[DistanceIndex].position + NormalizedVectors[DistanceIndex] * DistFromStart;

		if(rb[i])
		{
			int posInSet = i % TrainCount;
			
			// Slots 0 and 1 stay physical within 100 m (10000) and other slots within 30 m (900).
			// A car in slot 3 that is 50 m away gives 2500, so it turns kinematic and is placed
			// directly.
			if((rb[i].position - CarPhysics.PlayerTransform.position).sqrMagnitude > ((posInSet == 0 || posInSet == 1) ? 10000 : 900))
			{
				rb[i].isKinematic = true;
				Trains[i].position = (f + b)/2;
				Trains[i].forward = b - f;
				return;
			}
			
			rb[i].isKinematic = false;
			
			rb[i].MovePosition((f + b)/2);
			
			
			Quaternion endR = Quaternion.LookRotation(b-f);
			
			rb[i].MoveRotation(endR);
			// Velocity points along the car's current forward at the train speed, and spin is
			// cleared.
			rb[i].velocity = Trains[i].forward * speed;
			rb[i].angularVelocity = Vector3.zero;
		}
		else
		{
			Trains[i].position = (f + b)/2;
			Trains[i].forward = b - f;
		}
	}
	/// <summary>
	/// Runs parallel to Trains, one entry per car, and is null where a prefab has no Rigidbody.
	/// </summary>
	private Rigidbody[] rb;
}
