/*
 * Runs scripted police cars. It spawns one cop per prefab and drives each through a CarAnimation
 * while its ChaseAI is off. It also keeps the player's chase aggressiveness at or above the
 * configured level. When an animation ends or Finish is called, each cop is either destroyed or
 * handed to its chase AI under its original name, and the player's ChaseManager is created if
 * missing. When the saved flags show the countdown finished and the race is being resumed, nothing
 * spawns and the animations are removed.
 */
using UnityEngine;

public class PoliceAnimator : MonoBehaviour {
    public GameObject[] prefabs;
    public CarAnimation[] Animations;
    public bool[] DestroyWhenFinished;
    public string[] Names;

    /// <summary>
    /// Names the instances had before any override, restored when a cop is released to its AI.
    /// </summary>
    string[] DefaultNames;

    GameObject[] objects;

    public int aggresiveness = 1;

    // Use this for initialization
    void Start () {
        if (ArrayPrefs.GetBool("FinishedCountdown") && ArrayPrefs.GetBool("SaveRace"))
        {
            // An empty array keeps the loops in FixedUpdate and Finish valid while they do
            // nothing.
            objects = new GameObject[0];
            for (int i = 0; i < Animations.Length; i++)
            {
                if (Animations[i])
                    Destroy(Animations[i]);
            }
            return;
        }

        if (ChaseManager.player)
            ChaseManager.player.enabled = false;

        objects = new GameObject[prefabs.Length];
        DefaultNames = new string[prefabs.Length];
        for (int i = 0; i < prefabs.Length; i++)
        {
            objects[i] = Instantiate<GameObject>(prefabs[i]);
            DefaultNames[i] = objects[i].name;
            Animations[i].car = objects[i].GetComponent<CarPhysics>();
            objects[i].GetComponent<TrafficCop>().ChaseTarget(CarPhysics.Player);
            // An empty entry keeps the instance's default name.
            if (!string.IsNullOrEmpty(Names[i]))
                objects[i].name = Names[i];
            objects[i].GetComponent<ChaseAI>().enabled = false;
        }
	}
	
	void FixedUpdate () {
        if (ChaseManager.player && ChaseManager.player.aggressiveness < aggresiveness)
            ChaseManager.player.aggressiveness = aggresiveness;

        for (int i = 0; i < objects.Length; i++)
        {
            if (!objects[i])
                continue;

            if (Animations[i].isDone)
            {
                if (DestroyWhenFinished[i])
                {
                    Destroy(objects[i]);
                }
                else
                {
                    objects[i].GetComponent<ChaseAI>().enabled = true;
                    objects[i].name = DefaultNames[i];
                    // Clearing the slot releases each cop once, and later steps skip it.
                    objects[i] = null;
                    if (!ChaseManager.player)
                        CarPhysics.Player.gameObject.AddComponent<ChaseManager>();
                    // The manager may have just been added above, so the aggressiveness floor is
                    // applied again here.
                    if (ChaseManager.player.aggressiveness < aggresiveness)
                        ChaseManager.player.aggressiveness = aggresiveness;
                }
                    
            }
        }
    }

    public void Finish()
    {
        for (int i = 0; i < objects.Length; i++)
        {
            if (!objects[i])
                continue;

            if (DestroyWhenFinished[i])
            {
                Destroy(objects[i]);
            }
            else
            {
                objects[i].GetComponent<ChaseAI>().enabled = true;
                objects[i].name = DefaultNames[i];
                // Also destroys the animation component, which the FixedUpdate path leaves in
                // place.
                Destroy(Animations[i]);
                objects[i] = null;
                if (!ChaseManager.player)
                    CarPhysics.Player.gameObject.AddComponent<ChaseManager>();
                if (ChaseManager.player.aggressiveness < aggresiveness)
                    ChaseManager.player.aggressiveness = aggresiveness;
            }

        }
    }
}
