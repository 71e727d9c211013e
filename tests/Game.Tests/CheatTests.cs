/*
 * These tests call ShowCheatWindow's handlers directly. They cover the alternating button sequence
 * that opens the cheat window, then the money, car, progress, lose-cops and repair cheats. Each
 * cheat is checked through the PlayerPrefs, ArrayPrefs, ChaseManager or CarDamage state it
 * changes. Cheats builds a handler whose window starts closed, and Chase spawns the player car
 * with its chase HUD plus cop clones targeting it. Frames are advanced with StandIn.Step or
 * RunSeconds wherever the effect appears only after Update or a timer.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The cheats, through ShowCheatWindow's button handlers.</summary>
public class CheatTests : JobTest
{
    [Fact]
    public void TheSequenceOpensTheWindowWhoseButtonsGiveMoneyCarsAndProgress()
    {
        new GameObject("Stats").AddComponent<StatsManager>();
        ShowCheatWindow cheats = Cheats();
        GameObject window = cheats.cheatWindow;
        StandIn.Step();

        // Twenty alternating presses, then a wrong one: the count starts over.
        for (int i = 0; i < 20; i++) cheats.Increment(i % 2 == 1);
        // The loop sends false, true, false, … and ends on true, so a second true in a row breaks
        // the alternation and resets the count.
        cheats.Increment(true);
        for (int i = 0; i < 20; i++) cheats.Increment(i % 2 == 1);
        // A fresh run of twenty correct presses is still one short, so the window stays shut.
        Assert.False(window.activeSelf);
        // The twenty-first press, false, continues the alternation and opens the window.
        cheats.Increment(false);
        Assert.True(window.activeSelf);

        cheats.UnlockAllThings();
        // The money cheat adds ten million on top of the default balance that StatsManager starts
        // from.
        Assert.Equal(StatsManager.DefaultMoney + 10000000, PlayerPrefs.GetInt("Money"));
        // Only the two ends of the car range, indices 0 and 99, are checked.
        Assert.True(ArrayPrefs.GetBool("OwnsCar0") && ArrayPrefs.GetBool("OwnsCar99"));
        cheats.SetRace30();
        Assert.Equal(30, RaceProgression.GetProgress());
    }

    /// <summary>The hidden button pair's handler and the closed cheat window.</summary>
    static ShowCheatWindow Cheats()
    {
        ShowCheatWindow cheats = new GameObject("Secret").AddComponent<ShowCheatWindow>();
        cheats.cheatWindow = new GameObject("Cheats");
        // The window starts inactive so that the test can see the sequence switch it on.
        cheats.cheatWindow.SetActive(false);
        return cheats;
    }

    /// <summary>The player's car with its chase HUD, and cops set on it, 30 m behind.</summary>
    static ChaseAI[] Chase(int count)
    {
        TestWorld.ChaseHud();
        GameObject prefab = TestWorld.PlayerCarPrefab();
        prefab.AddComponent<ChaseUI>();
        CarPhysics player = TestWorld.SpawnPlayer(Vector3.zero, 0, prefab);

        TestPolice.Radio();
        GameObject cop = TestWorld.PlayerCarPrefab("Cop");
        // The cop is a copy of the player prefab, reset to Untagged and stripped of its
        // PlayerController, which leaves ChaseAI to drive it.
        cop.tag = "Untagged";
        Object.DestroyImmediate(cop.GetComponent<PlayerController>());
        cop.AddComponent<ChaseAI>();
        return Enumerable.Range(0, count).Select(i =>
        {
            // Cops stand 30 m behind the player on z and 5 m apart on x. For two cops that is (0,
            // 0, -30) and (5, 0, -30).
            ChaseAI ai = Object.Instantiate(cop, new Vector3(5 * i, 0, -30), Quaternion.identity).GetComponent<ChaseAI>();
            ai.Target = player;
            return ai;
        }).ToArray();
    }

    [Fact]
    public void LosingTheCopsEndsTheChase()
    {
        ChaseAI[] cops = Chase(2);
        ShowCheatWindow cheats = Cheats();
        // Not wanted yet: nothing to lose.
        cheats.LoseCops();
        // After one second both cops still exist and pursue the player, so the LoseCops call made
        // before the chase started had no effect.
        StandIn.RunSeconds(1);
        Assert.All(cops, cop => Assert.NotNull(cop));
        Assert.True(ChaseManager.isPlayerWanted);
        Assert.Equal(2, ChaseManager.player.Pursuers.Count);

        // Now that the player is wanted, LoseCops destroys every pursuer. After one frame Unity's
        // overloaded == null reports each one as gone.
        cheats.LoseCops();
        StandIn.Step();
        Assert.All(cops, cop => Assert.True(cop == null));
        Assert.Empty(ChaseManager.player.Pursuers);
        // The wanted flag outlives the cops, and twelve seconds is enough for it to clear.
        StandIn.RunSeconds(12);
        Assert.False(ChaseManager.isPlayerWanted);
    }

    [Fact]
    public void RepairMendsTheBodyAndTyres()
    {
        // A car saved dented, with its tyres blown.
        PlayerPrefs.SetFloat("Health", 900);
        PlayerPrefs.SetFloat("Front Health", 100);
        ArrayPrefs.SetBool("Blown Tires", true);
        // On spawning, the car loads the saved damage: health 900 and blown tyres, which lower
        // MaxGrip.
        CarPhysics car = TestWorld.SpawnDamageable(Vector3.zero).GetComponent<CarPhysics>();
        float grip = car.MaxGrip;
        Assert.Equal(900, CarDamage.player.currentHealth);
        Assert.True(CarDamage.player.TiresBlown);

        // Repair sets health to 2,500 and front health to 500, and it clears the blown tyres, so
        // grip rises above the value read at spawn.
        Cheats().Repair();
        Assert.Equal(2500, CarDamage.player.currentHealth);
        Assert.Equal(500, CarDamage.player.frontHealth);
        Assert.False(CarDamage.player.TiresBlown);
        Assert.True(car.MaxGrip > grip);
        // The health meter shows it full.
        StandIn.Step();
        // One frame later the health meter's _Cutoff reads 0.125, to three decimals, which the
        // test takes as a full meter.
        Assert.Equal(0.125f, GraphicsManager.instance.HealthMeter.GetFloat("_Cutoff"), 3);
    }
}
