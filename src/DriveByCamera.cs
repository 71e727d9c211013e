/*
 * Plays a drive-by shot. The camera jumps through a list of fixed positions, each held for an
 * equal share of the total duration, and always looks at the player car's center of mass. After
 * the last position it re-enables views and UI and destroys itself.
 */
using UnityEngine;

public class DriveByCamera : MonoBehaviour {
    public Transform[] positions;
    public float totalDuration;

    public Transform m_transform;

    Vector3 centerOfMass;

    private float startTime;
    private float trueStartTime;

    private int index;
    private float timePerPosition;
    private Transform mainCam;
	// Use this for initialization
	void Start () {

        var a = GetComponentInChildren<CarAnimation>();
        // A child animation overrides the inspector duration, e.g. 150 frames at a 0.02 s fixed
        // step gives 3 s.
        if (a)
            totalDuration = (a.Frames.Count) * Time.fixedDeltaTime;

        centerOfMass = CarPhysics.Player.attachedRigidbody.centerOfMass;
        startTime = Time.time;
        trueStartTime = Time.time;
        timePerPosition = totalDuration / positions.Length;

        PauseMenuHandler.DisableUI();
        ToggleViews.Disable();
        CameraManager.SetCurrent(m_transform.GetComponent<Camera>());
        mainCam = GameObjectExtension.Find("Primary Camera").transform;
	}

    void LateUpdate()
    {
        var durationTillPosition = Time.time - startTime;
        if (durationTillPosition > timePerPosition)
        {
            startTime += timePerPosition;
            durationTillPosition -= timePerPosition;
            index++;
            if (index >= positions.Length)
            {
                Finish();
                return;
            }
        }

        var duration = totalDuration - (Time.time - trueStartTime);


        m_transform.position = positions[index].position;
        m_transform.LookAt(CarPhysics.PlayerTransform.TransformPoint(centerOfMass));
        // The weight duration/2 falls from 1 to 0 over the final two seconds. For example, 0.5 s
        // left gives 0.25, which is mostly the primary camera's pose, so the cut back lines up
        // with it.
        if (duration < 2)
        {
            m_transform.position = Vector3.Lerp(mainCam.position, m_transform.position, duration / 2);
            m_transform.rotation = Quaternion.Lerp(mainCam.rotation, m_transform.rotation, duration / 2);
        }
    }

    public void Finish()
    {
        ToggleViews.Enable();
        Destroy(gameObject);
        PauseMenuHandler.EnableUI();
    }
}
