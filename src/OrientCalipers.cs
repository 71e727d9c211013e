using UnityEngine;

/// <summary>
/// This script prevents the animation of the brake suspension system from turning the brake caliper.
/// </summary>
public class OrientCalipers : MonoBehaviour
{
	/// <summary>
	/// Runs after animation has been applied, so it cancels whatever rotation the animation gave
	/// the parent that frame.
	/// </summary>
	private void LateUpdate ()
	{
        // Sets the opposite of the parent's local angles, e.g. a parent at (0,30,0) gives
        // (0,-30,0), which keeps the caliper still relative to the grandparent.
        transform.localEulerAngles = - transform.parent.localEulerAngles;
	}
}
