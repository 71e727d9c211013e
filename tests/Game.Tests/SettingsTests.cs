/*
 * Tests that build each settings handler (QualitySlider, AudioSlider, SettingsManager) and the
 * objects that read its settings, then call its methods. Each test checks the saved PlayerPrefs or
 * ArrayPrefs keys and what those readers show. Handlers are usually added to an inactive
 * GameObject and their references set before activation, so Unity runs their Awake and OnEnable
 * with those references in place. StandIn.Step then runs the frames that startup code needs.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

/// <summary>The settings' handlers (SettingsManager, QualitySlider, AudioSlider) save their keys
/// and change what reads them.</summary>
public class SettingsTests : JobTest
{
    [Fact]
    public void TheQualitySliderAppliesItsPendingLevelToTheEffects()
    {
        // The camera is built inactive so the blur has its shader before its startup runs.
        GameObject view = new GameObject("Primary Camera");
        view.SetActive(false);
        view.AddComponent<CameraManager>();
        RadialBlur blur = view.AddComponent<RadialBlur>();
        blur.shader = Shader.Find("RadialBlur");
        view.SetActive(true);
        GameObject menu = new GameObject("Quality");
        menu.SetActive(false);
        QualitySlider quality = menu.AddComponent<QualitySlider>();
        Text label = quality.qualityText = new GameObject("Label").AddComponent<Text>();
        menu.SetActive(true);
        StandIn.Step();
        // The slider starts at "High".
        Assert.Equal("High", label.text);

        // Three decreases from High reach Very Low, which saves 0 but sets engine level 1.
        for (int i = 0; i < 3; i++) quality.Decrease();
        quality.Apply();
        Assert.Equal("Very Low", label.text);
        Assert.Equal((0, 1), (PlayerPrefs.GetInt("Quality Level"), QualitySettings.GetQualityLevel()));
        // At the lowest level, blob shadows are the only effect left on.
        Assert.Equal((true, false, false, false, false, false), (BlobShadow.Enabled, GarageShadows.Enabled, blur.enabled, Flare.enabled, CustomHalo.useMultiplier, SkidMarks.Enabled));

        // A decrease below Very Low wraps around to Ultra, which saves 4 and sets engine level 4.
        quality.Decrease();
        quality.Apply();
        Assert.Equal("Ultra", label.text);
        Assert.Equal((4, 4), (PlayerPrefs.GetInt("Quality Level"), QualitySettings.GetQualityLevel()));
        // Ultra turns every listed effect on. The garage check here reads HD rather than Enabled.
        Assert.Equal((false, true, true, true, true, true), (BlobShadow.Enabled, GarageShadows.HD, blur.enabled, Flare.enabled, CustomHalo.useMultiplier, SkidMarks.Enabled));
        // The global "_CarCube" texture must be the realtime reflection cube, 128 pixels wide at
        // Ultra.
        RenderTexture cube = (RenderTexture)Shader.GetGlobalTexture("_CarCube");
        Assert.Same(RealtimeReflection.CubeMap, cube);
        Assert.Equal(128, cube.width);

        // A choice not applied is forgotten.
        quality.Increase();
        // Revert discards the unapplied increase, so the label stays "Ultra".
        quality.Revert();
        Assert.Equal("Ultra", label.text);
    }

    /// <summary>
    /// isMasterVolume is set while the row is inactive so the slider's startup sees the right
    /// choice. The Slider is then read back from the same row.
    /// </summary>
    static Slider Volume(bool master)
    {
        GameObject row = new GameObject(master ? "Master" : "Music");
        row.SetActive(false);
        row.AddComponent<AudioSlider>().isMasterVolume = master;
        row.SetActive(true);
        return row.GetComponent<Slider>();
    }

    static float Level(AudioMixer mixer, string name)
    {
        // The assert makes the test fail if the mixer does not expose the parameter.
        Assert.True(mixer.GetFloat(name, out float value));
        return value;
    }

    [Fact]
    public void TheVolumeSlidersSetTheMixersAndUnmutingRestoresTheSavedVolume()
    {
        // The audio manager is set up before the mixers are loaded and the sliders built.
        TestWorld.Audio(new GameObject("AudioManager"));
        AudioMixer gameplay = Resources.Load<AudioMixer>("Gameplay"), music = Resources.Load<AudioMixer>("Music");
        Slider master = Volume(true), song = Volume(false);
        StandIn.Step();

        master.value = 0.5f;
        song.value = 0f;
        // A master value of 0.5 gives -25 on the gameplay mixer. A music value of 0 gives -1000.
        Assert.Equal((-25f, -1000f), (Level(gameplay, "Gameplay Volume"), Level(music, "Music Volume")));
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("Master Volume"));
        // Muting sets gameplay to -1000. Unmuting restores -25 from the saved 0.5.
        AudioManager.Mute = true;
        Assert.Equal(-1000f, Level(gameplay, "Gameplay Volume"));
        AudioManager.Mute = false;
        Assert.Equal(-25f, Level(gameplay, "Gameplay Volume"));
    }

    /// <summary>
    /// This checks activeSelf, so a hidden parent does not change the result.
    /// </summary>
    static bool Shown(string name) { return GameObjectExtension.Find(name).activeSelf; }

    [Fact]
    public void TheControlCameraUnitAndGearboxHandlersSaveAndShowOnThePlayersCar()
    {
        // Saved control 0 is tilt, which the handler applies at startup.
        PlayerPrefs.SetInt("Control", 0);
        CarPhysics car = TestWorld.SpawnPlayer(Vector3.zero);
        ToggleViews toggle = TestWorld.Views(car.gameObject);
        GameObject menu = new GameObject("Settings");
        menu.SetActive(false);
        SettingsManager settings = menu.AddComponent<SettingsManager>();
        settings.ControlText = Garage.Label("Control");
        settings.CameraText = Garage.Label("Camera");
        settings.UnitText = Garage.Label("Units");
        settings.TransmissionText = Garage.Label("Transmission");
        // The ShiftUp button is expected to show only with manual transmission.
        settings.Transmission = new[] { TestWorld.Child(GameObject.Find("Canvas"), "ShiftUp") };
        // Highlights are indexed by control mode: 0 is tilt, 1 is touch and 2 is wheel.
        settings.Highlights = new[] { new GameObject("Tilt"), new GameObject("Touch"), new GameObject("Wheel") };
        menu.SetActive(true);
        StandIn.Step(2);

        // The saved tilt control is applied at the start.
        Assert.Equal("Tilt", settings.ControlText.text);
        Assert.Equal((false, true, false), (Shown("Touch Input"), Shown("Tilt Input"), Shown("Wheel Input")));
        settings.SetControlMode(1);
        StandIn.Step();
        Assert.Equal((1, "Touch", true), (PlayerPrefs.GetInt("Control"), settings.ControlText.text, settings.Highlights[1].activeSelf));
        Assert.Equal((true, false, false), (Shown("Touch Input"), Shown("Tilt Input"), Shown("Wheel Input")));
        // Toggling from touch (mode 1) moves to the steering wheel (mode 2), saving 2 and
        // switching the shown input.
        settings.ToggleControlMode(settings.ControlText);
        StandIn.Step();
        Assert.Equal((2, PlayerController.Controls.steeringWheel), (PlayerPrefs.GetInt("Control"), PlayerController.ControlType));
        Assert.Equal((false, false, true), (Shown("Touch Input"), Shown("Tilt Input"), Shown("Wheel Input")));

        // The camera starts at "Far". Toggling it saves 1 and shows "Near", which activates both
        // close views with only the forward camera enabled.
        Assert.Equal("Far", settings.CameraText.text);
        settings.ToggleCamera(settings.CameraText);
        StandIn.Step();
        Assert.Equal((1, "Near"), (PlayerPrefs.GetInt("Camera"), settings.CameraText.text));
        Assert.Equal((false, true, true), (toggle.FarForward.activeSelf, toggle.CloseForward.activeSelf, toggle.CloseReverse.activeSelf));
        Assert.Equal((true, false), (toggle.CloseForward.GetComponentInChildren<Camera>().enabled, toggle.CloseReverse.GetComponentInChildren<Camera>().enabled));

        settings.ToggleUnits();
        StandIn.Step();
        // Switching to metric also changes the speed unit label to "KPH".
        Assert.Equal((true, "Metric", "KPH"), (ArrayPrefs.GetBool("Metric"), settings.UnitText.text, GameObject.Find("UnitText").GetComponent<Text>().text));

        Assert.False(car.ManualTransmission);
        settings.ToggleManual();
        // Toggling manual saves the key, shows the shift button and sets the player's car to
        // manual transmission.
        Assert.Equal((true, "Manual", true, true), (ArrayPrefs.GetBool("Manual"), settings.TransmissionText.text, settings.Transmission[0].activeSelf, car.ManualTransmission));
    }

    [Fact]
    public void HorizonTiltRollsTheDrivingViewWithTheDeviceUntilTurnedOff()
    {
        PlayerPrefs.SetInt("Control", 0);
        TestWorld.SpawnPlayer(Vector3.zero);
        DriveTests.Overlay(PlayerController.Controls.accelerometer);
        SettingsManager settings = new GameObject("Settings").AddComponent<SettingsManager>();
        Transform view = new GameObject("ActionCamera").AddComponent<ActionCamera>().transform;
        // The device rolled 30 degrees to the right: the view rolls right with it.
        StandIn.SetAcceleration(new Vector3(0.5f, -0.866f, 0f));
        StandIn.RunSeconds(3f);
        // A 30 degree roll has a sine of 0.5, so view.up.x settles near 0.5. After horizon tilt is
        // turned off it returns to about 0.
        Assert.InRange(view.up.x, 0.49f, 0.5f);
        settings.ToggleHorizonTilt();
        StandIn.RunSeconds(3f);
        Assert.InRange(view.up.x, -0.01f, 0.01f);
    }
}
