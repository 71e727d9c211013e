/*
 * Runs a one-time startup sequence. It checks Android storage permissions, then after a Skip press
 * or a 12 second wait loads either AnimatedMenu or the OpenWorld tutorial. If the tutorial loads,
 * OnLevelWasLoaded builds a fixed tutorial car, loads TutorialFinal additively, hides pause menu
 * options and finally shows ControlsSetup.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class InitializeGame : MonoBehaviour {
    public static bool inTutorial = false;

    public GameObject ReadPermissionWindow;

    public GameObject Error;

    public GameObject SkipButton;

    /// <summary>
    /// This is the pending scene load. Skip and LoadTutorial return early while it is unfinished,
    /// so a second load cannot start on top of it.
    /// </summary>
    private AsyncOperation op;

    /// <summary>
    /// Because this flag is static, the sequence in start runs only once per run, even though
    /// OnEnable restarts the coroutine each time.
    /// </summary>
    private static bool initialized;
    public static bool Initialized {
        get { return initialized; }
        private set { initialized = value; }
    }

    private bool skipped;

    void OnEnable() {
        StartCoroutine(start());
    }

    IEnumerator start() {
        if (!Initialized) {
            SkipButton.SetActive(false);
            // Keeping this object across scene loads lets OnLevelWasLoaded carry out the tutorial
            // setup after OpenWorld replaces the current scene.
            DontDestroyOnLoad(this);
            yield return new WaitForEndOfFrame();
            Initialized = true;
            Time.timeScale = 1;

            if (!CheckSD()) {
                ReadPermissionWindow.SetActive(true);
                // Both waits below use scaled time, so with timeScale at 0 the 0.2 second wait
                // does not finish until Grant sets timeScale back to 1.
                Time.timeScale = 0;
            }

            yield return new WaitForSeconds(0.2f);

            yield return new WaitForEndOfFrame();

            SkipButton.SetActive(true);
            // The tutorial is chosen only when neither OwnsCar0 nor OwnsCar1 is set.
            if (ArrayPrefs.GetBool("OwnsCar0") || ArrayPrefs.GetBool("OwnsCar1")) {
            } else {
                tutorial = true;
            }
            // This skips automatically after 12 scaled seconds. If the player already pressed
            // Skip, the skipped flag turns this call into a no-op.
            yield return new WaitForSeconds(12);
            Skip();
        }
    }

    private const string READ_PERMISSION = "android.permission.READ_EXTERNAL_STORAGE";

    private const string WRITE_PERMISSION = "android.permission.WRITE_EXTERNAL_STORAGE";

    public void RequestPermission() {
        GrantSD();
    }

    public void Grant() {
        ReadPermissionWindow.SetActive(false);
        Time.timeScale = 1;

        SkipButton.SetActive(true);
    }

    public void ThrowError() {
        Error.SetActive(true);
    }

    /// <summary>
    /// A finished load is cleared before the skipped check, so a second call after the first load
    /// completes still returns at skipped.
    /// </summary>
    public void Skip() {
        if (op != null) {
            if (!op.isDone) return;
            op = null;
        }
        if (skipped) return;
        skipped = true;
        if (tutorial) {
            LoadTutorial();
        } else {
            Instantiate(LoadLevel.loadingScreen);
            op = SceneManager.LoadSceneAsync("AnimatedMenu");
        }
    }

    public void Quit() {
        Application.Quit();
    }

    /// <summary>
    /// Both read and write permissions must be granted. On platforms other than Android, both
    /// checks return true.
    /// </summary>
    public bool CheckSD() {

        return CheckRead() && CheckWrite();
    }

    public bool CheckRead() {
        if (Application.platform != RuntimePlatform.Android) return true;
        return AndroidPermissionsManager.IsPermissionGranted(READ_PERMISSION);
    }

    public bool CheckWrite() {
        if (Application.platform != RuntimePlatform.Android) return true;
        return AndroidPermissionsManager.IsPermissionGranted(WRITE_PERMISSION);
    }

    /// <summary>
    /// A granted callback hides the permission window and restores time. A denied one shows the
    /// Error window.
    /// </summary>
    public void GrantSD() {
        AndroidPermissionsManager.RequestPermission(new string[] { READ_PERMISSION, WRITE_PERMISSION},
            new AndroidPermissionCallback(
                (string grantedPermission) => {
                    Grant();
                },
                (string deniedPermission) => {
                    ThrowError();
                }
            )
        );
    }

    private bool tutorial;

    private GameObject screen;

    /// <summary>
    /// Audio is paused and muted, and the music player is destroyed. The loading screen is kept in
    /// screen so it can be destroyed once the tutorial setup completes.
    /// </summary>
    public void LoadTutorial() {
        if (op != null) {
            if (!op.isDone) return;
            op = null;
        }
        inTutorial = true; 
        tutorial = true;
        AudioListener.pause = true;
        AudioListener.volume = 0;
        if (MusicPlayer.instance) {
            Destroy(MusicPlayer.instance.gameObject);
        }
        screen = Instantiate(PersistentWorld.instance.LoadingScreen);
        op = SceneManager.LoadSceneAsync("OpenWorld");
    }

    /// <summary>
    /// This acts only once tutorial is set and the loaded level index equals
    /// SpawnPlayer.GameplayID. Clearing tutorial stops it from running again on later loads.
    /// </summary>
    IEnumerator OnLevelWasLoaded(int level) {
        if (!tutorial) yield break;

        if (level != SpawnPlayer.GameplayID) yield break;

        tutorial = false;

        GameObjectExtension.Find("TipsWindowCanvas").SetActive(false);
        Destroy(FindObjectOfType<ExitGarage>());
        // The static tuning values are reset before the car is spawned: nitro 9, nitro power 3,
        // the prefab's gear ratio, and everything else zeroed or off. Values left from earlier
        // therefore cannot reach the tutorial car.
        ApplyCustomizations.Nitro = 9;
        ApplyCustomizations.NitroPower = 3;
        GameObject carObject = Resources.Load<GameObject>("Player_GTR");
        CarPhysics carCP = carObject.GetComponent<CarPhysics>();
        ApplyCustomizations.Grip = 0;
        ApplyCustomizations.Braking = 0;
        ApplyCustomizations.GearRatio = carCP.gearRatio;
        ApplyCustomizations.Clutch = 0;
        ApplyCustomizations.Gears = null;
        ApplyCustomizations.LoudBlowoff = false;
        ApplyCustomizations.NeonActive = false;
        ApplyCustomizations.Power = 0;
        ApplyCustomizations.ReplaceGears = false;
        ApplyCustomizations.texture = null;
        ApplyCustomizations.RestrictorPlate = 0;
        GameObject g = Instantiate(Resources.Load<GameObject>("Player_GTR"), new Vector3(-396, 0, -410), Quaternion.identity);
        ApplyCustomizations ac = g.GetComponentInChildren<ApplyCustomizations>();
        // A fixed body kit, paint and wheels are applied to the spawned car.
        RacerCustomizer.CustomSettings c = new RacerCustomizer.CustomSettings();
        c.frontBumper = 5;
        c.rearBumper = 3;
        c.spoiler = 11;
        c.hood = 5;
        c.side = 3;
        c.rideHeight = -0.02f;
        c.camber = 4;
        c.materialType = 1;
        c.mainColor = new Color(0.9f, 0.6f, 0.05f);
        c.WheelType = 10;
        c.RoofScoop = 3;
        c.Blacked = true;
        ac.ApplyCustom(c);
        CarDamage.player.Repair();
        CarDamage.player.SetDeformation();
        // Time stays frozen during the additive load. The yield-null loop still advances each
        // frame, because it does not depend on timeScale.
        Time.timeScale = 0;
        yield return new WaitForEndOfFrame();
        AsyncOperation o = SceneManager.LoadSceneAsync("TutorialFinal", LoadSceneMode.Additive);
        while (!o.isDone) yield return null;
        yield return new WaitForEndOfFrame();
        Time.timeScale = 1;
        GameObjectExtension.Find("CutsceneCanvas").GetComponentInChildren<Button>(true).gameObject.SetActive(false);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // After three more frames, this hides the pause menu's quit, end race, jump-to-garage and
        // event pointer controls.
        PauseMenuHandler.pauseMenuHandler.GetComponentInChildren<QuitButton>(true).enabled = false;
        PauseMenuHandler.pauseMenuHandler.GetComponentInChildren<QuitButton>(true).EndRace.SetActive(false);
        PauseMenuHandler.pauseMenuHandler.transform.FindInChildren("JumpToGarage").gameObject.SetActive(false);
        PauseMenuHandler.pauseMenuHandler.GetComponentInChildren<PointAtNextEvent>(true).enabled = false;
        PauseMenuHandler.pauseMenuHandler.GetComponentInChildren<PointAtNextEvent>(true).Pointer.gameObject.SetActive(false);
        // The loading screen is removed only after the scene and car setup are done.
        Destroy(screen);

        RaceProgression.ForceEventDisabled();
        AudioListener.volume = 1;
        AudioListener.pause = false;
        while (!RaceInitializer.instance) yield return null;
        yield return new WaitForEndOfFrame();
        while (CarPhysics.Player.attachedRigidbody.isKinematic) yield return null;
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        GameObjectExtension.Find("ControlsSetup").SetActive(true);
    }
}
