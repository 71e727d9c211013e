using UnityEngine;

/// <summary>
/// Pause-menu arrow that points, as seen from the current camera, toward the next event to unlock
/// (RaceProgression.CurrentEvent). The arrow is hidden when there is none, e.g. during a race or a
/// pending chase challenge. Runs while paused, as Update does not depend on the time scale.
/// </summary>
public class PointAtNextEvent : MonoBehaviour
{
    /// <summary>
    /// The arrow; at rotation zero it points up the screen, i.e. straight ahead of the camera.
    /// </summary>
    public Transform Pointer;

    void Update()
    {
        Transform target = RaceProgression.CurrentEvent;
        Transform view = CameraManager.TransformCurrent;
        bool show = target && view;
        Pointer.gameObject.SetActive(show);
        if (!show)
            return;

        // Heading of the event relative to the camera's heading, both flattened onto the ground;
        // positive to the right. UI rotations turn anticlockwise, hence the minus sign.
        Vector3 direction = target.position - view.position;
        float angle = Mathf.Atan2(direction.x, direction.z) - Mathf.Atan2(view.forward.x, view.forward.z);
        Pointer.localEulerAngles = new Vector3(0, 0, -angle * Mathf.Rad2Deg);
    }
}
