/*
 * These tests drive a damageable player car through physics steps to check collision damage,
 * wrecking, the return to a garage, repairs, flipping upright and recovery onto a road. Wall puts
 * a 10 m wide box collider across the car's path on +z. Throttle holds the controller's right
 * trigger, so the car accelerates into the wall. StandIn.RunUntil advances the world until its
 * condition holds and returns whether it did within the given limit. WreckScreen registers the
 * wrecked-canvas prefab as a resource and adds the WreckCam camera, and the wreck tests check that
 * the camera takes over.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Damage from collisions, the wreck and the way back to the garage, and the repairs.</summary>
public class DamageTests : JobTest
{
    static void Wall(float z)
    {
        GameObject wall = new GameObject("Wall");
        // The wall is 10 m wide, 2 m high and 1 m deep. It is centred 1 m up so that it stands on
        // the ground at the given z.
        wall.AddComponent<BoxCollider>().size = new Vector3(10f, 2f, 1f);
        wall.transform.position = new Vector3(0f, 1f, z);
    }

    static void Throttle()
    {
        // Controller input is switched on so that the TriggerRight axis at 1 is read as full
        // throttle.
        ButtonSelector.ControllerEnabled = true;
        StandIn.SetAxis("TriggerRight", 1f);
    }

    /// <summary>The wreck's slow-motion view (WreckCam) and the screen that the wreck loads.</summary>
    static Camera WreckScreen()
    {
        Camera wreckCam = new GameObject("WreckCam").AddComponent<Camera>();
        wreckCam.gameObject.AddComponent<WreckCam>().layerMask = TestWorld.GroundMask;
        // The prefab's Wrecked canvas and Blackout image start hidden, so a test can see the
        // canvas being shown.
        StandIn.AddResource("Wrecked Canvas", StandIn.Prefab("Wrecked Canvas", root =>
        {
            WreckedEffect effect = root.AddComponent<WreckedEffect>();
            effect.canvas = TestWorld.Child(root, "Wrecked");
            effect.canvas.SetActive(false);
            TestWorld.Child(root, "Blackout").AddComponent<Image>().enabled = false;
        }));
        return wreckCam;
    }

    [Fact]
    public void AHardHitDamagesTheFrontItStruck()
    {
        CarDamage car = TestWorld.SpawnDamageable(Vector3.zero);
        Transform body = car.transform.Find("Body/Body");
        Mesh panel = body.Find("Front").GetComponent<MeshFilter>().sharedMesh;
        Wall(60f);
        Throttle();
        // Starting from rest, the car drives at a wall 60 m ahead, and the test waits for the
        // first loss of front health below 500.
        Assert.True(StandIn.RunUntil(() => car.frontHealth < 500f, 600));
        StandIn.RunSeconds(0.5f);
        // Half a second later the front is at 400–450. Total health equals 2,000 plus the front,
        // and the four other zones still hold 500 each.
        Assert.InRange(car.frontHealth, 400f, 450f);
        Assert.Equal(2000f + car.frontHealth, car.currentHealth);
        Assert.Equal(500f * 4, car.backHealth + car.leftHealth + car.rightHealth + car.topHealth);
        // The impact pushes the front panel's vertex 4 back, tilts the hood hinge by a few degrees
        // and swaps the windscreen for its broken glass.
        Assert.InRange(panel.vertices[4].z, -0.13f, -0.1f);
        Assert.InRange(body.Find("HoodHinge").localEulerAngles.x, 350f, 358f);
        Assert.False(body.Find("Windscreen/Glass Pane").gameObject.activeSelf);
        Assert.True(body.Find("Windscreen/Broken Glass").gameObject.activeSelf);
        // The hit emits 30 sparks and 50 wreck chunks, but the car is not wrecked.
        Assert.Equal(30, car.sparkSystem.GetComponent<ParticleSystem>().particleCount);
        Assert.Equal(50, car.wreckedChunks.GetComponent<ParticleSystem>().particleCount);
        Assert.False(car.isWrecked);
    }

    [Fact]
    public void PastTheLimitTheCarIsWreckedAndTheGameGoesBackToTheNearestGarage()
    {
        // The car comes out of the last drive badly damaged at the front.
        PlayerPrefs.SetFloat("Health", 100f);
        PlayerPrefs.SetFloat("Front Health", 60f);
        TestWorld.Daylight(600f);
        GameObject menu = TestWorld.PauseMenu().gameObject;
        Camera wreckCam = WreckScreen();
        CarDamage car = TestWorld.SpawnDamageable(Vector3.zero);
        // The garages stand 200 m ahead and 300 m behind. A wreck at the 60 m wall is about 140 m
        // from the first and 360 m from the second, so the first becomes the spawn point.
        EnterGarage near = TestWorld.Garage(new Vector3(0f, 0f, 200f));
        TestWorld.Garage(new Vector3(0f, 0f, -300f));
        // With the saved front health of 60, the windscreen is already broken at spawn.
        Assert.True(car.transform.Find("Body/Body/Windscreen/Broken Glass").gameObject.activeSelf);
        Wall(60f);
        Throttle();

        // Past 20 m/s the loose hood flies off; then the wall.
        HoodAnimation hood = car.GetComponentInChildren<HoodAnimation>();
        Assert.True(StandIn.RunUntil(() => hood.isDamaged, 600));
        // The loose hood comes off while the car is doing 20–22 m/s, before it reaches the wall.
        Assert.InRange(car.GetComponent<Rigidbody>().velocity.z, 20f, 22f);
        Assert.True(StandIn.RunUntil(() => car.isWrecked, 600));
        // One frame after the wreck, the WreckCam is current at a quarter time scale, the pause
        // menu and car physics are off, and the garage spawn, the In Garage and Wrecked flags and
        // the clock are saved.
        StandIn.Step();
        Assert.Equal(25f, car.currentHealth);
        Assert.Same(wreckCam, CameraManager.current);
        Assert.Equal(0.25f, Time.timeScale);
        Assert.False(menu.activeSelf);
        Assert.False(car.GetComponent<CarPhysics>().Enabled);
        Assert.Equal(near.spawnLocation.position, ArrayPrefs.GetVector3("SpawnPosition"));
        Assert.True(ArrayPrefs.GetBool("In Garage") && ArrayPrefs.GetBool("Wrecked"));
        Assert.Equal(612f, PlayerPrefs.GetFloat("Time"));

        // Two seconds of slow motion, the wrecked screen at six seconds, the garage at twelve.
        StandIn.RunSeconds(2.1f);
        Assert.Equal(1f, Time.timeScale);
        GameObject canvas = GameObject.Find("Wrecked Canvas(Clone)").transform.Find("Wrecked").gameObject;
        Assert.True(StandIn.RunUntil(() => canvas.activeSelf, 600));
        // The return to the garage shows up as the Menu scene becoming active.
        Assert.True(StandIn.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 600));
    }

    [Fact]
    public void AWreckIsWreckedOnceUntilItIsRepaired()
    {
        PlayerPrefs.SetFloat("Health", 100f);
        PlayerPrefs.SetFloat("Front Health", 60f);
        TestWorld.PauseMenu();
        WreckScreen();
        CarDamage car = TestWorld.SpawnDamageable(Vector3.zero);
        TestWorld.Garage(new Vector3(0f, 0f, 200f));
        Rigidbody body = car.GetComponent<Rigidbody>();
        Wall(60f);
        Throttle();
        Assert.True(StandIn.RunUntil(() => car.isWrecked, 600));

        // Driven into the wall again, harder: still one wreck and one wrecked screen.
        body.position = new Vector3(0f, body.position.y, 50f);
        body.velocity = new Vector3(0f, 0f, 30f);
        StandIn.RunSeconds(3f);
        // There is still only one Wrecked Canvas clone, so the second hit did not run the wreck
        // sequence again.
        Assert.Single(GameObjectExtension.FindGameObjects("Wrecked Canvas(Clone)"));

        car.Repair();
        Assert.False(car.isWrecked);
    }

    [Fact]
    public void ASpikeStripBlowsTheTyresAndTheRepairShopMendsEverything()
    {
        PlayerPrefs.SetFloat("Health", 1000f);
        PlayerPrefs.SetFloat("Front Health", 100f);
        // Nitro 9 gives a positive nitroLimit. Setting the nitro to 0 below empties the tank so
        // the repair shop's refill can be seen.
        ApplyCustomizations.Nitro = 9f;
        CarDamage car = TestWorld.SpawnDamageable(Vector3.zero);
        HoodAnimation hood = car.GetComponentInChildren<HoodAnimation>();
        CarPhysics physics = car.GetComponent<CarPhysics>();
        float grip = physics.MaxGrip, brake = physics.maxBrakeForce;
        GameObject strip = new GameObject("SpikeStrip");
        // A thin trigger strip lies across the path 20 m ahead, and the car crosses it before
        // reaching the repair shop at 120 m.
        strip.transform.position = new Vector3(0f, 0.05f, 20f);
        BoxCollider spikes = strip.AddComponent<BoxCollider>();
        spikes.isTrigger = true;
        spikes.size = new Vector3(10f, 0.1f, 0.5f);
        strip.AddComponent<SpikeStrips>();

        TestWorld.RepairShop(new Vector3(0f, 0f, 120f));
        Image flash = GameObject.Find("WhiteFlashUI").GetComponent<Image>();
        PlayerController.SetNitro(0f);

        Throttle();
        Assert.True(StandIn.RunUntil(() => car.TiresBlown, 600));
        // Blown tyres cut grip to 0.4 and brake force to 2, and four BlownSparks clones appear,
        // with no flash yet.
        Assert.Equal(0.4f, physics.MaxGrip);
        Assert.Equal(2f, physics.maxBrakeForce);
        Assert.Equal(4, Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name == "BlownSparks(Clone)"));
        Assert.False(flash.enabled);
        // With health at 1,000 and front health at 100, the hood flies off on the way. The shop
        // then sets health back to 2,500 and the front to 500.
        Assert.True(StandIn.RunUntil(() => hood.isDamaged, 600));
        Assert.True(StandIn.RunUntil(() => car.currentHealth == 2500f, 600));
        Assert.Equal(500f, car.frontHealth);
        Assert.False(car.TiresBlown);
        // The repair also returns grip and brake to their values at spawn, refills nitro to its
        // limit and turns on the white flash.
        Assert.Equal(grip, physics.MaxGrip);
        Assert.Equal(brake, physics.maxBrakeForce);
        Assert.True(PlayerController.nitroLimit > 0f);
        Assert.Equal(PlayerController.nitroLimit, PlayerController.GetNitro());
        Assert.True(flash.enabled);
        // One frame later the spark clones are gone and the hood is no longer damaged.
        StandIn.Step();
        Assert.Equal(0, Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name == "BlownSparks(Clone)"));
        Assert.False(hood.isDamaged);
    }

    [Fact]
    public void FlipUprightRollsAnOverturnedCarBackOntoItsWheels()
    {
        CarPhysics car = TestWorld.SpawnPlayer(Vector3.zero);
        // The car is rolled 180° onto its roof, 1.2 m up. Within three seconds it must be grounded
        // with its up vector within 0.99 of vertical.
        car.transform.SetPositionAndRotation(new Vector3(0f, 1.2f, 0f), Quaternion.Euler(0f, 0f, 180f));
        StandIn.RunSeconds(3f);
        Assert.True(car.isGrounded);
        Assert.InRange(car.transform.up.y, 0.99f, 1f);
    }

    [Fact]
    public void RecoverPutsTheCarOnTheNearestRoadFacingItsTraffic()
    {
        // The car starts at (45, 0, 5) facing +x. The waypoint at (50, 0, 0) is about 7.1 m away,
        // against 25.5 m for (50, 0, 30) and 145 m for (-100, 0, 0), so it is the one chosen.
        CarPhysics car = TestWorld.SpawnPlayer(new Vector3(45f, 0f, 5f), 90f);
        City.Waypoint(new Vector3(-100f, 0f, 0f));
        WaypointTraffic ahead = City.Waypoint(new Vector3(50f, 0f, 30f));
        // The chosen waypoint's next waypoint lies on +z, so the recovered car faces +z, sits
        // exactly on the waypoint and has no velocity.
        WaypointTraffic near = City.Waypoint(new Vector3(50f, 0f, 0f), true, ahead);
        GameObject recover = TestWorld.Child(GameObject.Find("Canvas"), "Recover");
        // The Recover button's click is wired to RecoverVehicle.Recover, so Ui.Click goes through
        // the UI path.
        recover.AddComponent<Button>().onClick.AddListener(recover.AddComponent<RecoverVehicle>().Recover);
        StandIn.Step();
        Ui.Click(recover);
        Assert.Equal(near.transform.position, car.transform.position);
        Assert.Equal(Vector3.forward, car.transform.forward);
        Assert.Equal(Vector3.zero, car.GetComponent<Rigidbody>().velocity);
    }

    [Fact]
    public void RecoverOntoTheFirstWaypointFacesAlongItsRoad()
    {
        // The car is about 5.4 m from the waypoint at the origin, whose next waypoint lies at (50,
        // 0, 0). Recovery puts the car on the origin facing +x, along that road.
        CarPhysics car = TestWorld.SpawnPlayer(new Vector3(2f, 0f, 5f), 0f);
        WaypointTraffic first = City.Waypoint(Vector3.zero);
        first.nextWaypoints.Add(City.Waypoint(new Vector3(50f, 0f, 0f)));
        StandIn.Step();
        car.RecoverVehicle();
        Assert.Equal(Vector3.zero, car.transform.position);
        Assert.True(car.transform.forward == Vector3.right);
    }
}
