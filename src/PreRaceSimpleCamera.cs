/*
 * Flies the active camera along a chain of waypoints before the race. The total time is split
 * evenly across the gaps between positions, and position moves linearly within each gap. Rotation
 * eases toward the target waypoint's angles plus a wobbling shake. Views and pause UI are off
 * during the flight and restored when it ends.
 */
using UnityEngine;

public class PreRaceSimpleCamera : MonoBehaviour {
    public Transform[] Positions;
    public int TotalTime;

    private float timePerPosition, lastTime;
    private float startTime;
    private int index = 1;

	// Use this for initialization
	void Start () {
        // There is one interval per gap, and the float divisor stops the integer TotalTime from
        // truncating, e.g. 10 s over 5 positions gives 2.5 s each.
        timePerPosition = TotalTime / (Positions.Length-1f);
        startTime = Time.time;
        Debug.Log(timePerPosition);
        Debug.Log(startTime);
        ToggleViews.Disable();
        CameraManager.SetCurrent(GetComponent<Camera>());
        transform.rotation = Positions[0].rotation;
        PauseMenuHandler.DisableUI();
    }
	
	// Update is called once per frame
	void Update () {
        var durationTillPosition = Time.time - startTime;
        if (durationTillPosition > timePerPosition)
        {
            startTime += timePerPosition;
            durationTillPosition -= timePerPosition;
            index++;
            if (index >= Positions.Length)
            {
                Finish();
                return;
            }
        }


        var p = durationTillPosition / timePerPosition;
        transform.position = Vector3.Lerp(Positions[index-1].position, Positions[index].position, p);
        // Each axis ping-pongs within ±10 degrees at its own rate.
        Vector3 shake = new Vector3(Mathf.PingPong(Time.time * 70 - 5, 20) - 10, Mathf.PingPong(Time.time * 50, 20) - 10, Mathf.PingPong(Time.time * 55 + 5, 20) - 10);
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(Positions[index].eulerAngles + shake), Time.deltaTime * (Mathf.PingPong(Time.time*100, .25f) + .5f));
    }

    public void Finish()
    {
        ToggleViews.Enable();
        Destroy(gameObject);
        PauseMenuHandler.EnableUI();
    }
}
