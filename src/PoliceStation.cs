/*
 * Registers each station in a static list and plays a six-second camera move when the player
 * respawns there. Activate starts the camera at StartCamera and turns off player control, views
 * and the pause UI. Update eases the camera toward the primary camera, and when the move is done
 * it gives back control and views and disables itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class PoliceStation : MonoBehaviour
{
    public static List<PoliceStation> PoliceStations = new List<PoliceStation>();

    //put this on each station
    float counter;
    public Transform StartCamera, m_Camera;
    Camera camera;
    Transform primaryCam;
    Camera primaryCamera;

    bool initialize = true;

    /// <summary>
    /// Activate calls Start, so a station that has not started yet still sets up its camera; the
    /// initialize flag keeps it from being added to the list twice.
    /// </summary>
    void Start()
    {
        if (initialize)
        {
            PoliceStations.Add(this);
            // Stays disabled until Activate.
            enabled = false;
            camera = m_Camera.GetComponent<Camera>();
            camera.enabled = false;
            initialize = false;
            primaryCam = GameObjectExtension.Find("Primary Camera").transform;
            primaryCamera = primaryCam.GetComponent<Camera>();
        }
    }

    public void Activate()
    {
        Start();
        enabled = true;
        counter = 0;
        m_Camera.position = StartCamera.position;
        m_Camera.rotation = StartCamera.rotation;
        camera.enabled = true;
        CameraManager.SetCurrent(camera);
        ToggleViews.Disable();
        CarPhysics.Player.Enabled = false;
        PlayerController.Instance.enabled = false;
        PauseMenuHandler.DisableUI();
    }
	
	void Update () 
    {
        counter += Time.deltaTime;
        // cycle is squared and then smoothed: at 3 s it is 0.25 before SmoothStep, and it passes 1
        // after 6 s, which ends the move.
        float cycle = counter / 6;
        cycle *= cycle;
        if (cycle > 1)
        {
            ToggleViews.Enable();
            ToggleViews.ToggleCameras();
            CarPhysics.Player.Enabled = true;
            PlayerController.Instance.enabled = true;
            PauseMenuHandler.EnableUI();
            enabled = false;
            camera.enabled = false;
        }
        cycle = Mathf.SmoothStep(0, 1, cycle);
        m_Camera.position = Vector3.Lerp(StartCamera.position, primaryCam.position, cycle);
        m_Camera.rotation = Quaternion.Lerp(StartCamera.rotation, primaryCam.rotation, cycle);
        // Copies the primary camera's field of view so the view angle matches at handover.
        camera.fieldOfView = primaryCamera.fieldOfView;
	}

    void OnDestroy()
    {
        PoliceStations.Remove(this);
    }
}
