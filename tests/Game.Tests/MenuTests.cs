using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Play from the menu, through LoadGameplay on the menu's play button and the loading screen.</summary>
public class MenuTests : JobTest
{
    static readonly string[] Tips = { "Drift to fill the nitro.", "Lose the cops before entering a garage." };
    readonly List<string> loaded = new List<string>();

    public MenuTests()
    {
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
    }

    /// <summary>The loading screen prefab: its "loading" and "tap to go on" texts, a tip, a spinner.</summary>
    static GameObject LoadingScreen()
    {
        return StandIn.Prefab("LoadingScreen", root =>
        {
            root.AddComponent<Canvas>();
            WaitLoad wait = root.AddComponent<WaitLoad>();
            wait.root = root;
            wait.Loading = Child(root, "Loading").AddComponent<Text>();
            wait.Proceed = Child(root, "Proceed").AddComponent<Text>();
            wait.Proceed.enabled = false;
            GameObject tip = Child(root, "Tip");
            tip.AddComponent<Text>();
            tip.AddComponent<LoadingTips>().Tips = Tips;
            Child(root, "Spinner").AddComponent<LoadingRot>();
        });
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name, typeof(RectTransform));
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>The menu's play button: LoadGameplay beside the LoadLevel that loads the garage.</summary>
    static LoadGameplay PlayButton()
    {
        GameObject play = new GameObject("Play");
        play.SetActive(false);
        play.AddComponent<Button>();
        LoadLevel load = play.AddComponent<LoadLevel>();
        load.LevelToLoad = "Menu";
        load.LoadingScreen = LoadingScreen();
        LoadGameplay gameplay = play.AddComponent<LoadGameplay>();
        play.SetActive(true);
        StandIn.Step();
        return gameplay;
    }

    [Theory]
    [InlineData(false, "Showroom")]
    [InlineData(true, "Menu")]
    public void PlayLoadsTheShowroomWithoutAStarterCarElseTheGarage(bool ownsStarterCar, string scene)
    {
        ArrayPrefs.SetBool("OwnsCar1", ownsStarterCar);
        LoadGameplay play = PlayButton();
        // The title loop runs at a quarter speed (AnimatedMenu).
        Time.timeScale = 0.25f;

        play.loadLevel();
        play.loadLevel();
        Assert.False(play.GetComponent<Button>().enabled);
        GameObject screen = GameObject.Find("LoadingScreen(Clone)");
        Assert.Contains(screen.transform.Find("Tip").GetComponent<Text>().text, Tips);
        StandIn.Step(2);
        Assert.Equal(Mathf.Repeat(Time.unscaledTime * 360, 360), screen.transform.Find("Spinner").eulerAngles.z, 1);
        Assert.True(screen.transform.Find("Loading").GetComponent<Text>().enabled);
        StandIn.Step(5);
        Assert.Equal(new[] { scene }, loaded);
    }

    [Fact]
    public void AHeldLoadWaitsForTheTap()
    {
        LoadLevel load = PlayButton().GetComponent<LoadLevel>();
        Time.timeScale = 0.25f;
        AudioListener.pause = true;
        // A scene's button passes its argument: false holds the scene until the tap.
        load.loadLevel(false);
        StandIn.Step(30);
        Assert.Empty(loaded);
        Transform screen = GameObject.Find("LoadingScreen(Clone)").transform;
        Assert.False(screen.Find("Loading").GetComponent<Text>().enabled);
        Assert.True(screen.Find("Proceed").GetComponent<Text>().enabled);

        StandIn.SetMouseButton(0, true);
        StandIn.Step();
        StandIn.SetMouseButton(0, false);
        StandIn.Step(2);
        Assert.Equal(new[] { "Menu" }, loaded);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(AudioListener.pause);
    }

    /// <summary>What the world's restore reads in the open world: the day, the pause menu, the
    /// roadblocks, and the race texts the player's spawner hides.</summary>
    static void OpenWorld(Scene scene)
    {
        TestWorld.Ground();
        TestWorld.Hud();
        Races.Hud();
        TestWorld.Daylight(300f, false);
        TestWorld.PauseMenu();
        TestPolice.RoadBlocks();
    }

    [Fact]
    public void AwayFromTheGaragePlayGoesThroughTheGarageIntoTheRestoredWorld()
    {
        ArrayPrefs.SetBool("OwnsCar0", true);
        ArrayPrefs.SetBool("In Garage", false);
        PlayerPrefs.SetFloat("Time", 700);
        ArrayPrefs.SetVector3("SpawnPosition", new Vector3(30, 0.5f, -20));
        // Kept across loads: the managers, and the startup's world keeper and player spawner.
        TestWorld.Managers();
        GameObject startup = new GameObject("Startup");
        startup.SetActive(false);
        startup.AddComponent<PersistentWorld>().LoadingScreen = LoadingScreen();
        startup.AddComponent<SpawnPlayer>();
        Object.DontDestroyOnLoad(startup);
        startup.SetActive(true);
        SpawnPlayer.Prefab = TestWorld.PlayerCarPrefab();
        StandIn.SceneContents["OpenWorld"] = OpenWorld;

        PlayButton().loadLevel();
        Assert.True(StandIn.RunUntil(() => !PersistentWorld.instance.loadDirect, 600));
        Assert.Equal(new[] { "Menu", "OpenWorld" }, loaded.Where(name => !name.StartsWith("zone")));
        Assert.Equal(700, DaylightCycle.instance.time);
        // At the saved spawn, give or take the physics step of the load's frame (the spawner holds
        // time from its first Update).
        Assert.InRange(Vector3.Distance(new Vector3(30, 0.5f, -20), CarPhysics.PlayerTransform.position), 0f, 0.01f);
        Assert.True(PauseMenuHandler.isPaused);
        Assert.Null(GameObject.Find("LoadingScreen(Clone)"));
    }
}
