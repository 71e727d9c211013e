/*
 * Runs the wrecked sequence. It saves a respawn at the nearest garage and shows the canvas after 6
 * seconds. It fades the screen and audio to black between 10 and 12 seconds, then at 12 seconds
 * pauses audio and loads the Menu scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class WreckedEffect : MonoBehaviour {

    public GameObject canvas;

    public static WreckedEffect instance;

    Image blackout;

    void Start()
    {
        StartCoroutine(Wrecked());

        // Only the first instance is kept, and a later one removes this component.
        if (WreckedEffect.instance)
        {
            Destroy(this);
        }
        else
        {
            WreckedEffect.instance = this;
        }

        PlayerPrefs.SetInt("Race", -1);
        ArrayPrefs.SetBool("SaveRace", false);
        ArrayPrefs.SetBool("FinishedCountdown", false);
        ArrayPrefs.SetBool("Wrecked", true);

        blackout = GameObjectExtension.FindGameObject("Blackout").GetComponent<Image>();
    }

    void OnDestroy()
    {
        if (WreckedEffect.instance == this)
        {
            WreckedEffect.instance = null;

            AudioListener.pause = true;
            // Volume goes back to 1 so the lowered volume from the fade does not persist, while
            // audio is left paused.
            AudioListener.volume = 1;
        }
    }

    float counter;

    void Update()
    {
        counter += Time.deltaTime;

        float lerp = counter - 10;
        lerp /= 2;

        // For example, at 11 seconds lerp is 0.5, giving a half-black screen and half volume; at
        // 12 the screen is fully black and silent.
        if (lerp > 0)
        {
            blackout.enabled = true;
            blackout.color = Color.black * lerp;
            AudioListener.volume = 1 - lerp;
        }
    }

    IEnumerator Wrecked()
    {
        EnterGarage garage = EnterGarage.Garages[0];

        float dist = (EnterGarage.Garages[0].transform.position - CarPhysics.PlayerTransform.position).sqrMagnitude;

        // Keeps the garage with the smallest squared distance to the player; Garages must not be
        // empty, since index 0 is read first.
        for (int i = 0; i < EnterGarage.Garages.Count; i++)
        {
            float temp = (EnterGarage.Garages[i].transform.position - CarPhysics.PlayerTransform.position).sqrMagnitude;

            if (temp < dist)
            {
                dist = temp;
                garage = EnterGarage.Garages[i];
            }
        }

        PlayerPrefs.SetFloat("Time", DaylightCycle.instance.time + 12);
        ArrayPrefs.SetVector3("SpawnPosition", garage.spawnLocation.position);
        ArrayPrefs.SetVector3("SpawnRotation", garage.spawnLocation.eulerAngles);
        ArrayPrefs.SetBool("In Garage", true);

        yield return new WaitForSeconds(6);

        canvas.SetActive(true);

        yield return new WaitForSeconds(6);

        AudioListener.pause = true;

        if (MusicPlayer.instance)
        {
            Destroy(MusicPlayer.instance.gameObject);
        }

        LoadLevel.loadLevel("Menu", true);
    }
}
