/*
 * Follows the object tagged Player with a rig of child cameras. FixedUpdate finds the target
 * lazily, estimates its speed in miles per hour from CarPhysics or from the distance moved per
 * physics step, and sets canUpdate. LateUpdate moves the rig onto a pivot kept at the target's
 * centre of mass. It eases the rig's rotation toward the pivot's clamped pitch, its yaw and the
 * device roll, widens the field of view with speed, and pulls each camera in front of any obstacle
 * a raycast finds. ForceSetRotation snaps the rig at once and clears canUpdate, so LateUpdate
 * waits for the next FixedUpdate.
 */
using UnityEngine;

public class ActionCamera : MonoBehaviour
{
	#region Holders
	/// <summary>
	/// Per child camera, in the order GetComponentsInChildren returns them: the ray length for the
	/// obstacle test, and the local position restored when nothing is hit.
	/// </summary>
	private float [] cameraDistance;
	private Vector3 [] originalCamPos;
	#endregion

	//Layers for the camera to collide with.
	public LayerMask CollisionLayers;
	private Transform target;
	private Rigidbody rb;

	/// <summary>
	/// Pivot parented to the target; the rig copies its position and reads its angles.
	/// </summary>
	private Transform TrackPos;

	private Camera [] cameraObject;
	private Transform [] cameraTransform;

    private CarPhysics car;

    private Transform m_transform; // camera transform
	
	private Vector3 position = Vector3.zero;
	private Vector3 lastPositon = Vector3.zero;
    
    private float speed;
    private float lastSpeed;


    Vector3 pos;
	Vector3 lPos;

    /// <summary>
    /// Set by FixedUpdate and cleared by ForceSetRotation; LateUpdate does nothing while it is
    /// false.
    /// </summary>
    private bool canUpdate = true;

    // With horizon tilt on and tilt steering in use, the view rolls with the device (a roll to the
    // right gives a negative z) so the horizon on screen stays level with the real one.
    static float Roll
    {
        get { return SettingsManager.HorizonTilt && PlayerController.ControlType == PlayerController.Controls.accelerometer && !ButtonSelector.ControllerEnabled ? -TiltControls.TiltAngle : 0; }
    }
    void SetTarget ()
    {
        car = target.GetComponent <CarPhysics>();

		if(car)
		{
			rb = car.attachedRigidbody;
		}
		else
		{
			rb = target.GetComponent <Rigidbody>();
		}

		cameraObject = GetComponentsInChildren <Camera>(true);

		cameraTransform = new Transform[ cameraObject.Length ];
		cameraDistance = new float[ cameraObject.Length ];
		originalCamPos = new Vector3[ cameraObject.Length ];

		if(!TrackPos)
		{
			TrackPos = new GameObject().transform;
		}

		TrackPos.parent = target;

		TrackPos.localPosition = rb.centerOfMass;
		TrackPos.localEulerAngles = Vector3.zero;

		for(int i = 0; i < cameraTransform.Length; i ++)
		{
			cameraTransform[ i ] = cameraObject[ i ].transform;

			Vector3 dif = (cameraTransform[ i ].position - m_transform.position);
			dif.y = 0;
			// Horizontal distance plus a 0.3 margin: a camera 2 up and 4 behind the rig gets 4.3.
			cameraDistance[ i ] = dif.magnitude + 0.3f;
			originalCamPos[ i ] = cameraTransform[ i ].localPosition;
		}
    }

    bool Find ()
    {
        GameObject player = GameObject.FindWithTag("Player");

        if(player == null)
        {
            return false;
        }

        target = player.transform;

        // Must be set before SetTarget, which measures camera distances from it.
        m_transform = transform;
        
        SetTarget();

        return true;
    }

    void FixedUpdate ()
    {
		if(target == null)
		{
			if(!Find())return;
		}

        pos = target.position;

        if(!car)
        {
            speed = ((pos - lPos).magnitude / Time.deltaTime) * MathExtension.MetersPerSecondToMilesPerHour; // to miles an hour.
        }
        else
        {
            speed = car.GetSpeedFloat(CarPhysics.Unit.MilesPerHour);

            // For a kinematic car body the speed comes from the distance moved since the last
            // step, not from GetSpeedFloat.
            if(car.attachedRigidbody.isKinematic)
            {
                speed = ((pos - lPos).magnitude / Time.deltaTime) * MathExtension.MetersPerSecondToMilesPerHour; // to miles an hour.
            }
        }

		lPos = pos;

        canUpdate = true;
    }

    public void ForceSetRotation (Vector3 v)
    {
        speed = v.magnitude;
        
        if(speed > 0)
        {
            v   /= speed;

            speed = speed * MathExtension.MetersPerSecondToMilesPerHour;

            if(speed > 10005f)
            {
                TrackPos.forward = v;
            }
            else
            {
                TrackPos.forward = target.forward;
            }
        }
        
        // 0 mph gives 55 degrees, 175 mph gives 72.5, and 350 mph or more gives 90, since Lerp
        // clamps its fraction.
        float targetFOV = Mathf.Lerp(55, 90, speed/350);

        for(int i = 0; i < cameraObject.Length; i ++)
		{
			cameraObject[ i ].fieldOfView = targetFOV;
		}

        position = m_transform.position;
        
        Vector3 dir;
        
        if(!car)
        {
            dir = target.GetComponent <Rigidbody>().velocity;
        }
        else
        {
            dir = car.attachedRigidbody.velocity;
        }

        dir.Normalize();

        m_transform.position = TrackPos.position;


		//Camera Rotaion:
		float x = TrackPos.eulerAngles.x;

		// eulerAngles.x runs from 0 to 360; 350 becomes -10, then the clamp keeps pitch within
		// plus or minus 20.
		if(x > 180)
		{
			x -= 360;
		}

		x = Mathf.Clamp(x, -20, 20);

        Vector3 cameraRot = new Vector3(x, TrackPos.eulerAngles.y, Roll);
        m_transform.rotation = Quaternion.Euler(cameraRot);

        canUpdate = false;
    }
	
	void LateUpdate ()
	{
        if(!canUpdate)return;

        if(target == null)
		{
			if(!Find())return;
        }

		float targetFOV = Mathf.Lerp(55, 90, speed/350);

		for(int i = 0; i < cameraObject.Length; i ++)
		{
			cameraObject[ i ].fieldOfView = targetFOV;
		}

		position = m_transform.position;

		m_transform.position = TrackPos.position;

        if(speed < 10005f)
        {
            TrackPos.forward = target.forward;
        }

        lastPositon = position;

		// While paused the rig still follows the pivot, but rotation easing and obstacle checks
		// are skipped.
		if(Time.timeScale <= 0)return;

		//Camera Rotaion:
		float x = TrackPos.eulerAngles.x;

		if(x > 180)
		{
			x -= 360;
		}

		x = Mathf.Clamp(x, -20, 20);

		Vector3 cameraRot = new Vector3(x, TrackPos.eulerAngles.y, Roll);

		// Eases a fraction of the way each frame; at 60 fps that is about 0.04.
		m_transform.rotation = Quaternion.Lerp(m_transform.rotation,Quaternion.Euler(cameraRot),Time.deltaTime * 2.5f);

		
		for(int i = 0; i < cameraTransform.Length; i ++)
		{
			Transform selectedCameraTransform = cameraTransform[ i ];

			Vector3 desiredPosition = m_transform.TransformPoint(new Vector3(0 , selectedCameraTransform.localPosition.y, 0));           
			RaycastHit hit;
			
			// Casts from the rig's up axis at the camera's height toward its rest position; a hit
			// places the camera at the hit point moved 0.3 along the rig's forward.
			if(Physics.Raycast(desiredPosition, m_transform.TransformPoint(originalCamPos[ i ]) - desiredPosition, out hit, cameraDistance[ i ], CollisionLayers.value))
			{
				selectedCameraTransform.position = hit.point + (m_transform.forward * 0.3f);
			}
			else
			{
				selectedCameraTransform.localPosition = originalCamPos[ i ];
			}
		}
	}
}
