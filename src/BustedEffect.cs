/*
 * Runs the busted sequence. Start clears race-related prefs, marks the player as busted and starts
 * a coroutine that shows the busted UI at 6 s, the restart UI at 7 s, and at 17 s asks
 * BustedRespawn to respawn before destroying itself. Meanwhile Update fades in the blackout and
 * fades out the audio between 16 and 17 s. The coroutine waits in scaled time and the fade uses
 * unscaled time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class BustedEffect : MonoBehaviour
{
    static BustedEffect instance;
    Image blackout;
    public GameObject BustedStuff, RestartStuff;
    float counter;

    // Use this for initialization
    void Start()
    {
        StartCoroutine(Busted());
        // A duplicate removes only this component, and the coroutine started above stops with it.
        if (instance)
        {
            Destroy(this);
        }
        else
            instance = this;

        PlayerPrefs.SetInt("Race", -1);
        ArrayPrefs.SetBool("SaveRace", false);
        ArrayPrefs.SetBool("FinishedCountdown", false);
        ArrayPrefs.SetBool("Busted", true);
        blackout = GameObjectExtension.FindGameObject("Blackout").GetComponent<Image>();
    }

    void Update()
    {
        counter += Time.unscaledDeltaTime;
        if(counter > 16)
        {
            blackout.enabled = true;
            // At counter 16.5 the blackout is half-transparent black and the volume is 0.5.
            blackout.color = Color.black * (counter - 16);
            AudioListener.volume = Mathf.Clamp01(17 - counter);
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    IEnumerator Busted()
    {
        yield return new WaitForSeconds(6f);
        BustedStuff.SetActive(true);
        yield return new WaitForSeconds(1f);
        RestartStuff.SetActive(true);
        yield return new WaitForSeconds(10f);
        BustedRespawn.instance.Bust();
        Destroy(gameObject);
    }
}
