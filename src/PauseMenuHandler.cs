using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Root of the in-game pause menu. Pause freezes time and sound and shows PauseMenu; the HUD
/// objects are hidden during cutscenes through DisableUI and EnableUI.
/// </summary>
public class PauseMenuHandler : MonoBehaviour
{
    public static PauseMenuHandler pauseMenuHandler;

    /// <summary>
    /// Whether pausing is allowed. It turns true once the pause menu has started in a scene (the
    /// world restore waits for that) and is cleared while loads, wrecks, busts and results run.
    /// </summary>
    public static bool Enabled;
    public static bool isPaused { get; private set; }

    /// <summary>
    /// The race-intro skip canvas, found by its name when first asked for.
    /// </summary>
    public static GameObject CutsceneCanvas
    {
        get
        {
            if (!cutsceneCanvas)
                cutsceneCanvas = GameObjectExtension.Find("CutsceneCanvas");
            return cutsceneCanvas;
        }
    }
    static GameObject cutsceneCanvas;

    /// <summary>
    /// The panel shown while paused; its children hold the quit and end-race buttons, the
    /// "JumpToGarage" button and the next-event pointer.
    /// </summary>
    public GameObject PauseMenu;

    /// <summary>
    /// The driving HUD, hidden while a cutscene or camera flight plays.
    /// </summary>
    public GameObject[] HUD = new GameObject[0];

    float previousTimeScale = 1;

    void Awake()
    {
        pauseMenuHandler = this;
    }

    void Start()
    {
        // The garage button needs a static call, so it is wired here. EnterButSetScene restores the
        // time scale itself and refuses during a race.
        Transform jump = transform.FindInChildren("JumpToGarage");
        Button button = jump ? jump.GetComponent<Button>() : null;
        if (button)
            button.onClick.AddListener(EnterGarage.EnterGarageFromAnyPoint);
        Enabled = true;
    }

    void OnDestroy()
    {
        if (pauseMenuHandler != this)
            return;
        // Leaving the scene while paused must not keep the next scene's sounds paused.
        if (isPaused)
            UnpauseSounds();
        isPaused = false;
        Enabled = false;
        pauseMenuHandler = null;
    }

    public void Pause()
    {
        if (!Enabled || isPaused)
            return;
        // A scale of 0 comes from a load or panel that froze time; resuming then runs at 1.
        previousTimeScale = Time.timeScale > 0 ? Time.timeScale : 1;
        Time.timeScale = 0;
        isPaused = true;
        PauseSounds();
        if (PauseMenu)
            PauseMenu.SetActive(true);
    }

    /// <summary>
    /// Refused while pausing is not allowed; callers set Enabled first.
    /// </summary>
    public void UnPause()
    {
        if (Enabled)
            ForceUnPause();
    }

    /// <summary>
    /// Resumes whether or not pausing is allowed, restoring the time scale from before Pause.
    /// </summary>
    public void ForceUnPause()
    {
        if (!isPaused)
            return;
        isPaused = false;
        Time.timeScale = previousTimeScale;
        UnpauseSounds();
        if (PauseMenu)
            PauseMenu.SetActive(false);
    }

    public static void DisableUI()
    {
        SetHUD(false);
    }

    public static void EnableUI()
    {
        SetHUD(true);
    }

    static void SetHUD(bool active)
    {
        if (!pauseMenuHandler)
            return;
        for (int i = 0; i < pauseMenuHandler.HUD.Length; i++)
        {
            if (pauseMenuHandler.HUD[i])
                pauseMenuHandler.HUD[i].SetActive(active);
        }
    }

    public static void PauseSounds()
    {
        AudioListener.pause = true;
    }

    public static void UnpauseSounds()
    {
        AudioListener.pause = false;
    }
}
