/*
 * Runs the startup scene that Program.BuildStartup builds and records every loaded scene's name
 * through sceneLoaded. Start either marks car 1 as owned or leaves the player with no car, then
 * loads scene 0 and steps two frames. The tests check that a returning player is skipped to
 * AnimatedMenu, that a first run's Skip starts the tutorial in OpenWorld only once, and that Quit
 * asks the game to end.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The start of the game, through InitializeGame in the startup scene as the start builds it.</summary>
public class StartTests : JobTest
{
    readonly List<string> loaded = new List<string>();

    void Start(bool ownsStarterCar)
    {
        if (ownsStarterCar) ArrayPrefs.SetBool("OwnsCar1", true);
        StandIn.SceneContents["Startup"] = Program.BuildStartup;
        // The loaded list therefore holds the scene names in load order, starting with Startup
        // itself.
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
        SceneManager.LoadScene(0);
        StandIn.Step(2);
    }

    [Fact]
    public void ReturningPlayerSkipsAutomaticallyAfterTwelveSecondsToTheMenu()
    {
        Start(ownsStarterCar: true);
        Assert.True(StandIn.RunUntil(() => GameObject.Find("LoadingScreen(Clone)") != null));
        Assert.InRange(Time.time, 12f, 12.5f);
        StandIn.Step(5);
        Assert.Equal(new[] { "Startup", "AnimatedMenu" }, loaded);
        Assert.False(InitializeGame.inTutorial);
    }

    [Fact]
    public void FirstRunSkipStartsTheTutorialOnce()
    {
        Start(ownsStarterCar: false);
        StandIn.RunSeconds(0.5f);
        Ui.Click(GameObject.Find("Skip"));
        // Skip is pressed twice, and the assert below shows that only one OpenWorld load follows.
        Ui.Click(GameObject.Find("Skip"));
        StandIn.Step(10);
        Assert.Equal(new[] { "Startup", "OpenWorld" }, loaded);
        Assert.True(InitializeGame.inTutorial);
        // The automatic skip later on starts nothing more.
        StandIn.RunSeconds(13);
        // Still two scenes: Startup and OpenWorld, with nothing added by the later automatic skip.
        Assert.Equal(2, loaded.Count);
    }

    [Fact]
    public void QuitEndsTheGame()
    {
        Start(ownsStarterCar: true);
        Object.FindObjectOfType<InitializeGame>().Quit();
        Assert.True(StandIn.QuitRequested);
    }
}
