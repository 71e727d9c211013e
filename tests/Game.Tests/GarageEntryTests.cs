/*
 * Tests the garage entrance prompt in the open world, with the player's car 20 m up +z from a
 * garage at the origin and turned to face it. The first test drives the car in until the prompt
 * enables, then clicks it and checks the handover: pause menu and player control off, the car
 * kinematic at the garage's start point, the garage camera current, spawn, flag and time saved,
 * then the Menu scene. The second puts a wanted car inside range and checks that the prompt stays
 * off and a click does nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The garage entrance's prompt in the open world, and the drive into the garage.</summary>
public class GarageEntryTests : JobTest
{
    readonly CarPhysics car;
    readonly EnterGarage garage;
    readonly Button prompt;
    readonly Text label;

    /// <summary>The player's car 20 m in front of a garage entrance, facing it.</summary>
    public GarageEntryTests()
    {
        // The 500 given here is the time the entry test expects saved under "Time".
        TestWorld.Daylight(500f);
        TestWorld.PauseMenu();
        car = TestWorld.SpawnPlayer(new Vector3(0f, 0f, 20f), 180f);
        garage = TestWorld.Garage(Vector3.zero);
        prompt = GameObject.Find("Garage Entry Button").GetComponent<Button>();
        label = GameObject.Find("Garage Entry Text").GetComponent<Text>();
        StandIn.Step();
    }

    [Fact]
    public void WithinFifteenMetresThePromptTakesTheCarIntoTheGarage()
    {
        Assert.False(prompt.enabled);
        ButtonSelector.ControllerEnabled = true;
        StandIn.SetAxis("TriggerRight", 1f);
        // The prompt must enable with the car between 14 and 15 m from the entrance as it closes
        // in from 20 m.
        Assert.True(StandIn.RunUntil(() => prompt.enabled, 600));
        Assert.InRange(car.transform.position.z, 14f, 15f);
        Assert.Equal("Enter Garage", label.text);
        StandIn.SetAxis("TriggerRight", 0f);

        Ui.Click(prompt.gameObject);
        Assert.False(PauseMenuHandler.pauseMenuHandler.gameObject.activeSelf);
        Assert.False(PlayerController.Instance.enabled);
        Assert.True(car.attachedRigidbody.isKinematic);
        Assert.Same(garage.camera, CameraManager.current);
        Assert.Equal(garage.PlayerStartLocation.position, car.transform.position);
        Assert.Equal(garage.spawnLocation.position, ArrayPrefs.GetVector3("SpawnPosition"));
        Assert.True(ArrayPrefs.GetBool("In Garage"));
        Assert.Equal(500f, PlayerPrefs.GetFloat("Time"));
        float start = Time.time;
        // The Menu scene must become active 4 to 4.1 s after the click.
        Assert.True(StandIn.RunUntil(() => SceneManager.GetActiveScene().name == "Menu", 600));
        Assert.InRange(Time.time - start, 4f, 4.1f);
    }

    [Fact]
    public void WhileWantedThePromptRefusesEntry()
    {
        // Moved well inside 15 m, so only the wanted state can keep the prompt off.
        car.transform.position = new Vector3(0f, 0f, 10f);
        TestWorld.Wanted(car);
        StandIn.RunSeconds(1f);
        Assert.False(prompt.enabled);
        Assert.Equal("Lose the Cops", label.text);
        Ui.Click(prompt.gameObject);
        StandIn.RunSeconds(5f);
        Assert.NotEqual("Menu", SceneManager.GetActiveScene().name);
        Assert.False(ArrayPrefs.GetBool("In Garage"));
    }
}
