/*
 * Charges the busted fine and animates it on screen. Start reads the fine from ChaseUI, caps it at
 * the player's total money and deducts it through StatsManager. LateUpdate shows the old balance
 * and full fine for 4 seconds, then counts the fine down into the balance over the next 4.
 */
using UnityEngine;
using UnityEngine.UI;

public class BustedCash : MonoBehaviour
{
    public Text BustedFine;
    public Text bustedCash;

    private int currentCash, fine;

    // Use this for initialization
    void Start ()
    {
        if(ChaseUI.instance == null)
        {
            Debug.LogError("No chaseUI!");
        }

        currentCash = StatsManager.manager.GetTotalMoney();
        // Example: with 300 cash and a 500 fine the remainder is negative, so the fine becomes 300
        // and the player ends at 0.
        int remainingCash = currentCash - ChaseUI.instance.fine;
        if (remainingCash < 0)
        {
            fine = currentCash;
        }
        else
        {
            fine = ChaseUI.instance.fine;
        }
        StatsManager.manager.PurchaseOverride(fine);

    }

    float StartTime = -1;
	void LateUpdate () {
        if (!BustedFine.gameObject.activeInHierarchy) return;
        int cash = 0;
        int fee = 0;
        // The timer starts on the first frame the fine text is active in the hierarchy, not at
        // Start.
        if (StartTime < 0) StartTime = Time.time;
        float timeElapsed = Time.time - StartTime;
        if(timeElapsed > 4)
        {
            timeElapsed = (timeElapsed - 4)/4;
            // Mathf.Lerp clamps its factor, so from 8 seconds on the fee shows 0 and the cash
            // shows currentCash minus fine.
            int remainingFine = Mathf.FloorToInt(Mathf.Lerp(fine, 0, timeElapsed));
            int cutawayFine = fine - remainingFine;
            cash = currentCash - cutawayFine;
            fee = remainingFine;
        }
        else
        {
            cash = currentCash;
            fee = fine;
        }
        bustedCash.text = "$" + cash.ToString("N0");
        BustedFine.text = "$" + fee.ToString("N0");
	}
}
