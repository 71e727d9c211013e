/*
 * Disables AnimatedSubmit.instance while this object is active and enables it again when the
 * object is deactivated.
 */
using UnityEngine;

public class TempDisablePress : MonoBehaviour
{
	private void OnEnable()
	{
		AnimatedSubmit.instance.enabled = false;
	}

	private void OnDisable()
	{
		AnimatedSubmit.instance.enabled = true;
	}
}
