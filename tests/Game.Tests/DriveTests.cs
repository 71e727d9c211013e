using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Driving the player car from a gamepad or the on-screen controls, through
/// PlayerController into CarPhysics, with the gearbox and the HUD texts.</summary>
public class DriveTests : JobTest
{
    static string Hud(string name) { return GameObjectExtension.Find(name).GetComponent<Text>().text; }
    /// <summary>
    /// Magnitude of the rigidbody's velocity in metres per second, so it is positive whether the
    /// car goes forward or in reverse.
    /// </summary>
    static float Speed(CarPhysics car) { return car.attachedRigidbody.velocity.magnitude; }

    /// <summary>The player's car with a gamepad connected (SettingsManager sets this when it sees one).</summary>
    static CarPhysics Gamepad(bool manual = false)
    {
        // The gearbox mode is set before the car is spawned; the default false gives the automatic
        // gearbox the other tests rely on.
        CarPhysics.SetPlayerManual(manual);
        CarPhysics car = TestWorld.SpawnPlayer(Vector3.zero);
        ButtonSelector.ControllerEnabled = true;
        return car;
    }

    /// <summary>
    /// perMetre converts metres per second into the shown unit (1 m/s is 2.2369 mph or 3.6 km/h),
    /// and digits is the fixed width the speed text is expected to have: at 20 m/s the HUD should
    /// read about 045 in MPH, 072 in KPH and 0020 in M/S.
    /// </summary>
    [Theory]
    [InlineData(CarPhysics.Unit.MilesPerHour, 2.2369363f, "MPH", 3)]
    [InlineData(CarPhysics.Unit.KilometersPerHour, 3.6f, "KPH", 3)]
    [InlineData(CarPhysics.Unit.MetersPerSecond, 1f, "M/S", 4)]
    public void ThrottleDrivesForwardShiftingUpWithTheHudFollowing(CarPhysics.Unit unit, float perMetre, string unitText, int digits)
    {
        PlayerController.DisplayUnits = unit;
        CarPhysics car = Gamepad();
        // Before any throttle the automatic gearbox shows neutral.
        Assert.Equal("N", Hud("GearText"));
        StandIn.SetAxis("TriggerRight", 1f);
        // Four seconds of full throttle: the car must stay grounded, run straight along +z with
        // under 1 cm of sideways drift, and have shifted up into a gear from 2 to 6.
        StandIn.RunSeconds(4f);
        Assert.True(car.isGrounded);
        Assert.InRange(car.transform.position.z, 10f, 100f);
        Assert.InRange(Mathf.Abs(car.transform.position.x), 0f, 0.01f);
        Assert.InRange(car.currentGear, 2, 6);
        Assert.Equal(car.currentGear.ToString(), Hud("GearText"));
        Assert.Equal(unitText, Hud("UnitText"));
        Assert.Equal(digits, Hud("SpeedText").Length);
        // int.Parse needs the speed text to be digits only; the ±1 allows for rounding of the
        // converted speed.
        Assert.InRange(int.Parse(Hud("SpeedText")), Speed(car) * perMetre - 1f, Speed(car) * perMetre + 1f);
    }

    [Fact]
    public void SteeringTurnsTheCar()
    {
        CarPhysics car = Gamepad();
        StandIn.SetAxis("TriggerRight", 1f);
        StandIn.SetAxis("Steer", 1f);
        // A positive Steer axis must turn the car right: after one second it has moved to positive
        // x and yawed 10 to 90 degrees.
        StandIn.RunSeconds(1f);
        Assert.InRange(car.transform.position.z, 0.5f, 10f);
        Assert.InRange(car.transform.position.x, 0.01f, 10f);
        Assert.InRange(car.transform.eulerAngles.y, 10f, 90f);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void BrakeAndHandbrakeSlowTheCar(bool handbrake)
    {
        CarPhysics car = Gamepad();
        StandIn.SetAxis("TriggerRight", 1f);
        StandIn.RunSeconds(3f);
        StandIn.SetAxis("TriggerRight", 0f);
        // The coasting speed is taken after half a second off the throttle, so the check measures
        // the brake and not the engine; one second of braking must then remove at least 4 m/s.
        StandIn.RunSeconds(0.5f);
        float coasting = Speed(car);
        // The handbrake comes from a key, the foot brake from the left trigger axis.
        if (handbrake) StandIn.SetKey(PlayerController.Handbrake, true);
        else StandIn.SetAxis("TriggerLeft", 1f);
        StandIn.RunSeconds(1f);
        Assert.InRange(Speed(car), 0f, coasting - 4f);
        // The brake lights go on with the foot brake only.
        Assert.Equal(!handbrake, car.brakeLight.activeSelf);
    }

    [Fact]
    public void BrakeHeldAtAStandstillReverses()
    {
        CarPhysics car = Gamepad();
        // Brake held from a standstill in neutral: within two seconds the gear reads R, the
        // reverse light is on and the car has backed 1 to 50 m along -z.
        StandIn.SetAxis("TriggerLeft", 1f);
        StandIn.RunSeconds(2f);
        Assert.Equal("R", Hud("GearText"));
        Assert.True(car.reverseLight.activeSelf);
        Assert.InRange(car.transform.position.z, -50f, -1f);
    }

    [Fact]
    public void ManualGearboxShiftsOnlyOnShift()
    {
        CarPhysics car = Gamepad(manual: true);
        StandIn.SetAxis("TriggerRight", 1f);
        // With the manual gearbox the throttle alone leaves the car in neutral and exactly at
        // rest.
        StandIn.RunSeconds(1f);
        Assert.Equal("N", Hud("GearText"));
        Assert.Equal(0f, Speed(car));

        // Holding the shift stick shifts once.
        StandIn.SetAxis(PlayerController.Shift, 1f);
        // Four seconds of a held shift must leave gear 1, not higher: one shift per press however
        // long it is held.
        StandIn.RunSeconds(4f);
        Assert.Equal("1", Hud("GearText"));
        Assert.InRange(car.transform.position.z, 5f, 100f);
        StandIn.SetAxis(PlayerController.Shift, 0f);
        // One frame released makes the next push a fresh press, which shifts to 2 within half a
        // second.
        StandIn.Step();
        StandIn.SetAxis(PlayerController.Shift, 1f);
        StandIn.RunSeconds(0.5f);
        Assert.Equal("2", Hud("GearText"));
    }

    // ---- the on-screen controls ----

    static readonly string[] Buttons = { "Gas", "Brake", "Nitro", "Handbrake", "ShiftUp", "ShiftDown", "Left", "Right" };

    /// <summary>The overlay of a control type under the HUD, its buttons in a row along the bottom
    /// of the screen (the steering wheel left of them).</summary>
    internal static GameObject Overlay(PlayerController.Controls controls)
    {
        // Any control type other than touch and accelerometer falls to the wheel overlay and
        // WheelControls.
        string name = controls == PlayerController.Controls.touch ? "Touch Input" : controls == PlayerController.Controls.accelerometer ? "Tilt Input" : "Wheel Input";
        System.Type type = controls == PlayerController.Controls.touch ? typeof(TouchControls) : controls == PlayerController.Controls.accelerometer ? typeof(TiltControls) : typeof(WheelControls);
        GameObject overlay = GameObjectExtension.Find(name);
        // Inactive while the component is added and its fields filled; this helper never activates
        // it, and the test expects the selected control type to have it active one frame later.
        overlay.SetActive(false);
        Component controlsComponent = overlay.AddComponent(type);
        for (int i = 0; i < Buttons.Length; i++)
        {
            // GetField finds a public field by name; names the control type does not declare are
            // skipped, so each type gets only its own buttons.
            var field = type.GetField(Buttons[i]);
            if (field == null) continue;
            GameObject button = new GameObject(Buttons[i], typeof(RectTransform), typeof(Image));
            button.transform.SetParent(overlay.transform, false);
            // Button i sits at x = 600 + 120 i along y 100: Gas (index 0) at 600, Right (index 7)
            // at 1440.
            button.transform.position = new Vector3(600f + 120f * i, 100f, 0f);
            field.SetValue(controlsComponent, button);
        }
        if (controlsComponent is WheelControls wheel)
        {
            wheel.Wheel = (RectTransform)new GameObject("Wheel", typeof(RectTransform)).transform;
            wheel.Wheel.SetParent(overlay.transform, false);
            wheel.Wheel.position = new Vector3(200f, 100f, 0f);
        }
        PlayerController.ControlType = controls;
        return overlay;
    }

    /// <summary>
    /// GameObject.Find only finds active objects, so this is called after the overlay has been
    /// switched on.
    /// </summary>
    static Touch TouchOn(string button)
    {
        return new Touch { position = GameObject.Find(button).transform.position };
    }

    [Theory]
    [InlineData(PlayerController.Controls.touch)]
    [InlineData(PlayerController.Controls.accelerometer)]
    [InlineData(PlayerController.Controls.steeringWheel)]
    public void OnScreenControlsDriveAndSteer(PlayerController.Controls controls)
    {
        CarPhysics car = TestWorld.SpawnPlayer(Vector3.zero);
        GameObject overlay = Overlay(controls);
        StandIn.Step();
        Assert.True(overlay.activeSelf);
        if (controls == PlayerController.Controls.touch)
            StandIn.SetTouches(TouchOn("Gas"), TouchOn("Right"));
        else if (controls == PlayerController.Controls.steeringWheel)
            StandIn.SetTouches(TouchOn("Gas"), new Touch { position = new Vector2(200f + 0.05f * Screen.width, 100f) });
        else
        {
            StandIn.SetTouches(TouchOn("Gas"));
            // The device rolled 30 degrees to the right.
            StandIn.SetAcceleration(new Vector3(0.5f, -0.866f, 0f));
        }
        // Every control type must give the same result as the gamepad steering test: forward
        // motion, a turn to the right and a 10 to 90 degree yaw.
        StandIn.RunSeconds(1f);
        Assert.InRange(car.transform.position.z, 0.5f, 10f);
        Assert.InRange(car.transform.position.x, 0.01f, 10f);
        Assert.InRange(car.transform.eulerAngles.y, 10f, 90f);
    }

    [Fact]
    public void OnScreenShiftButtonShiftsTheManualGearbox()
    {
        CarPhysics.SetPlayerManual(true);
        CarPhysics car = TestWorld.SpawnPlayer(Vector3.zero);
        Overlay(PlayerController.Controls.touch);
        StandIn.Step();
        // Gas and ShiftUp are held together for two seconds, yet only one shift to gear 1 is
        // expected, and the car must have moved 2 to 100 m.
        StandIn.SetTouches(TouchOn("Gas"), TouchOn("ShiftUp"));
        StandIn.RunSeconds(2f);
        Assert.Equal(1, car.DisplayGear);
        Assert.InRange(car.transform.position.z, 2f, 100f);
    }
}
