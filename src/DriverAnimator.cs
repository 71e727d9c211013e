/*
 * Each frame, reads VisualSteering from the parent CarPhysics, turns the steering wheel about
 * local z by maxRotation times that value, and blends both arms from zero toward a pose scaled by
 * it.
 */
using UnityEngine;

public class DriverAnimator : MonoBehaviour
{
	[Header("Steering Wheel")]
	public Transform SteeringWheel;
	public float maxRotation;
	[Header("Arms")]
	public Transform LeftArm;
	public Transform RightArm;
	public Vector3 MaxRotation;
	public Vector3 MinRotation;
	
	private CarPhysics CP;
	void Start()
	{
		CP = GetComponentInParent<CarPhysics>();
	}
	void Update()
	{
		float Steering = CP.VisualSteering;
		SteeringWheel.localEulerAngles = new Vector3(0,0, maxRotation * Steering);
		// For a left turn the value is made positive and the poses swap, so the left arm aims at
		// mirrored MaxRotation and the right arm at MinRotation. For example, -0.5 puts each arm
		// halfway there.
		if(Steering < 0)
		{
			Steering = -Steering;
			Vector3 MirrorMax = new Vector3(MaxRotation.x, -MaxRotation.y, -MaxRotation.z);
			LeftArm.localEulerAngles = Vector3.Lerp(Vector3.zero, MirrorMax, Steering);
			RightArm.localEulerAngles = Vector3.Lerp(Vector3.zero, MinRotation, Steering);
		}
		else
		{
			Vector3 MirrorMin = new Vector3(MinRotation.x, -MinRotation.y, -MinRotation.z);
			LeftArm.localEulerAngles = Vector3.Lerp(Vector3.zero, MirrorMin, Steering);
			RightArm.localEulerAngles = Vector3.Lerp(Vector3.zero, MaxRotation, Steering);
		}
	}
}
