/*
 * Spins the object at set degrees per second on each axis, restarting from startRotation on each
 * enable.
 */
using UnityEngine;

public class AutoSpinner : MonoBehaviour
{
    public Vector3 RotationPerSecond;
    public Vector3 startRotation;

    void OnEnable()
    {
        transform.eulerAngles = startRotation;
    }

    void Update()
    {
        transform.Rotate(RotationPerSecond * Time.deltaTime);
    }
}
