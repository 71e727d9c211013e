/*
 * Defines an empty Start, so the component does nothing at runtime.
 */
using UnityEngine;

public class RailroadGenerator : MonoBehaviour
{
	void Start()
	{
		
	}
}
