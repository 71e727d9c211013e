/*
 * Pushes an overturned, nearly stopped car to roll back upright: each physics step, if the car is
 * enabled, off the ground, tilted so its up axis dots world up at 0.7 or less, not nose-up, and
 * under 20 mph, it adds roll speed about its local forward axis.
 */
using UnityEngine;

public class FlipUpright : MonoBehaviour 
{
	Rigidbody rb;
	CarPhysics cp;
	Transform t;

	// Use this for initialization
	void Start () 
	{
		rb = GetComponent<Rigidbody>();
		cp = GetComponent<CarPhysics>();
		t = transform;
	}
	
	void FixedUpdate () 
	{
		if (!cp.enabled)
		{
			return;
		}

		if (!cp.Enabled)
		{
			return;
		}

		if (cp.isGrounded)
		{
			return;
		}

		if (Vector3.Dot(t.up, Vector3.up) > 0.7f)
		{
			return;
		}

		// Do not attempt to flip up if perpendicular to the ground
		if (Vector3.Dot(t.forward, Vector3.up) > 0.5f)
		{
			return;
		}

		if (cp.GetSpeed(CarPhysics.Unit.MilesPerHour) > 20)
		{
			return;
		}

		Vector3 av = t.InverseTransformDirection(rb.angularVelocity);

		// Adds 20 rad/s² of roll until the rate reaches 2 rad/s, and Mathf.Sign(0) is 1, so a car
		// that is not rolling starts turning the positive way.
		if (Mathf.Abs(av.z) < 2f)
		{
			av.z += 20f * Time.fixedDeltaTime * Mathf.Sign(av.z);
		}

		rb.angularVelocity = t.TransformDirection(av);
	}
}
