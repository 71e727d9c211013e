using System;
using UnityEngine;


namespace UnityStandardAssets.Utility
{
    /// <summary>
    /// Keeps the camera a fixed distance behind the target, easing its yaw and height toward the
    /// target's each frame.
    /// </summary>
    public class SmoothFollow : MonoBehaviour
    {

        [SerializeField] private Transform target;
        [SerializeField] private float rotationDamping;
        [SerializeField] private float heightDamping;
        [SerializeField] private float distance = 10.0f;
        [SerializeField] private float height = 5.0f;


        // Use this for initialization
        void Start() { }


        // Update is called once per frame
        void LateUpdate()
        {
            // Early out if we don't have a target
            if (!target)
                return;

            // Calculate the current rotation angles
            var wantedRotationAngle = target.eulerAngles.y;
            // Only yaw is followed; the target's pitch and roll never reach the camera.
            var wantedHeight = target.position.y + height;

            // Read from the camera's own last pose, so the damping carries over between frames.
            var currentRotationAngle = transform.eulerAngles.y;
            var currentHeight = transform.position.y;

            // Damp the rotation around the y-axis
            currentRotationAngle = Mathf.LerpAngle(currentRotationAngle,
                                                   wantedRotationAngle,
                                                   rotationDamping*Time.deltaTime);

            // Damp the height
            currentHeight = Mathf.Lerp(currentHeight, wantedHeight, heightDamping*Time.deltaTime);

            // Convert the angle into a rotation
            var currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

            // Set the position of the camera on the x-z plane to:
            // distance meters behind the target
            transform.position = target.position;
            // Placed on the damped yaw, not the target's, so the camera swings round behind the
            // car gradually.
            transform.position -= currentRotation*Vector3.forward*distance;

            // Set the height of the camera
            transform.position = new Vector3(transform.position.x, currentHeight, transform.position.z);

            // Always look at the target
            transform.LookAt(target);
        }
    }
}
