/*
 * Each enabled spawner registers itself in a static list and, every 0.3 s, runs a pass for its one
 * car type. A pass first deactivates its cars that are more than 400 m from the player, moves them
 * under TrafficSpawner and adds them to a static pool shared by every spawner of that type. It
 * then fills free spawn points until it reaches a random target between minCars and maxCars. A
 * point counts as occupied while it has any child, and SpawnCar makes the placed car its child.
 * Cars come from the pool when it has any, otherwise from the ParkedCars prefab arrays.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParkedCarSpawner : MonoBehaviour
{
	/// <summary>
	/// Filled in OnEnable and emptied in OnDisable, so it holds exactly the currently enabled
	/// spawners.
	/// </summary>
	public static List<ParkedCarSpawner> Spawners = new List<ParkedCarSpawner>();
	public int maxCars;
	public int minCars;
	/// <summary>
	/// The number of this spawner's cars after culling, then counted up as new cars are placed in
	/// the same pass.
	/// </summary>
	private int totalCars;
	[SerializeField]
	public enum CarType
	{
		Standard,
		Police,
		Static
	}
	/// <summary>
	/// Selects which spawned list, stored pool and ParkedCars prefab array every method on this
	/// instance uses.
	/// </summary>
	public CarType carType;
	public List<Transform> spawnPoints = new List<Transform>();

	/// <summary>
	/// Hands an externally spawned car to the nearest Standard spawner, compared by squared
	/// distance; on a tie the earlier spawner in the list wins. Expects at least one Standard
	/// spawner to be registered.
	/// </summary>
	public static void AddSpawnedCar(GameObject car)
	{
		float DistInit = Mathf.Infinity;
		ParkedCarSpawner parent = null;
		for(int i = 0;i < Spawners.Count; i++)
		{
			if(Spawners[i].carType != CarType.Standard)
			{
				continue;
			}
			float dist = (Spawners[i].transform.position - car.transform.position).sqrMagnitude;
			if(dist < DistInit)
			{
				DistInit = dist;
				parent = Spawners[i];
			}
		}
		parent.SpawnedCars.Add(car);
	}
	
	/// <summary>
	/// Builds a new list on each read from the cars of every Standard spawner; Static spawners'
	/// cars appear in neither this nor AllSpawnedPolice.
	/// </summary>
	public static List<GameObject> AllSpawnedCars
	{
		get
		{
			List<GameObject> Cars = new List<GameObject>();
			for(int i = 0;i < Spawners.Count; i++)
			{
				if(Spawners[i].carType != CarType.Standard)
				{
					continue;
				}
				Cars.AddRange(Spawners[i].SpawnedCars);
			}
			return Cars;
		}
	}
	/// <summary>
	/// Same nearest-spawner rule as AddSpawnedCar, limited to Police spawners.
	/// </summary>
	public static void AddSpawnedPolice(GameObject car)
	{
		float DistInit = Mathf.Infinity;
		ParkedCarSpawner parent = null;
		for(int i = 0;i < Spawners.Count; i++)
		{
			if(Spawners[i].carType != CarType.Police)
			{
				continue;
			}
			float dist = (Spawners[i].transform.position - car.transform.position).sqrMagnitude;
			if(dist < DistInit)
			{
				DistInit = dist;
				parent = Spawners[i];
			}
		}
		parent.SpawnedPolice.Add(car);
	}
	
	public static List<GameObject> AllSpawnedPolice
	{
		get
		{
			List<GameObject> Cars = new List<GameObject>();
			for(int i = 0;i < Spawners.Count; i++)
			{
				if(Spawners[i].carType != CarType.Police)
				{
					continue;
				}
				Cars.AddRange(Spawners[i].SpawnedPolice);
			}
			return Cars;
		}
	}
	void OnEnable()
	{
		// The first pass runs 0.1 s after enabling, then one runs every 0.3 s until OnDisable
		// cancels it.
		InvokeRepeating("SpawnCars", .1f, .3f);
		Spawners.Add(this);
	}
	void OnDisable()
	{
		CancelInvoke();
		Spawners.Remove(this);
	}
	/// <summary>
	/// True only inside SpawnAll, so the passes it triggers accept spawn points closer than 300 m.
	/// </summary>
	private static bool spawnFull = false;
	public static void SpawnAll()
	{
		spawnFull = true;
		for(int i = 0; i < Spawners.Count; i++)
		{
			Spawners[i].SpawnCars();
		}
		spawnFull = false;
	}
	/// <summary>
	/// Shared pools of deactivated cars, one per type, taken from by SpawnCar before it
	/// instantiates anything.
	/// </summary>
	public static List<GameObject> StoredCars = new List<GameObject>();
	public static List<GameObject> StoredPolice = new List<GameObject>();
	public static List<GameObject> StoredStatic = new List<GameObject>();
	/// <summary>
	/// Cars this spawner has placed; only the list matching carType is filled and culled.
	/// </summary>
	protected List<GameObject> SpawnedCars = new List<GameObject>();
	protected List<GameObject> SpawnedPolice = new List<GameObject>();
	protected List<GameObject> SpawnedStatic = new List<GameObject>();
	protected void SpawnCars()
	{
		Vector3 PlayerPosition = CarPhysics.PlayerTransform.position;
		// The integer Random.Range excludes its upper bound, hence the +1; min 1 and max 3 yields
		// 1, 2 or 3.
		int TotalToSpawn = Random.Range(minCars,maxCars + 1);
		if(carType == CarType.Standard)
		{
			totalCars = SpawnedCars.Count;
			if(totalCars > 0)
			{
				// Walking backwards keeps RemoveAt from shifting entries that have not been
				// visited yet.
				for(int i = totalCars - 1; i > -1; i--)
				{
					
					// Destroyed Unity objects compare equal to null, so their slots are dropped
					// instead of being counted.
					if(SpawnedCars[i] == null)
					{
						SpawnedCars.RemoveAt(i);
						continue;
					}
					if(!SpawnedCars[i].activeInHierarchy)
					{
						Debug.LogError("Wat",SpawnedCars[i]);
					}
					float Dist = (SpawnedCars[i].transform.position - PlayerPosition).sqrMagnitude;
					// 160000 is 400 m squared. Cars farther away are deactivated, reparented and
					// returned to the shared pool.
					if(Dist > 160000f)
					{
						SpawnedCars[i].SetActive(false);
						SpawnedCars[i].transform.parent = TrafficSpawner.instance.transform;
						StoredCars.Add(SpawnedCars[i]);
						SpawnedCars.RemoveAt(i);
					}
				}
				// Recounts after culling, so only cars still in range count toward the target.
				totalCars = SpawnedCars.Count;
			}
		}
		else if(carType == CarType.Police)
		{
			totalCars = SpawnedPolice.Count;
			if(totalCars > 0)
			{
				for(int i = totalCars - 1; i > -1; i--)
				{
					if(SpawnedPolice[i] == null)
					{
						SpawnedPolice.RemoveAt(i);
						continue;
					}
					float Dist = (SpawnedPolice[i].transform.position - PlayerPosition).sqrMagnitude;
					if(Dist > 160000f)
					{
						SpawnedPolice[i].SetActive(false);
						SpawnedPolice[i].transform.parent = TrafficSpawner.instance.transform;
						StoredPolice.Add(SpawnedPolice[i]);
						SpawnedPolice.RemoveAt(i);
					}
				}
				totalCars = SpawnedPolice.Count;
			}
		}
		else
		{
			totalCars = SpawnedStatic.Count;
			if(totalCars > 0)
			{
				for(int i = totalCars - 1; i > -1; i--)
				{
					if(SpawnedStatic[i] == null)
					{
						SpawnedStatic.RemoveAt(i);
						continue;
					}
					float Dist = (SpawnedStatic[i].transform.position - PlayerPosition).sqrMagnitude;
					if(Dist > 160000f)
					{
						SpawnedStatic[i].SetActive(false);
						SpawnedStatic[i].transform.parent = TrafficSpawner.instance.transform;
						StoredStatic.Add(SpawnedStatic[i]);
						SpawnedStatic.RemoveAt(i);
					}
				}
				totalCars = SpawnedStatic.Count;
			}
		}



		List<Transform> ValidSpawns = new List<Transform>();
		// Works on a copy so that filtering never alters the serialized spawnPoints list.
		ValidSpawns.AddRange(spawnPoints);

		if(spawnFull)
		{
			for(int i = ValidSpawns.Count - 1; i > -1; i--)
			{
				//check to see if spawn can be spawned at all.
				float Dist = (ValidSpawns[i].position - PlayerPosition).sqrMagnitude;
				if(Dist > 160000f)
				{
					ValidSpawns.RemoveAt(i);
					continue;
				}
				if(ValidSpawns[i].childCount > 0)
				{
					ValidSpawns.RemoveAt(i);
				}
			}
		}
		else if(Override)
		{
			Override = false;
			if(!ArrayPrefs.GetBool("In Garage"))
				return;
			for(int i = ValidSpawns.Count - 1; i > -1; i--)
			{
				//check to see if spawn can be spawned at all.
				float Dist = (ValidSpawns[i].position - PlayerPosition).sqrMagnitude;
				if(Dist > 160000f)
				{
					ValidSpawns.RemoveAt(i);
					continue;
				}
				if(ValidSpawns[i].childCount > 0)
				{
					ValidSpawns.RemoveAt(i);
				}
			}
		}
		else
		{
			// Normal passes accept only points in a ring 300–400 m out: 350 m gives 122500 and
			// passes, while 200 m gives 40000 and is rejected.
			for(int i = ValidSpawns.Count - 1; i > -1; i--)
			{
				//check to see if spawn can be spawned at all.
				float Dist = (ValidSpawns[i].position - PlayerPosition).sqrMagnitude;
				if(Dist < 90000f || Dist > 160000f)
				{
					ValidSpawns.RemoveAt(i);
					continue;
				}
				//check to see if spawn already has cars on it
				if(ValidSpawns[i].childCount > 0)
				{
					ValidSpawns.RemoveAt(i);
				}
			}
		}



		// Each accepted point is used at most once. With 2 cars, a target of 4 and 5 free points,
		// two cars are placed; with no free points left, the pass stops short.
		while(totalCars < TotalToSpawn)
		{
			if(ValidSpawns.Count < 1)
			{
				break;
			}
			int RandomSpawn = Random.Range(0,ValidSpawns.Count);
			SpawnCar(ValidSpawns[RandomSpawn]);
			ValidSpawns.RemoveAt(RandomSpawn);
			totalCars++;
		}

		ValidSpawns.Clear();
		ValidSpawns = null;
	}
	/// <summary>
	/// Takes a random pooled car of this spawner's type, or instantiates a random prefab when that
	/// pool is empty, then puts it at the point's pose, parents it there, activates it and records
	/// it.
	/// </summary>
	void SpawnCar(Transform Parent)
	{
		if(carType == CarType.Standard)
		{
			if(StoredCars.Count < 1)
			{
				GameObject CarToSpawn = ParkedCars.instance.Cars[Random.Range(0,ParkedCars.instance.Cars.Length)];
				GameObject SpawnedCar = Instantiate(CarToSpawn);
				
				// Copying the prefab name drops the "(Clone)" suffix Unity appends to instantiated
				// objects.
				SpawnedCar.name = CarToSpawn.name;
				// The car is parented to the spawn point, which marks the point as occupied.
				SpawnedCar.transform.parent = Parent;
				SpawnedCar.transform.position = Parent.position;
				SpawnedCar.transform.rotation = Parent.rotation;
				SpawnedCar.SetActive(true);
				SpawnedCars.Add(SpawnedCar);
			}
			else
			{
				GameObject SpawnedCar = StoredCars[Random.Range(0,StoredCars.Count)];
				StoredCars.Remove(SpawnedCar);
				SpawnedCar.transform.parent = Parent;
				SpawnedCar.transform.position = Parent.position;
				SpawnedCar.transform.rotation = Parent.rotation;
				
				SpawnedCar.SetActive(true);
				SpawnedCars.Add(SpawnedCar);
			}
		}
		else if(carType == CarType.Police)
		{
			if(StoredPolice.Count < 1)
			{
				GameObject CarToSpawn = ParkedCars.instance.Police[Random.Range(0,ParkedCars.instance.Police.Length)];
				GameObject SpawnedCar = Instantiate(CarToSpawn);
				
				SpawnedCar.name = CarToSpawn.name;
				SpawnedCar.transform.position = Parent.position;
				SpawnedCar.transform.rotation = Parent.rotation;
				SpawnedCar.transform.parent = Parent;
				SpawnedCar.SetActive(true);
				SpawnedPolice.Add(SpawnedCar);
			}
			else
			{
				GameObject SpawnedCar = StoredPolice[Random.Range(0,StoredPolice.Count)];
				
				SpawnedCar.transform.position = Parent.position;
				SpawnedCar.transform.rotation = Parent.rotation;
				StoredPolice.Remove(SpawnedCar);
				SpawnedCar.transform.parent = Parent;
				SpawnedCar.SetActive(true);
				SpawnedPolice.Add(SpawnedCar);
			}
		}
		else
		{
			if(StoredStatic.Count < 1)
			{
				GameObject CarToSpawn = ParkedCars.instance.Static[Random.Range(0,ParkedCars.instance.Static.Length)];
				GameObject SpawnedCar = Instantiate(CarToSpawn);
				
				SpawnedCar.name = CarToSpawn.name;
				SpawnedCar.transform.position = Parent.position;
				SpawnedCar.transform.rotation = Parent.rotation;
				SpawnedCar.transform.parent = Parent;
				SpawnedCar.SetActive(true);
				SpawnedStatic.Add(SpawnedCar);
			}
			else
			{
				GameObject SpawnedCar = StoredStatic[Random.Range(0,StoredStatic.Count)];
				SpawnedCar.transform.position = Parent.position;
				SpawnedCar.transform.rotation = Parent.rotation;
				StoredStatic.Remove(SpawnedCar);
				SpawnedCar.transform.parent = Parent;
				SpawnedCar.SetActive(true);
				SpawnedStatic.Add(SpawnedCar);
			}
		}
	}
	/// <summary>
	/// Set on construction and cleared by the first pass; OnEnable does not set it again.
	/// </summary>
	bool Override = true;
	/// <summary>
	/// Deactivates the remaining cars and moves them under TrafficSpawner, which detaches them from
	/// the spawn points. They are not added to the stored pools.
	/// </summary>
	void OnDestroy()
	{
		for(int i = 0; i < SpawnedCars.Count;i++)
		{
			if(SpawnedCars[i] == null)
			{
				continue;
			}
			SpawnedCars[i].SetActive(false);
			SpawnedCars[i].transform.parent = TrafficSpawner.instance.transform;
		}
		SpawnedCars.Clear();
		SpawnedCars = null;

		for(int i = 0; i < SpawnedPolice.Count;i++)
		{
			if(SpawnedPolice[i] == null)
			{
				continue;
			}
			SpawnedPolice[i].SetActive(false);
			SpawnedPolice[i].transform.parent = TrafficSpawner.instance.transform;
		}
		SpawnedPolice.Clear();
		SpawnedPolice = null;

		for(int i = 0; i < SpawnedStatic.Count;i++)
		{
			if(SpawnedStatic[i] == null)
			{
				continue;
			}
			SpawnedStatic[i].SetActive(false);
			SpawnedStatic[i].transform.parent = TrafficSpawner.instance.transform;
		}
		SpawnedStatic.Clear();
		SpawnedStatic = null;
	}
}
