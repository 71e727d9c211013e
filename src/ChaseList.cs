/*
 * On Start, when AddOnStart is set, adds this car's CarPhysics to the shared
 * ChaseManager.ChaseCars list.
 */
using UnityEngine;

[RequireComponent(typeof(CarPhysics))]
public class ChaseList : MonoBehaviour {

	public bool AddOnStart = true;
	void Start () {
		if (AddOnStart) {
			AddCar(GetComponent<CarPhysics>());
		}
	}

	public static void AddCar(CarPhysics carPhysics) {
		ChaseManager.ChaseCars.Add(carPhysics);
	}
}
