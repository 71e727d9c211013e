/*
 * Crash camera. Activate places the camera to one side of the player, looking back at the car,
 * switches views to it and slows time to a quarter with a finer physics step. OnPreCull then
 * tracks the car's centre of mass, narrows or widens the field of view with distance, and restores
 * normal time after 2 seconds. Deactivate turns the camera off and restores time if that has not
 * happened yet. Awake must have set instance before Activate is called.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class WreckCam : MonoBehaviour
{
    public static WreckCam instance;
    protected bool canStart = false;
    protected float counter = 0;
    private Camera cam;

    #region Singleton
    private void Awake()
    {
        instance = this;
        cam = GetComponent<Camera>();
        cam.enabled = false;
    }

    private void OnDestroy()
    {
        instance = null;
    }
    #endregion

    private static float fixedDelta;
    public static void Activate()
    {
        // canStart also means already active, so repeated calls are ignored.
        if (instance.canStart) return;

        instance.gameObject.AddComponent<CameraManager>().setCurrent = true;

        Transform target = CarPhysics.PlayerTransform;

        // side is +1 when the car moves forward and -1 in reverse, so the camera goes ahead in the
        // direction of travel.
        float side = Mathf.Sign(target.InverseTransformDirection(CarPhysics.Player.Velocity).z);

        RaycastHit hit;
        RaycastHit hit2;
        // Rays start 3 units up and 1 unit back from the car and run diagonally right or left, up
        // to 35 units.
        Vector3 start = target.TransformPoint(0, 3f, -1f);
        Vector3 offset = target.TransformDirection(1f, 0.01f, side).normalized;
        Vector3 offset2 = target.TransformDirection(-1f, 0.01f, side).normalized;

        bool hitInitial1 = Physics.Raycast(start, offset, out hit, 35, instance.layerMask.value, QueryTriggerInteraction.Ignore);
        bool hitInitial2 = Physics.Raycast(start, offset2, out hit2, 35, instance.layerMask.value, QueryTriggerInteraction.Ignore);

        if (hitInitial1)
        {
            if (hitInitial2)
            {
                // Comparing 35 minus each distance picks the farther hit; the camera goes one unit
                // off that surface along its normal.
                if (35-hit2.distance < 35-hit.distance)
                    instance.transform.position = hit2.point + hit2.normal;
                else
                    instance.transform.position = hit.point + hit.normal;
            }
            else
            {
                // If only one ray hits, the camera goes the full 35 units along the ray that hit
                // nothing.
                instance.transform.position = start + (offset2) * 35;
            }
        }
        else if(hitInitial2)
        {
            instance.transform.position = start + (offset) * 35;
        }
        else
        {
            if (Random.value > 0.5f)
                instance.transform.position = start + (offset) * 35;
            else
                instance.transform.position = start + (offset2) * 35;
        }


        instance.transform.LookAt(target.TransformPoint(0,1f,-1f));
        instance.canStart = true;
        instance.cam.enabled = true;
        CameraManager.SetCurrent(instance.cam);
        ToggleViews.Disable();

        PauseMenuHandler.Enabled = false;
        MiniMap.Enabled = false;
        PauseMenuHandler.pauseMenuHandler.gameObject.SetActive(false);
        // The original step is saved so Deactivate and OnPreCull can restore it.
        fixedDelta = Time.fixedDeltaTime;
        Time.fixedDeltaTime = fixedDelta / 5;
        Time.timeScale = 0.25f;
    }

    public static void Deactivate()
    {
        if (instance)
        {
            // After 2 s OnPreCull has already restored time, so it is left alone.
            if (instance.canStart && instance.counter <= 2f)
            {
                Time.timeScale = 1;
                Time.fixedDeltaTime = fixedDelta;
            }
            instance.canStart = false;
            instance.cam.enabled = false;
            instance.counter = 0;
        }
        ToggleViews.Enable();
    }

    public LayerMask layerMask;
    
    private void OnPreCull()
    {

        if (!canStart) return;
        counter += Time.unscaledDeltaTime;
        // counter uses unscaled time, so slow motion lasts 2 real seconds.
        if (counter > 2f)
            if (Time.timeScale != 1)
            {
                Time.timeScale = 1;
                Time.fixedDeltaTime = fixedDelta;
            }
        
        Vector3 vel = (CarPhysics.PlayerTransform.TransformPoint(CarPhysics.Player.attachedRigidbody.centerOfMass) - transform.position);

        if (vel != Vector3.zero)
        {
            Quaternion look = Quaternion.LookRotation(vel);
            transform.rotation = Quaternion.Slerp(transform.rotation, look, Time.deltaTime * 6);
        }
        // Target field of view is 70 at the camera and 3 at 50 units or more; the square root
        // makes it drop fast at short range, e.g. 12.5 units gives 0.5 and so 36.5.
        float speed = Mathf.Lerp(70, 3, Mathf.Sqrt(vel.magnitude / 50));
        // The field of view moves toward the target at 40 degrees per second without overshooting.
        if (cam.fieldOfView > speed)
        {
            cam.fieldOfView -= 40 * Time.deltaTime;
            if (cam.fieldOfView < speed)
                cam.fieldOfView = speed;
        }
        if (cam.fieldOfView < speed)
        {
            cam.fieldOfView += 40 * Time.deltaTime;
            if (cam.fieldOfView > speed)
                cam.fieldOfView = speed;
        }
    }
}
