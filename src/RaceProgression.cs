/*
 * Tracks race unlock progress in the UnlockedRace pref and shows the matching race start points.
 * Start files child StartEvent objects by the number in their name and requests a minimap icon for
 * each. UpdateEventEnabled shows or hides events and icons and picks their materials. The arrays
 * are static, so the static methods need an instance to have started.
 */
using UnityEngine;

public class RaceProgression : MonoBehaviour {

	public const string Progress = "UnlockedRace";
    static StartEvent[] events;
    static MiniMapIcons[] icons;
    static MeshRenderer[] renderers;

    public const int eventCount = 100;

    public static Transform CurrentEvent;

	// Use this for initialization
	void Start () {
        events = new StartEvent[eventCount];
        icons = new MiniMapIcons[eventCount];
        renderers = new MeshRenderer[eventCount];
        foreach (Transform child in transform)
        {
            StartEvent startEvent = child.GetComponent<StartEvent>();   
            // Children must be named EventN with N from 0 to 99. Other names make the parse or the
            // array store throw.
            int index = int.Parse(startEvent.name.Replace("Event", string.Empty));
            events[index] = startEvent;
            icons[index] = MiniMapIcons.Request(2, child.position);
            renderers[index] = icons[index].GetComponentInChildren<MeshRenderer>();
        }
        UpdateEventEnabled();
	}
    public static void IncrementProgress(int race)
    {
        int progress = PlayerPrefs.GetInt(Progress, 0);
        // Only finishing the newest unlocked race advances progress. Races 5, 15, 25 and so on
        // also arm the chase challenge.
        if (race == progress)
        {
            PlayerPrefs.SetInt(Progress, progress + 1);
        }
        if(race == progress && progress % 10 == 5)
        {
            ArrayPrefs.SetBool("ChaseChallenge", true);
            ArrayPrefs.SetBool("ShowChallenge", true);
        }
        UpdateEventEnabled();
    }
    public static int GetProgress()
    {
        return PlayerPrefs.GetInt(Progress, 0);
    }
    public static int GetTier()
    {
        // Computes (p + 11) / 20, rounds up and clamps to 1..5. Progress 0 to 9 is tier 1, 10 is
        // tier 2, 30 tier 3, 50 tier 4 and 70 or more tier 5.
        return Mathf.Clamp(Mathf.CeilToInt((PlayerPrefs.GetInt(Progress, 0) + 11) / 20f), 1, 5);
    }
    public static void SetProgress(int race)
    {
        PlayerPrefs.SetInt(Progress, race);
    }
    public static void ForceEventDisabled()
    {
        // Sets "Race" to 0 so all events hide as if in a race, then restores the old value, which
        // is -1 if none was stored.
        int race = PlayerPrefs.GetInt("Race", -1);
        PlayerPrefs.SetInt("Race", 0);
        UpdateEventEnabled();
        PlayerPrefs.SetInt("Race", race);
    }
    public static void UpdateEventEnabled()
    {
        int progression = PlayerPrefs.GetInt(Progress, 0);
        bool inRace = PlayerPrefs.GetInt("Race", -1) > -1;
        CurrentEvent = null;
        for (int i = 0; i < events.Length; i++)
        {
            if (events[i])
            {
                // With a chase challenge pending, only completed races show and none is current.
                // Otherwise the race at index progression also shows and becomes CurrentEvent when
                // outside a race.
                if (ArrayPrefs.GetBool("ChaseChallenge", false))
                {
                    events[i].gameObject.SetActive(i < progression && !inRace);
                }
                else
                {
                    events[i].gameObject.SetActive(i <= progression && !inRace);
                    if (!inRace && i == progression)
                    {
                        CurrentEvent = events[i].transform;
                    }
                }
                icons[i].gameObject.SetActive(events[i].gameObject.activeSelf);
                // Events of the player car's tier use New or Completed, and others the Unavailable
                // pair. The index equal to progression counts as new.
                if (events[i].tier == CarPhysics.Player.Tier)
                {
                    if (i == progression)
                    {
                        renderers[i].sharedMaterial = GraphicsManager.instance.New;
                    }
                    else
                    {
                        renderers[i].sharedMaterial = GraphicsManager.instance.Completed;
                    }
                }
                else if (i == progression)
                {
                    renderers[i].sharedMaterial = GraphicsManager.instance.UnavailableNew;
                }
                else
                {
                    renderers[i].sharedMaterial = GraphicsManager.instance.UnavailableCompleted;
                }
            }             
        }
    }
    void OnDestroy()
    {
        events = null;
        icons = null;
        renderers = null;
    }
}
