using UnityEngine;
using Xunit;

/// <summary>J18: driving the player car from a gamepad or the on-screen controls, through
/// PlayerController into CarPhysics, with the gearbox and the HUD texts.</summary>
public class DriveTests : JobTest
{
    [Fact]
    public void ThrottleDrivesTheCarForward()
    {
        CarPhysics car = TestWorld.SpawnPlayer(Vector3.zero);
        // A connected gamepad (SettingsManager sets this when it sees one): its triggers drive.
        ButtonSelector.ControllerEnabled = true;
        StandIn.SetAxis("TriggerRight", 1f);
        StandIn.RunSeconds(3f);
        Assert.True(car.isGrounded);
        Assert.InRange(car.transform.position.z, 10f, 100f);
        Assert.InRange(Mathf.Abs(car.transform.position.x), 0f, 0.01f);
    }
}
