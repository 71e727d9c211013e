using UnityEngine;
using Xunit;

/// <summary>J37: the cheats, through ShowCheatWindow's button handlers.</summary>
public class CheatTests : JobTest
{
    [Fact]
    public void TheSequenceOpensTheWindowWhoseButtonsGiveMoneyCarsAndProgress()
    {
        new GameObject("Stats").AddComponent<StatsManager>();
        GameObject window = new GameObject("Cheats");
        window.SetActive(false);
        ShowCheatWindow cheats = new GameObject("Secret").AddComponent<ShowCheatWindow>();
        cheats.cheatWindow = window;
        StandIn.Step();

        // Twenty alternating presses, then a wrong one: the count starts over.
        for (int i = 0; i < 20; i++) cheats.Increment(i % 2 == 1);
        cheats.Increment(true);
        for (int i = 0; i < 20; i++) cheats.Increment(i % 2 == 1);
        Assert.False(window.activeSelf);
        cheats.Increment(false);
        Assert.True(window.activeSelf);

        cheats.UnlockAllThings();
        Assert.Equal(StatsManager.DefaultMoney + 10000000, PlayerPrefs.GetInt("Money"));
        Assert.True(ArrayPrefs.GetBool("OwnsCar0") && ArrayPrefs.GetBool("OwnsCar99"));
        cheats.SetRace30();
        Assert.Equal(30, RaceProgression.GetProgress());
    }
}
