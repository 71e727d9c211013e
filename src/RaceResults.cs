/*
 * Runs the end-of-race sequence each time this object is enabled. OnEnable reads the saved race
 * index and clears the saved race state, then works out the place (a position, Success/Fail or
 * DNF) and pays the money and reputation for that place. It hands the player car to a RaceAI and
 * starts FinishedRace, which freezes time after two seconds. Because of that freeze, LateUpdate,
 * ResultsView and the XP bar all run on unscaled time: the camera cycles shots, the result panels
 * slide in and the bar fills from the old reputation to the new. Continue puts normal play back
 * and unloads the race scene; ShowAd can pay a bonus on a finished rewarded video.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;

public class RaceResults : MonoBehaviour {
    public Text time;
    public Text Place;
    public Text Earnings;

    [Header("Finished Race Canvas")]
    public GameObject FinishCanvas;
    public GameObject nextButton;

    [Header("Final Results Canvas")]
    public GameObject ResultsCanvas;
    public GameObject NextButton;
    [Header("Results Objects")]
    public RectTransform[] SlideIn;
    [Header("XP Bar")]
    public Image ColoredBar;
    public Image NonColoredBar;
    public Text reputationText;
    public AnimateText levelUp;

    /// <summary>
    /// Local x of each SlideIn panel as captured in OnEnable; it is the end point of the slide-in
    /// and the value OnDisable puts back.
    /// </summary>
    float[] x;
    [Header("Advertising")]
    public GameObject AdvertisementButton;
    public GameObject AdvertComplete;

    [Header("Other")]
    public Camera camera;
    public LayerMask cameraLayers;
    public Image Flash;
    /// <summary>
    /// Static, so it is set outside this component; while true the race pays nothing and shows
    /// "DNF". Continue resets it.
    /// </summary>
    public static bool DNF = false;

    RaceAI raceai;
    float startTime;
    float fixedDelta;

    Vector3 CamPosition;
    Quaternion CamRotation;

    Transform player;
    /// <summary>
    /// Current camera shot, 0 to 5; the switch in LateUpdate maps each value to a position and
    /// angle.
    /// </summary>
    int Case;
    float cameraTimer;

    bool animation;
    float animationTimer;

    int reputation;
    int previousRep;
    int nextRep;

    int minRep;
    int MaxRep;

    float xpTimer;
    float prevLerp;
    float nextLerp;

    //Wheel bottom right
    public static Vector3 rightCast {
        get {
            return new Vector3(2.344f, 1.065f, 0.052f);
        }
    }

    //Wheel Bottom Left
    public static Vector3 leftCast {
        get {
            return new Vector3(-2.344f, 1.065f, 0.052f);
        }
    }

    int race;
    int earn;
    void OnEnable()
    {
        CarDamage.player.StartCoroutine(CarDamage.player.InvincibleSet(5));

        if (ChaseManager.player)
            ChaseManager.player.StartCoroutine(ChaseManager.player.canBustSet(5));

        // Read the race index before it is overwritten with -1; Continue still needs it for the
        // scene name and IncrementProgress needs it for progress.
        race = PlayerPrefs.GetInt("Race");
        //Save the race progress to false
        PlayerPrefs.SetInt("Race", -1);
        ArrayPrefs.SetBool("SaveRace", false);
        ArrayPrefs.SetBool("FinishedCountdown", false);

        FinishCanvas.SetActive(true);
        ResultsCanvas.SetActive(false);
        // Panels must be at their resting positions here, which OnDisable ensures, or -3000 would
        // be captured as the target.
        x = new float[SlideIn.Length];

        for (int i = 0; i < x.Length; i++)
        {
            x[i] = SlideIn[i].localPosition.x;
        }

        animation = false;

        player = PlayerController.Instance.transform;
        int RacePosition = RaceProgress.GetPosition(RaceProgress.player);
        string place = RacePosition.ToString();

        // Time races have no grid position: 1 means the target time was met and 2 means it was
        // missed. The reward tables are then read at index 0 or 1.
        if (RaceInitializer.instance.opponentType == RaceInitializer.OpponentType.Time)
        {
            RacePosition = 1;
            if (RaceInitializer.instance.RaceTime <= RaceInitializer.instance.targetTime)
                RacePosition = 1;
            else
                RacePosition = 2;
        }

        earn = 0;
        if (DNF)
        {
            place = "DNF";
            earn = 0;
            reputation = 0;
            RaceProgression.UpdateEventEnabled();
        }
        else
        {
            if (RaceInitializer.instance.opponentType == RaceInitializer.OpponentType.Car)
            {
                if (RacePosition == 1)
                    place += "st";
                else if (RacePosition == 2)
                    place += "nd";
                else if (RacePosition == 3)
                    place += "rd";
                else
                    place += "th";
            }
            else
            {
                if (RacePosition == 1)
                    place = "Success";
                else
                    place = "Fail";
            }

            // Position is 1-based, so first place reads index 0; RaceRewards and Reputation need
            // an entry for every place a race can end in.
            earn = RaceInitializer.instance.RaceRewards[RacePosition - 1];
            reputation = RaceInitializer.instance.Reputation[RacePosition - 1];

            if (RacePosition == 1)
            {
                // For example race 29 gives 29 % 20 = 9, so ShownTier is cleared and Continue
                // later shows NewTierUnlock.
                if ((race % 20) == 9)
                    ArrayPrefs.SetBool("ShownTier", false);

                RaceProgression.IncrementProgress(race);
            }
            else
            {
                RaceProgression.UpdateEventEnabled();
            }
        }

        StatsManager.manager.AddMoney(earn);
        Earnings.text = "$" + earn.ToString("N0");

        Place.text = place;
        float raceTime = RaceInitializer.instance.RaceTime;
        // Formats as mm:ss.cc; for example 125.37 s gives 2 minutes, 5 seconds and 37 hundredths,
        // shown as "02:05.37".
        time.text = Mathf.Floor(raceTime/60).ToString("00") + ":" + Mathf.Floor(raceTime%60).ToString("00") + "." + Mathf.Floor((raceTime*100)%100).ToString("00");

        // Player input is turned off and a RaceAI takes over so the car keeps driving under the
        // results screen. It starts from the player's next waypoint with maxSpeed -1.
        PlayerController.Instance.enabled = false;

        raceai = PlayerController.Instance.gameObject.AddComponent<RaceAI>();

        raceai.SendMessage("SetNextWaypoint", new RaceWaypoints.Params(RaceProgress.player.nextWaypoint.GetComponent<RaceWaypoints>(), RaceProgress.player.nextWaypoint, -1));
        raceai.nV = PlayerController.nitroVisuals.ToArray();
        raceai.NitroUse = -1;

        GameObjectExtension.FindGameObject("Race Window").SetActive(false);

        // startTime drives the white flash fade in LateUpdate.
        startTime = Time.unscaledTime;
        fixedDelta = Time.fixedDeltaTime;

        StartCoroutine(FinishedRace());

        PauseMenuHandler.Enabled = false;

        // minRep and MaxRep are the reputation thresholds of the current and the next level;
        // together they set the band the XP bar shows.
        MaxRep = StatsManager.GetReputationAtLevel(1 + StatsManager.getLevel());
        previousRep = StatsManager.GetReputation();

        minRep = StatsManager.GetReputationAtLevel(StatsManager.getLevel());

        ColoredBar.fillAmount = (float)((previousRep - minRep) / (MaxRep - minRep));
        NonColoredBar.fillAmount = (float)((previousRep - minRep) / (MaxRep - minRep));

        // A loss is clamped so reputation never drops below the current level's threshold. For
        // example, with previousRep 1200, a threshold of 1000 and reputation -300, only 200 is
        // taken and reputation becomes -200.
        if (reputation < 0)
        {
            int newRep;
            newRep = Mathf.Abs(reputation);
            newRep = Mathf.Min(newRep, previousRep - StatsManager.GetReputationAtLevel(StatsManager.getLevel()));
            StatsManager.SubtractReputation(newRep);
            reputation = -newRep;
        }
        else
        {
            StatsManager.AddReputation(reputation);
        }
        // nextRep is the total after the change; ResultsView turns it into the bar's target fill.
        nextRep = StatsManager.GetReputation();
        MusicPlayer.instance.SetRandom();

    }

    void LateUpdate()
    {
        // Unscaled time is used because FinishedRace sets timeScale to 0. Every 5 seconds the shot
        // advances, and it wraps from 6 back to 0.
        cameraTimer += Time.unscaledDeltaTime;

        if (cameraTimer >= 5.0f)
        {
            cameraTimer = 0;
            ++Case;
            while (Case > 5)
            {
                Case -= 6;
            }
        }

        // Alpha falls from 1 to 0 over the first second after startTime, which FinishedRace resets
        // when time freezes.
        Flash.color = new Color(1, 1, 1, 1 - (Time.unscaledTime - startTime));
        camera.transform.localScale = Vector3.one;

        switch (Case)
        {
            case 0:
                //right
                RaycastHit hit;
                // The ray runs from 0.2 above the car toward the wheel offset, which is about 2.58
                // long, so 2.6 just covers it. A hit closer than 1 puts the camera at the
                // unit-length offset, a farther hit puts it at the hit point, and no hit puts it
                // at the full offset.
                if (Physics.Raycast(player.position + Vector3.up * 0.2f, player.TransformDirection(rightCast.normalized), out hit, 2.6f, cameraLayers.value))
                {
                    if (hit.distance < 1.0f)
                    {
                        CamPosition = player.TransformPoint(rightCast.normalized);
                    }
                    else
                    {
                        CamPosition = hit.point;
                    }
                }

                else
                    CamPosition = player.TransformPoint(rightCast);


                // A yaw of -145 turns the camera from the right-side offset back toward the car.
                CamRotation = player.rotation * Quaternion.Euler(10, -145, 0);

                break;

            case 2:
                //left
                if (Physics.Raycast(player.position + Vector3.up * 0.2f, player.TransformDirection(leftCast.normalized), out hit, 2.6f, cameraLayers.value))
                {
                    if (hit.distance < 1.0f)
                    {
                        CamPosition = player.TransformPoint(leftCast.normalized);
                    }
                    else
                    {
                        CamPosition = hit.point;
                    }
                }

                else
                    CamPosition = player.TransformPoint(leftCast);

                CamRotation = player.rotation * Quaternion.Euler(10, 145, 0);

                break;

            // Cases 1 and 3 are mirrored low shots from behind and to the side, looking forward
            // with the car.
            case 1:
                CamRotation = player.rotation;
                CamPosition = player.TransformPoint(1.8f, 0.5f, -2.5f);
                break;

            case 3:
                CamRotation = player.rotation;
                CamPosition = player.TransformPoint(-1.8f, 0.5f, -2.5f);
                break;

            // Ahead of and above the car, turned 180 degrees to look back at it.
            case 4:
                CamRotation = player.rotation * Quaternion.Euler(20, 180, 0);
                CamPosition = player.TransformPoint(0, 2, 1);
                break;

            // Case 5: behind and above the car, pitched down 20 degrees.
            default:
                CamRotation = player.rotation * Quaternion.Euler(20, 0, 0);
                CamPosition = player.TransformPoint(0, 2, -6.5f);
                break;
        }

        camera.transform.position = CamPosition;
        camera.transform.rotation = CamRotation;

        if (animation)
        {
            for (int i = 0; i < SlideIn.Length; i++)
            {
                Vector3 pos = SlideIn[i].localPosition;
                // Panel i starts 0.5*i seconds after animationTimer and moves from -3000 to its
                // rest x in 0.5 s. Lerp clamps t, so before its turn a panel stays at -3000.
                pos.x = Mathf.Lerp(-3000, x[i], 2 * ((Time.unscaledTime) - ((i * 0.5f) + animationTimer)));
                SlideIn[i].localPosition = pos;
            }

            int iterations = SlideIn.Length;
            // The bar starts once every panel is in (xpTimer) and takes 4 seconds from prevLerp to
            // nextLerp. repLerp paces the counter from that same moment.
            float lerp = 0.25f * ((Time.unscaledTime) - xpTimer);
            float repLerp = 0.25f * ((Time.unscaledTime) - ((0.5f * SlideIn.Length) + animationTimer));

            if (reputation > 0)
            {
                float lerpValue = Mathf.Lerp(prevLerp, nextLerp, lerp);
                int currentReputation = Mathf.FloorToInt(Mathf.Lerp(0, reputation, repLerp));

                // nextLerp can exceed 1 when a level is crossed. For example, with a band of 1000
                // to 2000, prevLerp 0.5 and nextLerp 1.3 reach 1 after 2.5 s. The band is then
                // rebuilt for the level of previousRep plus the reputation counted so far, and the
                // bar restarts from 0.
                if (lerpValue >= 1)
                {
                    MaxRep = StatsManager.GetReputationAtLevel(1 + StatsManager.getLevel(previousRep + currentReputation));
                    minRep = StatsManager.GetReputationAtLevel(StatsManager.getLevel(previousRep + currentReputation));
                    prevLerp = 0;
                    nextLerp = nextRep - minRep;
                    nextLerp /= (MaxRep - minRep);
                    levelUp.Animate("Level Up!");
                    xpTimer = Time.unscaledTime;

                    lerp = 0.25f * ((Time.unscaledTime) - xpTimer);
                    lerpValue = Mathf.Lerp(prevLerp, nextLerp, lerp);
                }


                // The coloured bar shows the gain over the plain bar, which holds the starting
                // fill.
                ColoredBar.fillAmount = lerpValue;
                NonColoredBar.fillAmount = prevLerp;
                
                ColoredBar.color = Color.blue;

				reputationText.text = "+" + currentReputation;
			}
			else
			{
				// On a loss the plain bar shrinks to the new fill while the red bar stays at the
				// old one, so the red part shows what was lost.
				NonColoredBar.fillAmount = Mathf.Lerp(prevLerp, nextLerp, lerp);
				ColoredBar.fillAmount = prevLerp;

				ColoredBar.color = Color.red;

                int currentReputation = Mathf.FloorToInt(Mathf.Lerp(0, Mathf.Abs(reputation), lerp));

                reputationText.text = "-" + currentReputation;
            }

        }
    }

    IEnumerator FinishedRace()
    {
        startTime = Time.unscaledTime;
        // Integer Random.Range leaves out the upper bound, so the first shot is 0 to 5.
        Case = UnityEngine.Random.Range(0, 6);
        CameraManager.SetCurrent(camera);
        camera.gameObject.SetActive(true);
        // The camera is unparented so its parent no longer moves it; LateUpdate places it in world
        // space.
        camera.transform.parent = null;

        ToggleViews.Disable();

        // WaitForSeconds counts scaled time, so the car drives on for two game seconds before the
        // freeze stops physics.
        yield return new WaitForSeconds(2.0f);

        Time.timeScale = 0;
        AudioManager.Mute = true;
        nextButton.SetActive(true);

        startTime = Time.unscaledTime;
    }
    /// <summary>
    /// Puts the panels back at rest so the next OnEnable captures the right x values.
    /// </summary>
    void OnDisable()
    {
        for (int i = 0; i < SlideIn.Length; i++)
        {
            Vector3 p = SlideIn[i].localPosition;
            p.x = x[i];
            SlideIn[i].localPosition = p;
        }
        AudioManager.Mute = false;
    }

    public void ResultsView()
    {
        // The bonus is only offered when a rewarded video is ready and the race was finished.
        AdvertisementButton.SetActive(Advertisement.IsReady("rewardedVideo") && !DNF);
        FinishCanvas.SetActive(false);
        ResultsCanvas.SetActive(true);
        // The bar fills are fractions of the current level band, computed as floats.
        prevLerp = previousRep - minRep;
        prevLerp /= (MaxRep - minRep);
        nextLerp = nextRep - minRep;
        nextLerp /= (MaxRep - minRep);

        animation = true;
        animationTimer = Time.unscaledTime;
        xpTimer = (0.5f * SlideIn.Length) + Time.unscaledTime;
    }

    /// <summary>
    /// Deactivating this object triggers OnDisable, but the rest of the method still runs.
    /// </summary>
    public void Continue()
    {
        nextButton.SetActive(false);
        AudioManager.Mute = false;
        Time.timeScale = 1;
        camera.gameObject.SetActive(false);
        PauseMenuHandler.Enabled = true;
        gameObject.SetActive(false);
        ToggleViews.Enable();
        ToggleViews.ToggleCameras();
        GameObjectExtension.FindGameObject("Canvas").SetActive(true);
        Destroy(raceai);
        PlayerController.Instance.enabled = true;

        // For opponents the whole object is destroyed. For the player only its RaceProgress
        // component goes, so the car remains.
        for (int i = 0; i < RaceProgress.CurrentRace.Count; i++)
        {
            if (RaceProgress.CurrentRace[i] != RaceProgress.player)
                Destroy(RaceProgress.CurrentRace[i].gameObject);
            else
                Destroy(RaceProgress.CurrentRace[i]);
        }

        RaceProgress.CurrentRace.Clear();

        SpawnPlayer.SetPosition(RaceInitializer.instance.playerPosition.position);
        GameObjectExtension.Find("Wrong Way").GetComponent<Text>().enabled = false;
        Destroy(RaceInitializer.instance.gameObject);
        SceneManager.UnloadSceneAsync("Race" + race);
        // SplitScene races were loaded as two scenes, so both are unloaded.
        if (ArrayPrefs.GetBool("SplitScene", false))
            SceneManager.UnloadSceneAsync("Race" + race + "Part2");
        DNF = false;
        StartEventManager.isInEvent = false;
        SpawnCops.canSpawnCops = true;
        PlayerPrefs.Save();

        // ShownTier is cleared in OnEnable when the unlock should be shown.
        if (!ArrayPrefs.GetBool("ShownTier", true))
        {
            FindObjectOfType<NewTierUnlock>().Show();
        }

        if (ArrayPrefs.GetBool("ShowChallenge", false))
        {
            GameObjectExtension.Find("ChaseChallenge").SetActive(true);
        }
    }

    public void ShowAd()
    {
        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        }
    }

    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            // With earn 1000 the text shows $1,500 and another 500 is paid, on top of the 1000
            // added in OnEnable; the button is hidden, so this pays once.
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");
                Earnings.text = "$" + Mathf.RoundToInt(earn * 1.5f).ToString("N0");
                StatsManager.manager.AddMoney(Mathf.RoundToInt((earn) * 0.5f));
                AdvertisementButton.SetActive(false);
                AdvertComplete.SetActive(true);
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }
}
