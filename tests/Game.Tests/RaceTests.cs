/*
 * Tests that take the player from the open world into race 29 through its UI buttons and advance
 * time with StandIn.Step and StandIn.RunSeconds. They cover the start prompt and its refusals, the
 * countdown, the racers, laps, wrong-way warnings, time trials, rewards, returning to free roam,
 * and quitting. Most tests begin with StartRace, which builds the world and race scene, brings the
 * player close and presses both start buttons. Finish then passes every waypoint in order to end
 * the race. Cars are indexed with the player at 0 and the racers from 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Starting an event, the race, its results, abandoning it.</summary>
public class RaceTests : JobTest
{
    /// <summary>
    /// The race number serves as the progression value and names the loaded scenes, which are
    /// "Race29" and "Race29Part2".
    /// </summary>
    const int Race = 29;
    /// <summary>
    /// Both helpers look objects up by name, so every name passed in must match an object in the
    /// built scene or race UI.
    /// </summary>
    static Text Text(string name) { return GameObjectExtension.Find(name).GetComponent<Text>(); }
    static void Click(string name) { Ui.Click(GameObjectExtension.Find(name)); }

    /// <summary>The open world with the frontier event Race 29 (tier 2, as the player's car) 20 m
    /// ahead, the player driven up to it and the race started.</summary>
    static void StartRace(Races.Setup setup, int unlocked = Race)
    {
        // With the default, race 29 is the frontier. The time-trial theory passes 40 so the race
        // counts as a replay.
        PlayerPrefs.SetInt(RaceProgression.Progress, unlocked);
        // A replaced setup gives the event Setup 1 and any other gives -1. The lap test sets
        // Replaced to get setup 1.
        Races.World(Race, 20f, 2, split: true).Setup = setup.Replaced ? 1 : -1;
        Races.Scene(Race, setup);
        // The first test shows the prompt stays disabled until the player is moved to this spot.
        CarPhysics.Player.transform.position = new Vector3(0f, 0.5f, 8f);
        // Two frames let the prompt become enabled before it is clicked.
        StandIn.Step(2);
        // The Start button pauses time and shows the initializer button, and the initializer
        // button loads the race scenes. Clicking them in the other order would find the second
        // button hidden.
        Click("Start Event Button");
        Click("Event Initializer Button");
        // Ten frames give both additive scene loads time to finish, as the first test checks.
        StandIn.Step(10);
    }

    [Fact]
    public void NearAnUnlockedEventStartLoadsItsRaceScenes()
    {
        PlayerPrefs.SetInt(RaceProgression.Progress, Race);
        StartEvent e = Races.World(Race, 20f, 2, split: true);
        Races.Scene(Race, new Races.Setup());
        List<string> loaded = new List<string>();
        // The handler is added before any click so it records every scene name in load order.
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
        Button prompt = GameObjectExtension.Find("Start Event Button").GetComponent<Button>();
        StandIn.Step(2);
        // The player has not moved yet, so the prompt is still out of reach.
        Assert.False(prompt.enabled);
        CarPhysics.Player.transform.position = new Vector3(0f, 0.5f, 8f);
        StandIn.Step(2);
        Assert.True(prompt.enabled);
        Assert.Equal("Harbour Sprint", Text("Start Event Status").text);

        Click("Start Event Button");
        // Pressing Start pauses the game until the initializer is pressed.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(GameObjectExtension.Find("Event Initializer Button").activeSelf);
        Click("Event Initializer Button");
        StandIn.Step(10);
        Assert.Equal(new[] { "Race29", "Race29Part2" }, loaded);
        // Time scale returns to 1 once the race scenes are in.
        Assert.Equal(1f, Time.timeScale);
        Assert.True(StartEventManager.isInEvent);
        // The chosen race number is saved under the "Race" key.
        Assert.Equal(Race, PlayerPrefs.GetInt("Race"));
        Assert.NotNull(RaceInitializer.instance);
        // The event's marker is hidden during its race.
        Assert.False(e.gameObject.activeSelf);
    }

    [Fact]
    public void AnEventOfAnotherTierIsRefused()
    {
        PlayerPrefs.SetInt(RaceProgression.Progress, Race);
        // The event is tier 3 while the player's car is tier 2, so the refusal text names both
        // tiers.
        Races.World(Race, 8f, 3);
        StandIn.Step(2);
        Click("Start Event Button");
        Assert.False(GameObjectExtension.Find("Event Initializer Button").activeSelf);
        Assert.True(Text("Cannot Start Text").enabled);
        Assert.Equal("You have a tier 2 car. You need a tier 3 vehicle to participate in this event.", Text("Cannot Start Text").text);
    }

    [Fact]
    public void StartIsRefusedWhileWanted()
    {
        PlayerPrefs.SetInt(RaceProgression.Progress, Race);
        Races.World(Race, 8f, 2);
        // Being wanted changes the status text and keeps the start canvas closed after the click.
        TestWorld.Wanted(CarPhysics.Player);
        StandIn.Step(2);
        Assert.Equal("Lose The Cops", Text("Start Event Status").text);
        Click("Start Event Button");
        Assert.False(GameObjectExtension.Find("Start Event Canvas").activeSelf);
    }

    [Fact]
    public void CountdownReleasesTheCarsAndTheRacersRaisedToTheRankDriveTheRoute()
    {
        StartRace(new Races.Setup());
        RaceInitializer race = RaceInitializer.instance;
        // The player plus two racers make three cars.
        Assert.Equal(3, race.cars.Count);
        // Race 29's rank is 300; the racer's car rates lower as built.
        Assert.InRange(CarStats.CalculatePower(race.racerProperties[0].Prefab.GetComponent<CarPhysics>()), 0, 250);
        for (int i = 1; i < race.cars.Count; i++)
        {
            Assert.InRange(CarStats.CalculatePower(race.cars[i]), 300, 305);
            // Car i is paired with racerProperties[i - 1] because car 0 is the player.
            Assert.Same(race.racerProperties[i - 1].RacerColor, race.cars[i].body.GetComponent<MeshRenderer>().sharedMaterial);
        }
        // Vince's avatar marks his car on screen.
        OpponentAvatar avatar = Object.FindObjectOfType<OpponentAvatar>();
        Assert.Same(race.cars[1].transform, avatar.target);
        Assert.Equal("Vince", avatar.GetComponentInChildren<Text>().text);
        // At 2.5 s the countdown shows "1" with every handbrake held. By 3.5 s it shows "GO" and
        // releases them.
        StandIn.RunSeconds(2.5f);
        // The avatar has moved away from its off-screen x.
        Assert.NotEqual(OpponentAvatar.offScreen.x, avatar.GetComponent<RectTransform>().anchoredPosition.x);
        Assert.Equal("1", Text("CountdownAnim").text);
        Assert.True(race.cars.TrueForAll(c => c.OverrideHandbrake));
        StandIn.RunSeconds(1f);
        Assert.Equal("GO", Text("CountdownAnim").text);
        Assert.True(race.FinishedCountdown);
        Assert.True(race.cars.TrueForAll(c => !c.OverrideHandbrake));
        // After six more seconds each racer has passed some waypoints but not all of them, so
        // progress is between 2 and Waypoints - 1.
        StandIn.RunSeconds(6f);
        for (int i = 1; i < race.cars.Count; i++)
            Assert.InRange(race.cars[i].GetComponent<RaceProgress>().progress, 2, Races.Waypoints - 1);
        // The player has not moved off the line: the racers, far ahead, ease off.
        Assert.Equal("3rd", Text("Position").text);
        // A forceAdd below -1 is how racers far ahead of the player are slowed.
        for (int i = 1; i < race.cars.Count; i++)
            Assert.True(race.cars[i].GetComponent<RaceAI>().forceAdd < -1f);
    }

    [Theory]
    [InlineData(RaceInitializer.animationType.Countdown)]
    [InlineData(RaceInitializer.animationType.DriveBy)]
    public void SkippingTheIntroCutsItShort(RaceInitializer.animationType intro)
    {
        // With Flight 20 the intro is still running after 5 s, so the skip happens mid-intro.
        StartRace(new Races.Setup { Intro = intro, Flight = 20 });
        RaceInitializer race = RaceInitializer.instance;
        StandIn.RunSeconds(5f);
        Assert.False(race.FinishedCountdown);
        Assert.True(PauseMenuHandler.CutsceneCanvas.activeSelf);
        Click("Skip");
        Assert.False(PauseMenuHandler.CutsceneCanvas.activeSelf);
        // The countdown (3 s) runs at once after a camera flight; a drive-by ends there.
        StandIn.RunSeconds(intro == RaceInitializer.animationType.Countdown ? 3.2f : 0.1f);
        Assert.True(race.FinishedCountdown);
        // After a skip no car may stay held or kinematic.
        Assert.True(race.cars.TrueForAll(c => !c.OverrideHandbrake && !c.attachedRigidbody.isKinematic));
        // The intro camera and car animation objects must be gone once the intro is skipped.
        Assert.Null(Object.FindObjectOfType<PreRaceSimpleCamera>());
        Assert.Null(Object.FindObjectOfType<CarAnimation>());
        // The player's view is back.
        Assert.Equal("FarForward", CameraManager.current.name);
    }

    [Fact]
    public void LapsPositionAndWrongWayFollowThePlayer()
    {
        // The event picks the replacer's setup 1: two laps with two racers.
        StartRace(new Races.Setup { Laps = 2, Replaced = true });
        // The replaced setup keeps the player plus two racers.
        Assert.Equal(3, RaceInitializer.instance.cars.Count);
        // 3.5 s is enough to reach "GO".
        StandIn.RunSeconds(3.5f);
        Assert.Equal("1/2", Text("LapNum").text);
        // Passing every waypoint once leaves the lap at 1/2. The lap only changes to 2/2 when
        // waypoint 0 is passed again.
        for (int k = 0; k < Races.Waypoints; k++)
            Races.Pass(k);
        Assert.Equal("1/2", Text("LapNum").text);
        Races.Pass(0);
        Assert.Equal("2/2", Text("LapNum").text);
        Assert.Equal("1st", Text("Position").text);
        // The racers, now a lap behind, are pushed harder.
        StandIn.RunSeconds(1f);
        // cars[1] and cars[2] are the two racers, now given a forceAdd above 1.
        for (int i = 1; i < 3; i++)
            Assert.True(RaceInitializer.instance.cars[i].GetComponent<RaceAI>().forceAdd > 1f);

        Transform car = CarPhysics.PlayerTransform;
        // After a 180 degree turn the warning is still hidden at 0.8 s and shown by 1.3 s. It
        // clears within one frame of turning back.
        car.Rotate(0f, 180f, 0f);
        StandIn.RunSeconds(0.8f);
        Assert.False(Text("Wrong Way").enabled);
        StandIn.RunSeconds(0.5f);
        Assert.True(Text("Wrong Way").enabled);
        car.Rotate(0f, 180f, 0f);
        StandIn.Step();
        Assert.False(Text("Wrong Way").enabled);
    }

    /// <summary>The player drives the whole route (past every waypoint in turn).</summary>
    static void Finish()
    {
        // This passes waypoints 0 up to Waypoints - 1 in order, which is enough to end a one-lap
        // race and show its result.
        for (int k = 0; k < Races.Waypoints; k++)
            Races.Pass(k);
    }

    /// <summary>A time trial at the frontier (29 unlocked) or replayed (40 unlocked): within the
    /// target counts as a win, which advances only the frontier.</summary>
    [Theory]
    [InlineData(60f, Race, "Success", Race + 1)]
    [InlineData(60f, 40, "Success", 40)]
    [InlineData(0.2f, Race, "Fail", Race)]
    public void ATimeTrialComparesWithItsTargetTime(float target, int unlocked, string result, int progress)
    {
        // With Racers = 0, only the player's car is built. A 60 s target gives Success and a 0.2 s
        // target gives Fail. Progress moves from 29 to 30 only when race 29 is the frontier, and
        // stays at 40 on a replay.
        StartRace(new Races.Setup { Racers = 0, TargetTime = target }, unlocked);
        Assert.Single(RaceInitializer.instance.cars);
        StandIn.RunSeconds(3.5f);
        Finish();
        Assert.Equal(result, Text("Place").text);
        Assert.Equal(progress, RaceProgression.GetProgress());
    }

    [Fact]
    public void WinningPaysPlaceMoneyReputationAndProgressThenContinueReturnsToFreeRoam()
    {
        StartRace(new Races.Setup());
        RaceInitializer race = RaceInitializer.instance;
        StandIn.RunSeconds(3.5f);
        Finish();
        // Index 0 holds the rewards for first place.
        int earnings = race.RaceRewards[0], reputation = race.Reputation[0];
        Assert.Equal("1st", Text("Place").text);
        // Earnings are shown with "$" and thousands separators, so 12500 displays as "$12,500".
        Assert.Equal("$" + earnings.ToString("N0"), Text("Earnings").text);
        Assert.Equal(StatsManager.DefaultMoney + earnings, StatsManager.manager.GetTotalMoney());
        Assert.Equal(reputation, StatsManager.GetReputation());
        Assert.Equal(Race + 1, RaceProgression.GetProgress());
        // The open world's Canvas stays hidden while the results are shown.
        Assert.False(GameObject.Find("Canvas"));

        // After 2.5 s the results hold time at 0 until Next is pressed.
        StandIn.RunSeconds(2.5f);
        Assert.Equal(0f, Time.timeScale);
        Click("Next");
        StandIn.RunSeconds(5f);
        Assert.Equal("+" + reputation, Text("Reputation").text);
        // The bar fills to reputation / 400, checked to 3 decimals. For example, 100 reputation
        // fills it to 0.25.
        Assert.Equal(reputation / 400f, GameObject.Find("ColoredBar").GetComponent<Image>().fillAmount, 3);

        // The ad reports skipped: no bonus. Finished, it pays half again.
        Click("Advert");
        // The ad's default result is a skip, which leaves the money unchanged.
        Assert.Equal(StatsManager.DefaultMoney + earnings, StatsManager.manager.GetTotalMoney());
        UnityEngine.Advertisements.StandInAds.Result = UnityEngine.Advertisements.ShowResult.Finished;
        Click("Advert");
        // A finished ad adds half the earnings, rounded. For example, 3000 earned pays 1500 more.
        Assert.Equal(StatsManager.DefaultMoney + earnings + Mathf.RoundToInt(earnings * 0.5f), StatsManager.manager.GetTotalMoney());

        // Continue restores time, unloads both race scenes, leaves only the player's car, and
        // returns control to the player without a RaceAI. It also brings back the event marker.
        Click("Continue");
        StandIn.Step(5);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(GameObject.Find("Canvas"));
        Assert.False(RaceInitializer.instance);
        Assert.Single(Object.FindObjectsOfType<CarPhysics>());
        Assert.False(SceneManager.GetSceneByName("Race29").isLoaded);
        Assert.False(SceneManager.GetSceneByName("Race29Part2").isLoaded);
        Assert.True(PlayerController.Instance.enabled);
        Assert.Null(PlayerController.Instance.GetComponent<RaceAI>());
        Assert.Equal("FarForward", CameraManager.current.name);
        Assert.False(StartEventManager.isInEvent);
        Assert.True(GameObjectExtension.Find("Event29").activeSelf);
        // Race 29 is tier 2's last race.
        Assert.True(Text("TierText").isActiveAndEnabled);
        // Winning race 29 shows the tier 3 unlock message.
        Assert.Equal("Tier 3 Unlocked!", Text("TierText").text);
    }

    [Fact]
    public void QuittingFromThePauseMenuEndsTheRaceAsDnfWithoutPay()
    {
        StartRace(new Races.Setup());
        StandIn.RunSeconds(3.5f);
        // Passing waypoint 0 puts the race underway before the player quits.
        Races.Pass(0);
        PauseMenuHandler.pauseMenuHandler.Pause();
        StandIn.Step();
        Click("Quit");
        StandIn.Step();
        // Quitting unpauses the game and ends the race as DNF. It pays nothing and leaves progress
        // at 29.
        Assert.False(PauseMenuHandler.isPaused);
        Assert.Equal("DNF", Text("Place").text);
        Assert.Equal("$0", Text("Earnings").text);
        Assert.Equal(StatsManager.DefaultMoney, StatsManager.manager.GetTotalMoney());
        Assert.Equal(Race, RaceProgression.GetProgress());
    }
}
