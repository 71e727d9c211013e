/*
 * Shows a tutorial window, by activating Window and hiding this object, once the condition chosen
 * by ConditionsToMeet holds. Conditions 1 and 2 check first-time flags once in Start. Conditions 3
 * to 5 poll with InvokeRepeating until they fire or find their flag cleared. Any other value shows
 * the window whenever no starter car is owned.
 */
using UnityEngine;

public class TutorialWindow : MonoBehaviour {
    public GameObject Window;
    /* 0 = no starter car owned
     * 1 = first time in garage
     * 2 = first time in world
     * 3 = first damage taken
     * 4 = first cop encounter
     * 5 = first race finished
     */
    public int ConditionsToMeet;

    /// <summary>
    /// isInEvent as seen by the previous Check5 call.
    /// </summary>
    bool lastBool;

	// Use this for initialization
	void Start () {
        bool show = false;
        switch (ConditionsToMeet)
        {
            case 1:
                if (ArrayPrefs.GetBool("NewToGarage", true)) show = true;
                // The flag is cleared at once, so this window appears only on the first Start
                // ever.
                ArrayPrefs.SetBool("NewToGarage", false);
                break;
            case 2:
                if (ArrayPrefs.GetBool("TheWorld", true)) show = true;
                ArrayPrefs.SetBool("TheWorld", false);
                break;
            case 3:
                if (ArrayPrefs.GetBool("HealthTips", true))
                    InvokeRepeating("Check3", 5, 5);
                break;
            case 4:
                if (ArrayPrefs.GetBool("CopTips", true))
                    InvokeRepeating("Check4", 1, 1);
                break;
            case 5:
                if (ArrayPrefs.GetBool("RaceUnlock", true))
                    InvokeRepeating("Check5", 1f, 1f);
                break;
            default:
                if (!ArrayPrefs.GetBool("OwnsCar0", false) && !ArrayPrefs.GetBool("OwnsCar1", false))
                {
                    show = true;
                }
                break;
        }
        if (show)
        {
            Window.SetActive(true);
            gameObject.SetActive(false);
        }
	}
    void Check3()
    {
        if (!CarDamage.player) return;
        if (ArrayPrefs.GetBool("HealthTips", true))
        {
            // Below 1000 health the tip shows and its flag is cleared for good.
            if (CarDamage.player.currentHealth < 1000)
            {
                Window.SetActive(true);
                gameObject.SetActive(false);
                CancelInvoke();
                ArrayPrefs.SetBool("HealthTips", false);
            }
        }
        else
        {
            CancelInvoke();
        }
    }
    void Check4()
    {
        if (!ChaseManager.player) return;
        if (ArrayPrefs.GetBool("CopTips", true))
        {
            ArrayPrefs.SetBool("CopTips", false);
            Window.SetActive(true);
            gameObject.SetActive(false);
        }
        // Polling stops once a chase player exists, whether or not the tip was still due.
        CancelInvoke();
    }
    void Check5()
    {
        if (ArrayPrefs.GetBool("RaceUnlock", true))
        {
            // Fires on the change from in an event to out of one. lastBool starts false, so never
            // having been in an event never triggers it.
            if (!StartEventManager.isInEvent && lastBool != StartEventManager.isInEvent)
            {
                ArrayPrefs.SetBool("RaceUnlock", false);
                Window.SetActive(true);
                gameObject.SetActive(false);
                CancelInvoke();
            }
        }
        else
        {
            CancelInvoke();
        }
        lastBool = StartEventManager.isInEvent;
    }
}
