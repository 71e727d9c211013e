/*
 * Shares one static vehicle list and a manager reference; Count reads the list size.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalVehicles : MonoBehaviour {
	public static GlobalVehicles Manager;
	public static List<GameObject> globalVehicles = new List<GameObject>();
	public static int Count { get { return globalVehicles.Count;}}
}
