/*
 * Exposes the parked-car prefab arrays through a static instance that is set in Start and cleared
 * when destroyed.
 */
using UnityEngine;

public class ParkedCars : MonoBehaviour
{
	public GameObject[] Cars;
	public GameObject[] Police;
	public GameObject[] Static;
	public static ParkedCars instance
	{
		get;
		private set;
	}
	void Start()
	{
		instance = this;
	}
	void OnDestroy()
	{
		instance = null;
	}
}
