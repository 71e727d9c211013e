/*
 * Component whose Start and Update are empty; it does nothing.
 */
using UnityEngine;

public class RaceHeliRequestor : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
