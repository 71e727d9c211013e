/*
 * Removes its own component on the first Start, leaving the GameObject itself in place.
 */
using UnityEngine;

public class PrefabPlacer : MonoBehaviour
{
	void Start()
	{
		Destroy(this);
	}
}
