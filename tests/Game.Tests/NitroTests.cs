using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The nitro boost (PlayerController with NitroVisuals, NitroSounds, UINitro and the
/// meter) and its refill (RefillNitro, LaneDetector), on a car that ApplyCustomizations fitted.</summary>
public class NitroTests : JobTest
{
    CarPhysics car;
    NitroVisuals flame;
    Image overlay;

    /// <summary>The player's car with a nitro part of the given power (0: none) and a nitro exhaust,
    /// at x facing +z, its throttle held on a gamepad, with the HUD's nitro overlay.</summary>
    void Spawn(float nitroPart, float x = 0f)
    {
        ApplyCustomizations.Nitro = nitroPart;
        GameObject prefab = TestWorld.PlayerCarPrefab(more: root =>
        {
            GameObject exhaust = TestWorld.Child(root, "Exhaust", new Vector3(0f, 0.4f, -2.2f));
            NitroVisuals visuals = exhaust.AddComponent<NitroVisuals>();
            visuals.isPlayer = true;
            visuals.ground = TestWorld.GroundMask;
            visuals.particles = exhaust.AddComponent<ParticleSystem>();
            visuals.light = exhaust.AddComponent<Light>();
            visuals.flashEffect = TestWorld.Child(exhaust, "Flash");
            visuals.pivot = TestWorld.Child(exhaust, "Pivot").transform;
        });
        car = TestWorld.SpawnPlayer(new Vector3(x, 0f, 0f), 0f, prefab);
        flame = car.GetComponentInChildren<NitroVisuals>();
        overlay = TestWorld.Child(GameObject.Find("Canvas"), "NitroOverlay").AddComponent<Image>();
        overlay.gameObject.AddComponent<UINitro>();
        ButtonSelector.ControllerEnabled = true;
        StandIn.SetAxis("TriggerRight", 1f);
    }

    static void Boost(bool on) { StandIn.SetKey(PlayerController.Nitro, on); }
    static float Meter() { return GraphicsManager.instance.NitroMeter.GetFloat("_Cutoff"); }
    AudioSource Sustain() { return car.transform.Find("Nitro Sounds").GetComponents<AudioSource>()[1]; }

    [Fact]
    public void BoostRaisesTheDriveWhileHeldAndEmptiesTheMeter()
    {
        Spawn(nitroPart: 9f);
        float stock = car.MaxTorque;
        StandIn.RunSeconds(0.5f);
        Assert.Equal(0.125f, Meter());
        float v0 = car.attachedRigidbody.velocity.z;
        StandIn.RunSeconds(0.3f);
        float plain = car.attachedRigidbody.velocity.z - v0;

        Boost(true);
        float boostStart = Time.time;
        StandIn.RunSeconds(0.3f);
        float boosted = car.attachedRigidbody.velocity.z - v0 - plain;
        Assert.Equal(stock + 9f, car.MaxTorque);
        Assert.True(boosted > plain * 1.3f, "boosted " + boosted + " plain " + plain);
        Assert.True(flame.Enabled && flame.light.enabled && flame.particles.emission.enabled && flame.flashEffect.activeSelf);
        Assert.True(Sustain().volume > 0f);
        Assert.True(overlay.color.a > 0.5f);
        Assert.InRange(PlayerController.GetNitro(), 4.5f, 4.8f);

        // A full tank is five seconds of boost, a little more with the refill at speed; then the
        // boost stops though held.
        Assert.True(StandIn.RunUntil(() => !PlayerController.Instance.NitroActive));
        Assert.InRange(Time.time - boostStart, 5f, 6f);
        Assert.Equal(stock, car.MaxTorque);
        Assert.InRange(Meter(), 0.85f, 0.875f);
        Boost(false);
        StandIn.RunSeconds(0.5f);
        Assert.False(flame.Enabled || flame.light.enabled || flame.particles.emission.enabled || flame.flashEffect.activeSelf);
        Assert.Equal(0f, Sustain().volume);
        Assert.Equal(0f, overlay.color.a);
    }

    [Fact]
    public void ACarWithoutANitroPartHasNoBoost()
    {
        Spawn(nitroPart: 0f);
        float stock = car.MaxTorque;
        Boost(true);
        StandIn.RunSeconds(1f);
        Assert.False(PlayerController.Instance.NitroActive);
        Assert.Equal(stock, car.MaxTorque);
        Assert.False(flame.Enabled);
        Assert.Equal(0f, PlayerController.GetNitro());
    }

    /// <summary>A two-lane road along z: traffic drives +z at x = 2 and -z at x = -2.</summary>
    static void Road()
    {
        TestPolice.Road(new Vector3(2f, 0f, -100f), new Vector3(2f, 0f, 1500f), 1600f, 20f);
        TestPolice.Road(new Vector3(-2f, 0f, 1500f), new Vector3(-2f, 0f, -100f), 1600f, 20f);
        new GameObject("LaneDetector").AddComponent<LaneDetector>();
    }

    /// <summary>After a boost has emptied the tank (at about 140 mph), one more second: in one's own
    /// lane the speed refills a little, the oncoming lane a third a second (1 over the nitro
    /// power), a handbrake drift more.</summary>
    [Theory]
    [InlineData(2f, false, 0.05f, 0.1f)]
    [InlineData(-2f, false, 0.3f, 0.34f)]
    [InlineData(2f, true, 0.3f, 2f)]
    public void DriftingAndTheOncomingLaneRefillTheMeter(float lane, bool drift, float min, float max)
    {
        Road();
        Spawn(nitroPart: 9f, x: lane);
        Boost(true);
        Assert.True(StandIn.RunUntil(() => PlayerController.GetNitro() <= 0f));
        Boost(false);
        if (drift)
        {
            StandIn.SetKey(PlayerController.Handbrake, true);
            StandIn.SetAxis("Steer", 1f);
        }
        float before = PlayerController.GetNitro();
        StandIn.RunSeconds(1f);
        Assert.InRange(PlayerController.GetNitro() - before, min, max);
    }
}
