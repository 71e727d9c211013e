/*
 * Builds a pause menu wired as a scene would wire it, plus a looping engine sound. The tests then
 * check that pausing freezes game time and audio, that a pre-race camera flight hides the HUD for
 * its length, and that a SetTimeScale window blocks pausing until it is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The pause menu (PauseMenuHandler) pauses and resumes time and sound, hides the HUD
/// for a cutscene, and refuses to pause while a window (SetTimeScale) forbids it.</summary>
public class PauseTests : JobTest
{
    readonly Button pause, resume;
    readonly GameObject menu, speedometer;
    readonly AudioSource engine;

    /// <summary>The HUD's speedometer; the pause menu with its pause button and its resume panel,
    /// as the scene wires them; an engine sound playing.</summary>
    public PauseTests()
    {
        Ui.Events();
        speedometer = Ui.Panel(Ui.Canvas("Canvas"), "Speedometer");
        GameObject root = Ui.Canvas("PauseMenu");
        // The root stays inactive while the handler and its references are set, so they are in
        // place before its components wake on activation.
        root.SetActive(false);
        PauseMenuHandler handler = root.AddComponent<PauseMenuHandler>();
        pause = Ui.Button(root, "Pause");
        menu = Ui.Panel(root, "Menu");
        menu.SetActive(false);
        resume = Ui.Button(menu, "Resume");
        handler.PauseMenu = menu;
        handler.HUD = new[] { speedometer };
        pause.onClick.AddListener(handler.Pause);
        resume.onClick.AddListener(handler.UnPause);
        root.SetActive(true);

        engine = new GameObject("Engine").AddComponent<AudioSource>();
        engine.clip = StandIn.AddPlaceholder<AudioClip>("Engine");
        engine.loop = true;
        engine.Play();
        StandIn.Step();
    }

    [Fact]
    public void PauseStopsTimeAndSoundAndResumeRestoresThem()
    {
        // A scale other than 1 shows that resuming brings back the scale from before the pause,
        // not a default.
        Time.timeScale = 0.5f;
        Ui.Click(pause.gameObject);
        float time = Time.time, sound = engine.time;
        StandIn.RunSeconds(1f);
        Assert.True(PauseMenuHandler.isPaused);
        Assert.True(menu.activeSelf);
        Assert.Equal(time, Time.time);
        Assert.Equal(sound, engine.time);

        Ui.Click(resume.gameObject);
        StandIn.RunSeconds(1f);
        Assert.False(menu.activeSelf);
        Assert.Equal(0.5f, Time.timeScale);
        // After resuming, one real second at scale 0.5 adds half a second of game time, while the
        // unscaled audio advances the full second.
        Assert.Equal(time + 0.5f, Time.time, 3);
        Assert.Equal(sound + 1f, engine.time, 3);
    }

    [Fact]
    public void ACutsceneHidesTheHudUntilItEnds()
    {
        GameObject shot = new GameObject("PreRaceCamera");
        shot.SetActive(false);
        shot.AddComponent<Camera>();
        PreRaceSimpleCamera fly = shot.AddComponent<PreRaceSimpleCamera>();
        fly.Positions = new[] { new GameObject("From").transform, new GameObject("To").transform };
        // The checks straddle the two-second TotalTime: hidden at 1 s, shown again 0.1 s after the
        // flight ends.
        fly.TotalTime = 2;
        shot.SetActive(true);
        StandIn.RunSeconds(1f);
        Assert.False(speedometer.activeSelf);
        StandIn.RunSeconds(1.1f);
        Assert.True(speedometer.activeSelf);
    }

    [Fact]
    public void AWindowThatFreezesTheGameForbidsPausingUntilItCloses()
    {
        GameObject results = new GameObject("Results");
        results.SetActive(false);
        SetTimeScale freeze = results.AddComponent<SetTimeScale>();
        freeze.Pause = true;
        freeze.setOnEnable = true;
        freeze.setOnSceneLoad = false;
        results.SetActive(true);
        // Enabling the window alone stops time and audio, since setOnEnable is set; no scene load
        // is involved.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(AudioListener.pause);

        Ui.Click(pause.gameObject);
        Assert.False(PauseMenuHandler.isPaused);
        Assert.False(menu.activeSelf);
        results.SetActive(false);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(AudioListener.pause);
        Ui.Click(pause.gameObject);
        Assert.True(PauseMenuHandler.isPaused);
    }
}
