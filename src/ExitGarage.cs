using UnityEngine;
using System.Collections;

/// <summary>
/// Garage exit in the world. When the player spawns from the garage, the nearest exit drives the
/// car out: player input is off and a steady throttle is fed for DriveTime seconds, then control
/// goes back to the player.
/// </summary>
public class ExitGarage : MonoBehaviour
{
    public float Throttle = 0.5f;
    public float DriveTime = 2f;

    public void Activate()
    {
        StartCoroutine(DriveOut());
    }

    IEnumerator DriveOut()
    {
        CarPhysics car = CarPhysics.Player;
        PlayerController.Instance.enabled = false;
        // Fed every physics step, as PlayerController would; scaled time, so a pause holds the drive.
        float end = Time.time + DriveTime;
        while (car && Time.time < end)
        {
            car.UpdateInput(Throttle, 0, false);
            yield return new WaitForFixedUpdate();
        }
        if (car)
            car.UpdateInput(0, 0, false);
        if (PlayerController.Instance)
            PlayerController.Instance.enabled = true;
    }
}
