using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A timed run down the drag strip: the countdown, the quarter, half, three-quarter
/// and mile times, the results window, and a run abandoned by leaving the strip.</summary>
public class DragStripTests : JobTest
{
    const float Mile = 1609f;
    readonly DragStrip strip;
    readonly CarPhysics car;

    /// <summary>A strip along +z from the origin with one lane, its marks at each quarter mile, the
    /// start prompt, the timing window with its countdown, the results window and the abandon
    /// notice; the player's car at the start.</summary>
    public DragStripTests()
    {
        TestWorld.Ground(6000f);
        TestWorld.PauseMenu();
        car = TestWorld.SpawnPlayer(new Vector3(0f, 0f, -10f));
        GameObject canvas = GameObject.Find("Canvas");

        GameObject go = new GameObject("DragStrip");
        go.SetActive(false);
        strip = go.AddComponent<DragStrip>();
        strip.center = Box(go, "Strip", Mile / 2f, Mile + 100f);
        strip.Lanes = new[] { new DragStrip.Lane(TestWorld.Child(go, "Start").transform,
            Box(go, "Quarter", Mile / 4f), Box(go, "Half", Mile / 2f), Box(go, "ThreeQuarters", Mile * 3f / 4f), Box(go, "One", Mile)) };
        strip.button = TestWorld.Child(canvas, "Drag Strip Button");
        strip.button.AddComponent<Image>();
        strip.button.AddComponent<Button>();
        strip.DragStripWindow = TestWorld.Child(canvas, "Drag Strip Window");
        strip.TimeText = TestWorld.Child(strip.DragStripWindow, "Time").AddComponent<Text>();
        strip.StartTimer = Notice(strip.DragStripWindow, "Countdown");
        strip.DragStripWindow.SetActive(false);
        strip.EndRaceUI = TestWorld.Child(canvas, "Drag Strip Results");
        strip.quarterTime = TestWorld.Child(strip.EndRaceUI, "Quarter").AddComponent<Text>();
        strip.halfTime = TestWorld.Child(strip.EndRaceUI, "Half").AddComponent<Text>();
        strip.threeQuarterTime = TestWorld.Child(strip.EndRaceUI, "ThreeQuarters").AddComponent<Text>();
        strip.oneTime = TestWorld.Child(strip.EndRaceUI, "One").AddComponent<Text>();
        strip.EndRaceUI.SetActive(false);
        strip.Abandoned = Notice(canvas, "Abandoned");
        go.SetActive(true);
        StandIn.Step();
    }

    /// <summary>A box across the strip, 30 m wide, at a distance from the start.</summary>
    static BoxCollider Box(GameObject strip, string name, float z, float length = 4f)
    {
        BoxCollider box = TestWorld.Child(strip, name, new Vector3(0f, 0f, z)).AddComponent<BoxCollider>();
        box.size = new Vector3(30f, 10f, length);
        return box;
    }

    static AnimateText Notice(GameObject parent, string name)
    {
        GameObject go = TestWorld.Child(parent, name);
        go.AddComponent<Text>();
        return go.AddComponent<AnimateText>();
    }

    /// <summary>Starts the run in lane 0 with the throttle held, until Go: adds each text the
    /// countdown shows to the list and returns the seconds until Go.</summary>
    float Start(List<string> countdown)
    {
        ButtonSelector.ControllerEnabled = true;
        StandIn.SetAxis("TriggerRight", 1f);
        strip.StartPlayer(0);
        Text timer = strip.StartTimer.GetComponent<Text>();
        float start = Time.time;
        for (int i = 0; i < 600 && timer.text != "Go!"; i++)
        {
            StandIn.Step();
            if (timer.text != (countdown.Count > 0 ? countdown[countdown.Count - 1] : ""))
                countdown.Add(timer.text);
        }
        return Time.time - start;
    }

    static float Seconds(Text text)
    {
        string[] parts = text.text.Split(':');
        return int.Parse(parts[0]) * 60 + float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
    }

    [Fact]
    public void ARunTimesEachQuarterMileAndShowsTheResults()
    {
        var countdown = new List<string>();
        Assert.InRange(Start(countdown), 5f, 5.05f);
        Assert.Equal(new[] { "3", "2", "1", "Go!" }, countdown);
        // The handbrake held the car on the line against the throttle until Go.
        Assert.Equal(0f, car.transform.position.z, 2);
        float go = Time.time;
        Text[] splits = { strip.quarterTime, strip.halfTime, strip.threeQuarterTime, strip.oneTime };
        for (int i = 0; i < 4; i++)
        {
            Text split = splits[i];
            Assert.True(StandIn.RunUntil(() => split.text != "", 6000));
            Assert.InRange(car.transform.position.z, Mile * (i + 1) / 4f - 2f, Mile * (i + 1) / 4f + 2f);
            Assert.Equal(Time.time - go, Seconds(split), 1);
        }
        Assert.True(strip.EndRaceUI.activeSelf);
        Assert.False(PauseMenuHandler.pauseMenuHandler.gameObject.activeSelf);
        Assert.False(PlayerController.Instance.enabled);
    }

    [Fact]
    public void LeavingTheStripAbandonsTheRun()
    {
        Button prompt = strip.button.GetComponent<Button>();
        Assert.True(prompt.enabled);
        Start(new List<string>());
        // A swerve to the right, then straight on off the side of the strip.
        StandIn.SetAxis("Steer", 1f);
        StandIn.RunSeconds(0.5f);
        StandIn.SetAxis("Steer", 0f);
        Text notice = strip.Abandoned.GetComponent<Text>();
        Assert.True(StandIn.RunUntil(() => notice.text == "Abandoned Drag Strip", 1200));
        Assert.InRange(car.transform.position.x, 15f, 16f);
        Assert.Equal(-1, strip.ActiveLane);
        Assert.False(strip.DragStripWindow.activeSelf);
        Assert.True(PauseMenuHandler.pauseMenuHandler.gameObject.activeSelf);
        string time = strip.TimeText.text;
        StandIn.RunSeconds(1f);
        Assert.Equal(time, strip.TimeText.text);
        Assert.Equal("", strip.quarterTime.text);
        // Off the strip, the start prompt is off.
        Assert.False(prompt.enabled);
    }
}
