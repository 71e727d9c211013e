/*
 * Starts an end-of-race cutscene once the player's progress reaches a set waypoint count. It pools
 * all traffic, stops spawning, binds each cutscene animation to the race car at the same index and
 * toggles two object lists. After that it keeps the initializer and spawning off every physics
 * step.
 */
using UnityEngine;

public class EndRaceCutscene : MonoBehaviour
{
    public CarAnimation[] Anim;
    public GameObject[] Enable, Disable;

    public int EnablePoint;
    public RaceWaypoints enablePoint;

    public string SceneToLoad;

    bool finished;

    // Use this for initialization
    void Start()
    {
        // When a waypoint is assigned, its count comes from walking ProgressPoint links from the
        // first waypoint, starting at 1, so the third waypoint in the chain gives 3. A broken
        // chain logs an error and keeps the partial count.
        if (enablePoint)
        {
            EnablePoint = 1;
            var x = GetComponentInParent<RaceInitializer>().firstWaypoint.GetComponent<RaceWaypoints>();
            while (x != enablePoint)
            {
                if (x.ProgressPoint)
                {
                    EnablePoint++;
                    x = x.ProgressPoint.GetComponent<RaceWaypoints>();
                }
                else
                {
                    Debug.LogError("Waypoint not found");
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Clearing RaceInitializer.instance before loading makes repeat calls return early, so the
    /// scene loads once.
    /// </summary>
    void CutsceneFinished()
    {
        if (!string.IsNullOrEmpty(SceneToLoad))
        {
            if (!RaceInitializer.instance)
                return;
            RaceInitializer.instance = null;
            EnterGarage.EnterButSetScene(SceneToLoad);
        }
    }

	void FixedUpdate () {
        if (finished)
        {
            if (!RaceInitializer.instance)
                return;
            TrafficSpawner.CanSpawn = RaceInitializer.instance.enabled = false;
        }
        else if (RaceProgress.player.progress == EnablePoint)
        {
            TrafficCar.PoolAll();
            TrafficSpawner.CanSpawn = false;
            for (int i = 0; i < Anim.Length; i++)
            {
                Anim[i].car = RaceInitializer.instance.cars[i];
            }
            foreach (var item in Enable)
            {
                item.SetActive(true);
            }
            foreach (var item in Disable)
            {
                item.SetActive(false);
            }
            finished = true;
        }
	}
}
