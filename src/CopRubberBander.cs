using UnityEngine;

/// <summary>
/// Catch-up for a pursuing cop (added by ChaseAI). The further the cop is from its target, the more
/// torque and grip it gets: up to MaxForce, plus the torque the target has over the cop, so a cop
/// left behind by a stronger car can close in again. Disabled, it puts the car's own torque and
/// grip back (CarPhysics.RecalculateValues measures the car without it).
/// </summary>
public class CopRubberBander : MonoBehaviour
{
    // No help within NearDistance, full help from FarDistance (cops give up at 250).
    private const float NearDistance = 30f;
    private const float FarDistance = 200f;
    private const float MaxForce = 3f;
    private const float MaxGrip = 0.1f;

    private ChaseAI ai;
    private CarPhysics car;
    private float baseTorque;

    void Awake()
    {
        ai = GetComponent<ChaseAI>();
        car = GetComponent<CarPhysics>();
    }

    void OnEnable()
    {
        if (car)
            baseTorque = car.MaxTorque;
    }

    void OnDisable()
    {
        if (car)
        {
            car.MaxTorque = baseTorque;
            car.RecalculateGrip();
        }
    }

    void FixedUpdate()
    {
        if (!car)
            return;
        CarPhysics target = ai ? ai.Target : null;
        float help = 0f;
        float gain = 0f;
        if (target)
        {
            help = Mathf.InverseLerp(NearDistance, FarDistance, ai.distanceToTarget);
            gain = Mathf.Max(0f, target.MaxTorque - baseTorque);
        }
        car.MaxTorque = baseTorque + help * (MaxForce + gain);
        // Like RaceAI's gripAdd: on top of MaxGrip, which blown tyres may have lowered.
        car.SetGripDontChange(car.MaxGrip + help * MaxGrip);
    }
}
