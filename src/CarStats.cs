using UnityEngine;

/// <summary>
/// Rates a car on the scale of the race ranks (RaceInitializer: 155 for race 0 rising by 5 a race
/// to 605; RacerProperties tunes AI racers up to a rank, 600 being the top) and turns the rating
/// into the car's tier, which events and the showroom compare with.
/// </summary>
public static class CarStats
{
    // A car at RacerProperties' caps (torque 17, top gear 290, shift 0.02, grip 1.4, brakes 15)
    // rates about 600; torque 10 with a 160 mph top gear about 300; torque 6 with 120 about 190.
    private const float AccelerationWeight = 500f;
    private const float GripWeight = 50f;
    private const float BrakeWeight = 1.5f;

    /// <summary>
    /// Top speed in mph, plus AccelerationWeight over the 0-60 mph time (the garage's estimate, with
    /// its shift penalty), plus a little for grip and brakes above a stock car's 1 and 6.
    /// </summary>
    public static int CalculatePower(CarPhysics car)
    {
        float topSpeed = 0f;
        if (car.Gears != null && car.Gears.Length > 0)
            topSpeed = CarPhysics.CalculateTopSpeed(car.MaxTorque, car.gearRatio, car.Gears, car.GearMultiplier);

        // As UpgradeInitializer.CalculateBars: each gear that shifts below 60 mph costs two shifts.
        float torque = CarPhysics.CalculateTorqueMultiplier(car.MaxTorque, 30f, car.gearRatio, car.driveType);
        float zeroToSixty = (1f + 0.04f / Mathf.Max(car.MaxGrip, 0.1f)) * 26.8224f / Mathf.Max(torque, 0.01f);
        if (car.Gears != null)
        {
            for (int i = 0; i < car.Gears.Length; i++)
            {
                if (CarPhysics.CalculateShiftSpeeds(car.Gears[i].upshiftSpeed, car.gearRatio, car.GearMultiplier) < 60f)
                    zeroToSixty += 2f * car.shiftDelay;
            }
        }

        float handling = GripWeight * (car.MaxGrip - 1f) + BrakeWeight * (car.maxBrakeForce - 6f);
        return Mathf.RoundToInt(topSpeed + AccelerationWeight / zeroToSixty + handling);
    }

    /// <summary>
    /// Race N has rank 155 + 5N and tier t holds races 20t-30 to 20t-11 (RaceProgression.GetTier), so
    /// the tiers are bands of 100: up to 200 is tier 1, 201 to 300 tier 2, … above 500 tier 5.
    /// </summary>
    public static int CalculateTier(CarPhysics car)
    {
        return Mathf.Clamp(Mathf.CeilToInt((CalculatePower(car) - 100) / 100f), 1, 5);
    }
}
