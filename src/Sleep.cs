/*
 * Puts the Rigidbody to sleep when enabled, optionally with gravity off until its first collision
 * turns gravity back on.
 */
using UnityEngine;

public class Sleep : MonoBehaviour
{
	public bool ModifyGravity;

	private void OnEnable()
	{
		Rigidbody component = GetComponent<Rigidbody>();
		if (ModifyGravity)
		{
			component.useGravity = false;
		}
		component.Sleep();
	}

	private void OnCollisionEnter()
	{
		if (ModifyGravity)
		{
			GetComponent<Rigidbody>().useGravity = true;
		}
	}
}
