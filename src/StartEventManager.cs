/*
 * Shows a start prompt when the player car is within 15 units of an event marker, and on
 * confirmation loads that event's race scene. Update picks the nearest marker each frame into the
 * shared nearestEvent and fades the prompt in or out. startEvent pauses time and opens the details
 * canvas with a tier check, and back or LoadEvent closes it again. The loading coroutine saves the
 * race choices, clears traffic and road blocks, loads scenes additively behind a black screen and
 * restores the saved time scale.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine;

public class StartEventManager : MonoBehaviour
{
    /// <summary>
    /// Set by the loading coroutine and cleared by back; while it is true, the prompt stays hidden
    /// even near a marker.
    /// </summary>
    public static bool isInEvent = false;
    float anim;
    Transform player;
    Button button;
    Text text;
    Text description;
    Graphic[] graphics;
    public static StartEvent nearestEvent;
    GameObject StartEventCanvas;
    /// <summary>
    /// Captured by startEvent and restored by back or by the end of loading, so startEvent has to
    /// run before either of them.
    /// </summary>
    float lastTimeScale;
    Text status;
    int eventTime;
    GameObject StartButton;
    Text CannotStart;
    /// <summary>
    /// {0} is the player's tier and {1} is the event's required tier.
    /// </summary>
    public const string Error = "You have a tier {0} car. You need a tier {1} vehicle to participate in this event.";
    Graphic blackout;
    public void startEvent()
    {
        text.text = nearestEvent.EventName;
        eventTime = nearestEvent.eventTime;
        description.text = nearestEvent.EventDescription;
        lastTimeScale = Time.timeScale;
        Time.timeScale = 0;
        StartEventCanvas.SetActive(true);
        PauseMenuHandler.pauseMenuHandler.gameObject.SetActive(false);
        PauseMenuHandler.PauseSounds();

        int tier = nearestEvent.tier;

        bool CanStart = false;

        // Tier 0 events accept any car; otherwise the tier must match exactly, so a tier 3 car
        // cannot enter a tier 2 event. The error text is always filled in, but it is shown only
        // when the start is refused.
        if (tier == 0) { CanStart = true; }

        if (tier == CarPhysics.Player.Tier) { CanStart = true; }

        StartButton.SetActive(CanStart);
        CannotStart.enabled = !CanStart;
        CannotStart.text = string.Format(Error, CarPhysics.Player.Tier, tier);
        
    }
    public void LoadEvent()
    {
        // The scene name is "Race" plus the event number, so event 3 needs a scene named Race3
        // that can be loaded.
        if (Application.CanStreamedLevelBeLoaded("Race" + nearestEvent.EventNumber))
        {
            // The coroutine runs on StatsManager.manager, so it depends on that object staying
            // active rather than on this component.
            StatsManager.manager.StartCoroutine(levent());
        }
        else { Debug.LogError("Race doesn't exist!"); }

        

    }

    public IEnumerator levent()
	{
        PlayerPrefs.SetInt("RaceSetup", nearestEvent.Setup);
        PlayerPrefs.SetInt("Race", nearestEvent.EventNumber);
        SpawnPlayer.Position = nearestEvent.transform.position;
        SpawnPlayer.Rotation = nearestEvent.transform.eulerAngles;
        StartEventCanvas.SetActive(false);
        CarPhysics.Player.attachedRigidbody.velocity = Vector3.zero;
        CarPhysics.Player.attachedRigidbody.angularVelocity = Vector3.zero;
        PauseMenuHandler.pauseMenuHandler.gameObject.SetActive(true);
        // Time stays frozen for the whole load and is restored from lastTimeScale once the scenes
        // are in.
        Time.timeScale = 0;
        RoadBlockSpawner.PoolRoadBlock();
        isInEvent = true;

        TrafficCar.PoolAll();

        ArrayPrefs.SetBool("SplitScene", nearestEvent.SplitScene);
        // Both parts load additively, and the loop polls only the second part's operation.
        if (nearestEvent.SplitScene)
        {
            SceneManager.LoadSceneAsync("Race" + nearestEvent.EventNumber, LoadSceneMode.Additive);
            AsyncOperation loadRace = SceneManager.LoadSceneAsync("Race" + nearestEvent.EventNumber + "Part2", LoadSceneMode.Additive);
            blackout.enabled = true;
            blackout.color = Color.black;
            while (!loadRace.isDone)
            {
                yield return null;
            }
        }
        else
        {
            AsyncOperation loadRace = SceneManager.LoadSceneAsync("Race" + nearestEvent.EventNumber, LoadSceneMode.Additive);
            blackout.enabled = true;
            blackout.color = Color.black;
            while (!loadRace.isDone)
            {
                yield return null;
            }
        }
        RaceProgression.UpdateEventEnabled();
        PlayerController.FillNitro();
        TiltControls.ResetValues();
        // A positive event time sets the time of day and re-renders the environment maps; zero or
        // less keeps the current time.
        if (eventTime > 0)
        {
            DaylightCycle.SetTime(eventTime);
            SetMaterialReflection.RenderEnvironmentMaps();
        }
		Time.timeScale = lastTimeScale;
        PlayerPrefs.Save();
        yield break;
	}
	public void back()
	{
		Time.timeScale = lastTimeScale;
		StartEventCanvas.SetActive(false);
		PauseMenuHandler.pauseMenuHandler.gameObject.SetActive(true);
		PauseMenuHandler.UnpauseSounds();
        isInEvent = false;
	}
	private void Start()
	{
		button = GameObjectExtension.Find("Start Event Button").GetComponent<Button>();
        status = GameObjectExtension.Find("Start Event Status").GetComponent<Text>();
        StartButton = GameObjectExtension.Find("Event Initializer Button");
        CannotStart = GameObjectExtension.Find("Cannot Start Text").GetComponent<Text>();
        text = GameObjectExtension.Find("Start Event Text").GetComponent<Text>();
        description = GameObjectExtension.Find("Start Event Description").GetComponent<Text>();
        StartEventCanvas = GameObjectExtension.Find("Start Event Canvas");
        GameObject[] graph = GameObjectExtension.FindGameObjects("Start Event Graphic");
        graphics = new Graphic[graph.Length];
        for (int i = 0; i < graphics.Length; i++)
        {
            graphics[i] = graph[i].GetComponent<Graphic>();
        }
	}
    private void OnDestroy()
    {
        // Clears the static reference so no destroyed marker is kept after this object is gone.
        nearestEvent = null;
    }
    private void Update()
    {
        // Nothing is done until the player car exists; the frame that finds it also returns early.
        if (player == null)
        {
            player = CarPhysics.PlayerTransform;
            return;
        }
        if (blackout == null)
        {
            blackout = GameObjectExtension.FindGameObject("Blackout").GetComponent<Graphic>();
        }
        nearestEvent = null;
        Vector3 playerPosition = player.position;
        float nearestDistance = float.MaxValue;
        for (int i = 0; i < StartEvent.Events.Count; i++)
        {
            float sqrDist = (StartEvent.Events[i].transform.position - playerPosition).sqrMagnitude;
            // 225 is 15 squared, so markers within 15 units count, and comparing squared distances
            // avoids a square root.
            if (sqrDist < 225)
            {
                if (sqrDist < nearestDistance)
                {
                    nearestDistance = sqrDist;
                    nearestEvent = StartEvent.Events[i];
                }
            }
        }
        if (nearestEvent && !isInEvent)
        {
            // anim moves toward 1 or 0 at one unit per second and is clamped, so the prompt fades
            // in or out over one second.
            anim += Time.deltaTime;
            if (anim > 1) { anim = 1;}
            button.enabled = true;
            status.text = nearestEvent.EventName;
        }
        else
        {
            anim -= Time.deltaTime;
            if (anim < 0) { anim = 0;}
            button.enabled = false;
        }
        // While the player is wanted, the prompt cannot be used and shows red text that ignores
        // clicks, whatever the distance.
        if (ChaseManager.isPlayerWanted)
        {
            button.enabled = false;
            status.text = "Lose The Cops";
            status.color = new Color(1f, 0, 0, anim);
            status.raycastTarget = false;
        }
        else
        {
            status.color = new Color(0, 0, 1f, anim);
            status.raycastTarget = button.enabled;
        }
        // Each graphic keeps its own colour but takes anim as its alpha, and it is clickable only
        // while the start button is enabled.
        for (int i = 0; i < graphics.Length; i++)
        {
            graphics[i].color = new Color(graphics[i].color.r, graphics[i].color.g, graphics[i].color.b, anim);
            graphics[i].raycastTarget = button.enabled;
        }
    }
}
