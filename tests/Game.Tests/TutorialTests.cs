using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The tutorial, from the garage's tutorial button through InitializeGame (kept from
/// the startup) into the open world in the preset car, then the tutorial's final scene.</summary>
public class TutorialTests : JobTest
{
    readonly List<string> loaded = new List<string>();

    public TutorialTests()
    {
        SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
        StandIn.SceneContents["Startup"] = Program.BuildStartup;
        StandIn.SceneContents["Menu"] = scene =>
        {
            new GameObject("Menu music", typeof(AudioSource)).AddComponent<MusicPlayer>();
            new GameObject("Play tutorial", typeof(Button)).AddComponent<PlayTutorial>();
        };
        StandIn.SceneContents["OpenWorld"] = OpenWorld;
        StandIn.SceneContents["TutorialFinal"] = TutorialFinal;
    }

    /// <summary>What the tutorial reads in the open world: the HUD and race HUD, the day, the pause
    /// menu, the tips canvas, a garage exit, the event list and the hidden controls window.</summary>
    static void OpenWorld(Scene scene)
    {
        TestWorld.Ground();
        TestWorld.Hud();
        Races.Hud();
        TestWorld.Daylight(300, false);
        TestWorld.PauseMenuPanel();
        new GameObject("TipsWindowCanvas", typeof(Canvas));
        new GameObject("Exit").AddComponent<ExitGarage>();
        new GameObject("Events").AddComponent<RaceProgression>();
        new GameObject("ControlsSetup").SetActive(false);
    }

    /// <summary>The tutorial's last scene: its music, the intro (TutorialStart: two pictures of four
    /// seconds, the camera moving between two pairs of points, four seconds each) and a race against
    /// the clock.</summary>
    static void TutorialFinal(Scene scene)
    {
        new GameObject("Tutorial music", typeof(AudioSource)).AddComponent<MusicPlayer>();
        Races.Build(new Races.Setup { Start = new Vector3(-396, 0, -300), Racers = 0, TargetTime = 60f });
        GameObject intro = new GameObject("Intro");
        intro.SetActive(false);
        intro.AddComponent<AudioSource>().playOnAwake = false;
        TutorialStart start = intro.AddComponent<TutorialStart>();
        start.Graphics = new Graphic[] { TestWorld.Child(intro, "Picture0").AddComponent<Image>(), TestWorld.Child(intro, "Picture1").AddComponent<Image>() };
        start.black = TestWorld.Child(intro, "Black").AddComponent<Image>();
        start.camera = new GameObject("Intro camera").AddComponent<Camera>();
        start.CameraPositions = new Transform[4];
        for (int i = 0; i < 4; i++)
            start.CameraPositions[i] = TestWorld.Child(intro, "Shot" + i, new Vector3(i * 10, 5, 0)).transform;
        start.DisplayTime = start.positionDuration = 4;
        intro.SetActive(true);
    }

    /// <summary>The startup, its Skip pressed, then the garage with its tutorial button.</summary>
    void Garage()
    {
        SceneManager.LoadScene(0);
        StandIn.RunSeconds(0.5f);
        Ui.Click(GameObject.Find("Skip"));
        StandIn.Step(5);
        SceneManager.LoadScene("Menu");
        StandIn.Step(2);
    }

    [Fact]
    public void TheTutorialButtonPlaysTheTutorialInThePresetCar()
    {
        ArrayPrefs.SetBool("OwnsCar0", true);
        TestWorld.MoreManagers();
        StandIn.AddPlaceholder<AudioClip>("The Awakening");
        StandIn.AddResource("Player_GTR", TestWorld.PlayerCarPrefab("Player_GTR", car => TestWorld.Customizable(car, 6, 4, 3, 12, 4, 3)));
        Garage();

        Object.FindObjectOfType<PlayTutorial>().Play();
        Assert.True(StandIn.RunUntil(() => GameObject.Find("ControlsSetup"), 600));
        Assert.Equal(new[] { "Startup", "AnimatedMenu", "Menu", "OpenWorld", "TutorialFinal" }, loaded);
        Assert.True(InitializeGame.inTutorial);
        Assert.Null(GameObject.Find("Menu music"));
        Assert.Null(GameObject.Find("LoadingScreen(Clone)"));
        Assert.False(GameObject.Find("TipsWindowCanvas"));
        Assert.Null(Object.FindObjectOfType<ExitGarage>());
        Assert.Equal((1f, false, 1f), (Time.timeScale, AudioListener.pause, AudioListener.volume));

        // The preset car, its parts, paint, rims and ride height from the preset, its nitro from the
        // tutorial's statics; placed at the race's start.
        CarPhysics car = CarPhysics.Player;
        Assert.Equal("Player_GTR(Clone)", car.name);
        Assert.InRange(Vector3.Distance(new Vector3(-396, 0, -300), car.transform.position), 0f, 0.5f);
        Transform body = car.body;
        string[] parts = { "FrontBumper5", "RearBumper3", "Hood2", "Spoiler11", "Side3", "RoofScoop2" };
        foreach (string part in parts)
            Assert.True(body.Find(part).gameObject.activeSelf, part);
        char[] digits = "0123456789".ToCharArray();
        Assert.Equal(parts, body.Cast<Transform>().Select(t => t.name).Where(n => parts.Any(p => p.TrimEnd(digits) == n.TrimEnd(digits))));
        Assert.Equal("carbon fiber", body.Find("Hood2").GetComponent<MeshRenderer>().sharedMaterial.name);
        Material paint = car.GetComponent<CarDamage>().materialRenderer.sharedMaterial;
        Assert.Equal(new Color(0.9f, 0.6f, 0.05f, MaterialChanger.GetAlpha(1)), paint.GetColor("_AlphaCol"));
        Assert.Equal(GraphicsManager.instance.metallic, paint.shader);
        Assert.Equal("Blacked", paint.mainTexture.name);
        Assert.Equal(paint, body.Find("RoofScoop2").GetComponent<MeshRenderer>().sharedMaterial);
        Assert.Equal(4, car.GetComponentsInChildren<MeshRenderer>().Count(r => r.sharedMaterial.name == "Rim 10"));
        Assert.Equal(9f, PlayerController.nitroPower);

        // The pause menu's quit, end-race, garage jump and next-event pointer are off.
        PauseMenuHandler pause = PauseMenuHandler.pauseMenuHandler;
        Assert.False(pause.GetComponentInChildren<QuitButton>(true).enabled);
        Assert.False(pause.GetComponentInChildren<QuitButton>(true).EndRace.activeSelf);
        Assert.False(pause.transform.FindInChildren("JumpToGarage").gameObject.activeSelf);
        Assert.False(pause.GetComponentInChildren<PointAtNextEvent>(true).enabled);
        Assert.False(pause.GetComponentInChildren<PointAtNextEvent>(true).Pointer.gameObject.activeSelf);
        Assert.False(GameObjectExtension.Find("CutsceneCanvas").GetComponentInChildren<Button>(true).gameObject.activeSelf);
        Assert.Equal(-1, PlayerPrefs.GetInt("Race", -1));

        // The intro: the song plays; each picture shows for four seconds of it while the camera
        // moves from the first to the second point of each pair.
        TutorialStart intro = Object.FindObjectOfType<TutorialStart>();
        AudioSource song = intro.GetComponent<AudioSource>();
        Assert.Equal("The Awakening", song.clip.name);
        Assert.True(StandIn.RunUntil(() => song.time >= 5f));
        Assert.Equal(new[] { false, true }, System.Array.ConvertAll(intro.Graphics, g => g.enabled));
        Assert.Equal(20f + 10f * (song.time - 4f) / 4f, intro.camera.transform.position.x, 3);
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void TheTutorialButtonIsHiddenWithoutAStarterCarOrAwayFromTheGarage(bool ownsStarterCar, bool inGarage)
    {
        ArrayPrefs.SetBool("OwnsCar1", ownsStarterCar);
        ArrayPrefs.SetBool("In Garage", inGarage);
        SceneManager.LoadScene("Menu");
        StandIn.Step(2);
        Assert.Null(Object.FindObjectOfType<PlayTutorial>());
    }

    /// <summary>The tips that wait for their moment, each shown once: health below 1000 (checked
    /// every five seconds) and the end of a race.</summary>
    [Theory]
    [InlineData(3, "HealthTips")]
    [InlineData(5, "RaceUnlock")]
    public void AWaitingTipShowsOnceItsMomentComes(int condition, string key)
    {
        City.Managers();
        TestWorld.SpawnDamageable(Vector3.zero);
        StartEventManager.isInEvent = true;
        GameObject tip = new GameObject("Tip trigger");
        tip.SetActive(false);
        TutorialWindow window = tip.AddComponent<TutorialWindow>();
        window.ConditionsToMeet = condition;
        window.Window = new GameObject("Tip");
        window.Window.SetActive(false);
        tip.SetActive(true);
        StandIn.RunSeconds(6);
        Assert.False(window.Window.activeSelf);

        if (condition == 3) CarDamage.player.currentHealth = 900;
        else StartEventManager.isInEvent = false;
        StandIn.RunSeconds(6);
        Assert.True(window.Window.activeSelf);
        Assert.False(tip.activeSelf);
        Assert.False(ArrayPrefs.GetBool(key, true));
    }
}
