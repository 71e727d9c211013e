/*
 * Tests suspension and tuning through the garage menu built on a GT model. The suspension test
 * parents a body and two wheels under SuspensionSliders and moves the menu's sliders, checking
 * transforms and the CarName-prefixed PlayerPrefs keys. The tuning test sets CarTuning sliders,
 * applies them and checks the ApplyCustomizations statics and the restrictor warning. In both,
 * values saved or applied survive leaving the screen, and unsaved edits are reverted.
 */
using UnityEngine;
using Xunit;

/// <summary>Suspension and tuning, through the garage screen's handlers and sliders and the
/// model's SuspensionSliders and CarTuning.</summary>
public class TuningTests : JobTest
{
    [Fact]
    public void RideHeightLimitsCamberSaveKeepsAndLeavingRevertsTheRest()
    {
        Transform body = null, left = null, right = null;
        GameObject model = Garage.Model("GT", m =>
        {
            body = new GameObject("Body").transform;
            left = new GameObject("WheelL").transform;
            right = new GameObject("WheelR").transform;
            foreach (Transform t in new[] { body, left, right }) t.SetParent(m.transform, false);
            // The body starts at 0.3, so ride height is an offset from it: +0.1 gives 0.4 and -0.1
            // gives 0.2.
            body.localPosition = new Vector3(0, 0.3f, 0);
            SuspensionSliders s = m.AddComponent<SuspensionSliders>();
            s.CarName = "GT";
            s.Body = body;
            s.Wheels = new[] { left, right };
            // The opposite multipliers mirror the camber: 10 becomes 10° on the left wheel and
            // -10° on the right, read back as 350.
            s.CamberMultiplier = new[] { 1f, -1f };
            s.Min = -0.1f;
            s.Max = 0.1f;
        });
        CustomizerInitializer ui = Garage.Menu(model);
        ui.Camber.maxValue = 15;
        ui.InitializeSuspension();
        // The ride height slider's maximum follows SuspensionSliders.Max (0.1).
        Assert.Equal(0.1f, ui.RideHeight.maxValue);

        ui.Camber.value = 10;
        Assert.Equal(10f, left.localEulerAngles.z, 3);
        Assert.Equal(350f, right.localEulerAngles.z, 3);
        // At full height the camber is capped at 1.
        ui.RideHeight.value = 0.1f;
        Assert.Equal(0.4f, body.localPosition.y, 4);
        Assert.Equal(1f, left.localEulerAngles.z, 3);
        ui.SaveSuspension();
        // The saved camber is the capped 1, not the 10 the slider was set to.
        Assert.Equal(1f, PlayerPrefs.GetFloat("GTCamber"));
        Assert.Equal(0.1f, PlayerPrefs.GetFloat("GTRideHeight"));

        ui.RideHeight.value = -0.1f;
        Assert.Equal(0.2f, body.localPosition.y, 4);
        // Leaving without saving puts the body back at the saved 0.4 and clears Current.
        ui.DeInitializeSuspension();
        Assert.Equal(0.4f, body.localPosition.y, 4);
        Assert.Null(SuspensionSliders.Current);
    }

    [Fact]
    public void AppliedTuningReachesTheStaticsAndTheRestrictorWarningRevertDropsEdits()
    {
        GameObject model = Garage.Model("GT", m => m.AddComponent<CarTuning>().CarName = "GT");
        CustomizerInitializer ui = Garage.Menu(model);
        ui.NitroBias.minValue = 1;
        ui.NitroBias.maxValue = 5;
        GameObject warning = Garage.Panel("RestrictorWarning");
        new GameObject("Warnings").AddComponent<RestrictorWarning>().Warning = new[] { warning };

        ui.InitializeTuning();
        // The sliders open on these values before any edit.
        Assert.Equal(new[] { 0.5f, 0.5f, 3f, 0f }, new[] { ui.GearRatios.value, ui.SteerBias.value, ui.NitroBias.value, ui.RestrictorPlate.value });
        ui.GearRatios.value = 0.8f;
        ui.SteerBias.value = 0.3f;
        ui.NitroBias.value = 4f;
        ui.RestrictorPlate.value = 0.6f;
        StandIn.Step();
        // The warning stays hidden while the restrictor edit is unapplied.
        Assert.False(warning.activeSelf);
        ui.ApplyTuning();
        ui.DeInitializeTuning();
        StandIn.Step();
        Assert.Equal(0.6f, PlayerPrefs.GetFloat("GTRestrictorPlate"));
        Assert.Equal(new[] { 0.8f, 0.3f, 4f, 0.6f }, new[] { ApplyCustomizations.GearRatio, ApplyCustomizations.steerBias, ApplyCustomizations.NitroPower, ApplyCustomizations.RestrictorPlate });
        Assert.True(warning.activeSelf);

        // Edits that are reverted, or left without applying, are not kept.
        ui.InitializeTuning();
        ui.RestrictorPlate.value = 0f;
        StandIn.Step();
        // Revert restores the last applied restrictor value, 0.6.
        ui.RevertTuning();
        Assert.Equal(0.6f, ui.RestrictorPlate.value);
        ui.GearRatios.value = 0.2f;
        StandIn.Step();
        ui.DeInitializeTuning();
        // The unapplied 0.2 was dropped on leaving, so the static and the pref still hold the
        // applied 0.8.
        Assert.Equal(0.8f, ApplyCustomizations.GearRatio);
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("GTGearRatio"));
    }
}
