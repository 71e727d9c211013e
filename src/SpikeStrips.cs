/*
 * Blows the tires of any car whose collider touches the strip near the car's base.
 */
using UnityEngine;

public class SpikeStrips : MonoBehaviour
{

    private void OnTriggerEnter(Collider other)
    {
        CarDamage cd = other.GetComponentInParent<CarDamage>();
        if (cd == null) return;
        // Only contacts between -0.05 and 0.1 units of the car's local height count, measured at
        // the collider point closest to the strip.
        float localY = cd.transform.InverseTransformPoint(other.ClosestPointOnBounds(transform.position)).y;
        if (localY > 0.1f) return;
        if (localY < -0.05f) return;
        cd.BlowTires();
    }
}
