/*
 * Keeps inactive traffic cars in a static list and hands them out on request. It instantiates a
 * random prefab only when the list is empty and the caller allows it. Awake fills the pool, Pool
 * parks objects under a Storer child, and Spawn moves them under a Spawned Storer child.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrafficPool : MonoBehaviour {

	public static List<GameObject> PooledObjects = new List<GameObject>();
	public GameObject[] Prefabs;
	public int[] SpawnAmount;
	protected static Transform storer;
	protected static TrafficPool instance;
	protected static Transform spawnedStorer;

	public static Transform SpawnedStorer {
		get {
			return spawnedStorer;
		}
	}

	void Awake() {
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
		storer = new GameObject().transform;
		storer.position = Vector3.zero;
		storer.rotation = Quaternion.identity;
		storer.name = "Storer";
		storer.parent = gameObject.transform;

		spawnedStorer = new GameObject().transform;
		spawnedStorer.position = Vector3.zero;
		spawnedStorer.rotation = Quaternion.identity;
		spawnedStorer.name = "Spawned Storer";
		spawnedStorer.parent = gameObject.transform;

		instance = this;
		// SpawnAmount needs an entry for every prefab; each copy's carType records its prefab
		// index.
		for (int i = 0; i < instance.Prefabs.Length; i++) {
			for (int j = 0; j < instance.SpawnAmount[i]; j++) {
				GameObject spawn = Instantiate(instance.Prefabs[i], Vector3.zero, Quaternion.identity);
				spawn.name = instance.Prefabs[i].name;
				spawn.GetComponent<TrafficCar>().carType = i;
				Pool(spawn);
			}
		}
	}
	void OnDisable() {
		PooledObjects.Clear();
	}

	/// <summary>
	/// OnDisable is sent explicitly before deactivation, so receivers such as TrafficCop can react,
	/// and may destroy the object, before it is parked.
	/// </summary>
	public static void Pool(GameObject Obj) {
		Obj.SendMessage("OnDisable", SendMessageOptions.DontRequireReceiver);
		PooledObjects.Add(Obj);
		Obj.SetActive(false);
		Obj.transform.parent = storer;
		Obj.transform.position = Vector3.zero;
	}

	/// <summary>
	/// Picks a random pooled object and removes it from the list; a fresh instance is not added to
	/// PooledObjects. Returns null when the pool is empty and instantiate is false.
	/// </summary>
	public static GameObject Spawn(Vector3 position, Vector3 rotation, bool instantiate) {
		if (PooledObjects.Count > 0) {
			GameObject load = PooledObjects[Random.Range(0, PooledObjects.Count)];
			load.transform.parent = spawnedStorer;
			load.transform.position = position;
			load.transform.eulerAngles = rotation;
			load.SetActive(true);
			PooledObjects.Remove(load);
			return load;
		} else if (instantiate) {
			int random = Random.Range(0, instance.Prefabs.Length);
			GameObject spawn = Instantiate(instance.Prefabs[random], position, Quaternion.Euler(rotation));
			spawn.name = instance.Prefabs[random].name;
			spawn.transform.parent = spawnedStorer;
			Debug.Log("wat");
			return spawn;
		}
		return null;
	}
}
