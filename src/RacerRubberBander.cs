using UnityEngine;

/// <summary>
/// Catch-up for an AI racer (added by RaceAI). From the racer's gap to the player it writes RaceAI's
/// forceAdd, brakeAdd and gripAdd, which RaceAI puts on top of the car's own torque, brakes and grip.
/// Behind the player the racer gets up to MaxForce more torque and firmer brakes and grip; ahead it
/// loses up to MaxSlow torque. RaceAI.Difficulty scales both: a harder racer pushes more when behind
/// and eases off less when ahead. Disabled, it takes its additions away.
/// </summary>
public class RacerRubberBander : MonoBehaviour
{
    // The gap in metres at which the full effect is reached; a gap of two waypoints or more is full.
    private const float FullGap = 150f;
    private const float MaxForce = 4f;
    private const float MaxSlow = 2f;
    private const float MaxBrake = 3f;
    private const float MaxGrip = 0.15f;
    // How fast the additions follow the gap, per second, so the torque does not jump.
    private const float Rate = 2f;

    private RaceAI ai;
    private RaceProgress progress;
    private CarPhysics car;

    void Awake()
    {
        ai = GetComponent<RaceAI>();
        progress = GetComponent<RaceProgress>();
        car = GetComponent<CarPhysics>();
    }

    void OnDisable()
    {
        if (ai)
        {
            ai.forceAdd = 0f;
            ai.brakeAdd = 0f;
            ai.gripAdd = 0f;
        }
    }

    void FixedUpdate()
    {
        if (!ai)
            return;
        float gap = Gap();
        float difficulty = Mathf.Clamp(ai.Difficulty, 0.5f, 2f);
        float force, brake = 0f, grip = 0f;
        if (gap > 0f)
        {
            force = gap * MaxForce * difficulty;
            brake = gap * MaxBrake * difficulty;
            grip = gap * MaxGrip * difficulty;
        }
        else
        {
            force = gap * MaxSlow / difficulty;
        }
        float step = Rate * Time.fixedDeltaTime;
        ai.forceAdd = Mathf.MoveTowards(ai.forceAdd, force, step);
        ai.brakeAdd = Mathf.MoveTowards(ai.brakeAdd, brake, step);
        ai.gripAdd = Mathf.MoveTowards(ai.gripAdd, grip, step * MaxGrip / MaxForce);
    }

    /// <summary>
    /// -1 (far ahead of the player) to 1 (far behind). 0 for the player's own car (RaceResults lets a
    /// RaceAI drive it after the finish), during the countdown and once either car has finished.
    /// </summary>
    float Gap()
    {
        RaceProgress player = RaceProgress.player;
        if (!player || !progress || player == progress || (car && car.OverrideHandbrake))
            return 0f;
        // RaceProgress holds finished cars at 32768 and above.
        if (player.progress >= 32768 || progress.progress >= 32768)
            return 0f;
        int waypoints = player.progress - progress.progress;
        bool behind = waypoints > 0 || (waypoints == 0 && player.waypointDistance < progress.waypointDistance);
        float amount = Mathf.Abs(waypoints) >= 2 ? 1f : Mathf.Clamp01((player.transform.position - transform.position).magnitude / FullGap);
        return behind ? amount : -amount;
    }
}
