/*
 * Hides this object while its car is airborne. Awake walks up the parents to the first CarPhysics.
 * While that car is grounded, Update keeps the object at its original local position with zero
 * local rotation; otherwise it moves the object far from the car.
 */
using UnityEngine;


public class GroundLights : MonoBehaviour
{
    private CarPhysics cp;
    private Transform pos;
    private Vector3 defaultPos;
    private GameObject me;

    /// <summary>
    /// Local offset that moves the object far from the car instead of disabling it.
    /// </summary>
    private Vector3 OffPosition = new Vector3(1000, -1000, 1000);


    private void Awake()
    {
        Transform parent = transform;
        // Checks this object first, then each ancestor; at the root it stops with cp null, and
        // Update then only resets rotation.
        while (true)
        {

            cp = parent.GetComponent<CarPhysics>();
            if (cp == null)
            {
                if (parent.parent == null)
                {
                    break;
                }
                else
                {
                    parent = parent.parent;
                }
            }
            else
            {
                break;
            }
        }


        pos = transform;
        defaultPos = pos.localPosition;
    }

    private void Update()
    {
        pos.localEulerAngles = Vector3.zero;
        if (cp)
        {
            if (cp.isGrounded)
            {
                pos.localPosition = defaultPos;
            }
            else
            {
                pos.localPosition = OffPosition;
            }
        }
    }
}
