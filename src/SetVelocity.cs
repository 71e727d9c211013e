/*
 * Inspector-driven helpers for a Rigidbody on the same object. Set applies the stored linear and
 * angular velocity, and SavePosition and RestorePosition snapshot and reapply the pose with all
 * motion zeroed. The last two methods overwrite the center of mass and the inertia tensor.
 * RestorePosition without an earlier SavePosition returns the object to the world origin with zero
 * rotation.
 */
using UnityEngine;

public class SetVelocity : MonoBehaviour
{
	public Vector3 Velocity;

	public bool InLocalSpace;

	public Vector3 AngularVelocity;

	/// <summary>
	/// Separate flag for the angular velocity; InLocalSpace covers only the linear one.
	/// </summary>
	public bool inLocalSpace;

	public Vector3 CenterOfMass;

	public bool Add;

	[Header("Inertia Tensor")]
	public Vector3 InertiaTensor;

	private Vector3 position;

	private Vector3 rotation;

	public void Set()
	{
		Rigidbody component = GetComponent<Rigidbody>();
		if (InLocalSpace)
		{
			component.velocity = base.transform.TransformDirection(Velocity);
		}
		else
		{
			component.velocity = Velocity;
		}
		if (inLocalSpace)
		{
			component.angularVelocity = base.transform.TransformDirection(AngularVelocity);
		}
		else
		{
			component.angularVelocity = AngularVelocity;
		}
	}

	public void SavePosition()
	{
		position = base.transform.position;
		rotation = base.transform.eulerAngles;
	}

	public void RestorePosition()
	{
		Rigidbody component = GetComponent<Rigidbody>();
		component.velocity = Vector3.zero;
		component.angularVelocity = Vector3.zero;
		base.transform.position = position;
		base.transform.eulerAngles = rotation;
	}

	public void SetCenterOfMass()
	{
		Rigidbody component = GetComponent<Rigidbody>();
		if (Add)
		{
			component.centerOfMass += CenterOfMass;
		}
		else
		{
			component.centerOfMass = CenterOfMass;
		}
	}

	public void SetTensor()
	{
		GetComponent<Rigidbody>().inertiaTensor = InertiaTensor;
	}
}
