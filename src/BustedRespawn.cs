/*
 * Respawns the player at the nearest police station after a bust. bust() runs when the scene
 * starts with the Busted flag saved, or when Bust is called. It waits for the player to finish
 * loading, blacks out the screen, picks the closest station, starts loading the chunks around it
 * and tears down traffic, races and UI. Update waits for that load and then places and repairs the
 * car, restores audio, time and UI, advances the day clock, starts the station's camera intro and
 * fades the blackout away. A non-null a means a respawn is in progress.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class BustedRespawn : MonoBehaviour
{
    public static BustedRespawn instance;
    Image blackout;
    Transform t;
    int stationIndex;
    AsyncOperation a;
    /// <summary>
    /// Negative means no fade is running; Update sets it to the unscaled time when the respawn
    /// finishes.
    /// </summary>
    float startBlackout = -10;

    #region Singleton

    void Start()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        blackout = GameObjectExtension.Find("Blackout").GetComponent<Image>();

        if (ArrayPrefs.GetBool("Busted", false))
        {
            StartCoroutine(bust());
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    #endregion

    public void Bust()
    {
        StartCoroutine(bust());
    }

    IEnumerator bust()
    {
        // A second call while a load is pending only waits a frame, so the teardown runs once per
        // bust.
        if (a == null)
        {
            Debug.Log("asdf");
            Time.timeScale = 1;
            yield return new WaitForEndOfFrame();
            Debug.Log(SpawnPlayer.finishedLoading);
            while (!SpawnPlayer.finishedLoading)
            {
                yield return null;
            }
            blackout.enabled = true;
            blackout.color = Color.black;

            //get nearest police station
            t = PoliceStation.PoliceStations[0].transform;
            // Starts with station 0 and keeps the closest by squared distance, which gives the
            // same order as real distance; PoliceStations must not be empty.
            stationIndex = 0;
            Transform player = CarPhysics.PlayerTransform;
            float distance = (t.position - player.position).sqrMagnitude;
            for (int i = 0; i < PoliceStation.PoliceStations.Count; i++)
            {
                float myDistance = (PoliceStation.PoliceStations[i].transform.position - player.position).sqrMagnitude;
                if (myDistance < distance)
                {
                    t = PoliceStation.PoliceStations[i].transform;
                    stationIndex = i;
                    distance = myDistance;
                }
            }

            //begin load
            a = Chunk.ForceLoadChunks(new Chunk.zoneID((int) Mathf.Round(t.position.x / 1000f), (int) Mathf.Round(t.position.z / 1000f)));

            AudioListener.pause = true;
            if (ChaseManager.player)
            {
                ChaseManager.player.StopBusted();
            }
            TrafficCar.PoolAll();
            TrafficSpawner.CanSpawn = false;
            PauseMenuHandler.Enabled = false;

            if (RaceInitializer.instance)
            {
                for (int i = 0; i < RaceProgress.CurrentRace.Count; i++)
                {
                    // Race opponents lose their whole object, but the player only loses the
                    // RaceProgress component, so the car stays.
                    if (RaceProgress.CurrentRace[i] != RaceProgress.player)
                        Destroy(RaceProgress.CurrentRace[i].gameObject);
                    else
                        Destroy(RaceProgress.CurrentRace[i]);
                }
                RaceProgress.CurrentRace.Clear();
                GameObjectExtension.Find("Wrong Way").GetComponent<Text>().enabled = false;
                Destroy(RaceInitializer.instance.gameObject);
                StartEventManager.isInEvent = false;
                GameObjectExtension.FindGameObject("Race Window").SetActive(false);
            }
            GameObjectExtension.FindGameObject("Canvas").SetActive(false);
            PlayerController.Instance.enabled = true;
            EndChase.Reset();
            MusicPlayer.instance.Stop();
        }
        else
        {
            yield return new WaitForEndOfFrame();
        }
    }
    // Update is called once per frame
    void Update ()
    {
        //manage blackout end
        if (startBlackout > 0)
        {
            // The fade starts 0.5 s after the respawn and lasts 1 s; at 1.0 s elapsed, time is 0.5
            // and the image is half transparent.
            float time = Time.unscaledTime - startBlackout;
            time -= 0.5f;
            if (time > 1)
            {
                blackout.enabled = false;
                startBlackout = -10;
            }
            else
            {
                blackout.color = Color.Lerp(Color.black, Color.clear, time);
                blackout.enabled = true;
            }
        }
        
        // Runs once per load, because a is set back to null at the end of this block.
        if (a != null && a.isDone)
        {
            AudioListener.volume = 1;
            // Advances the daylight clock by a random amount between 480 and 720.
            DaylightCycle.AddTime(UnityEngine.Random.Range(480f, 720f));
            RaceProgression.UpdateEventEnabled();
            AudioListener.pause = false;
            ArrayPrefs.SetBool("Busted", false);
            CarPhysics.PlayerTransform.position = t.position;
            CarPhysics.PlayerTransform.rotation = t.rotation;
            CarPhysics.Player.attachedRigidbody.velocity = Vector3.zero;
            CarPhysics.Player.attachedRigidbody.angularVelocity = Vector3.zero;
            CarPhysics.Player.enabled = true;
            CarPhysics.Player.Enabled = true;
            CarDamage.player.BroadcastMessage("Repair");
            WreckCam.Deactivate();

            startBlackout = Time.unscaledTime;
            GameObjectExtension.FindGameObject("Canvas").SetActive(true);
            PauseMenuHandler.Enabled = true;
            PauseMenuHandler.pauseMenuHandler.UnPause();
            TrafficSpawner.CanSpawn = true;
            Time.timeScale = 1f;
            a = null;
            MusicPlayer.instance.PlayRandom();

            // The station's camera sweep turns off player control again until it finishes.
            PoliceStation.PoliceStations[stationIndex].Activate();

            ParkedCarSpawner.SpawnAll();
        }
    }
}
