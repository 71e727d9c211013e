/*
 * Runs the showroom buy button for the car selected in CarChooser. LateUpdate relabels it each
 * frame as owned, locked or priced. StartPurchase opens a confirm or insufficient-funds panel.
 * FinishPurchase charges the price and stores "OwnsCar" plus the car index.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseCar : MonoBehaviour {
    /// <summary>
    /// Both Prices and tier are indexed by CarChooser's index, so each needs an entry for every
    /// car.
    /// </summary>
    public int[] Prices;
    public int[] tier;
    public Text[] text;
    public Text ConfirmationText;
    public Text showText;
    public GameObject ConfirmPurchase;
    public GameObject InsufficientFunds;
    public Color Normal;

    bool lockAllButStarters;

	// Use this for initialization
	void Start () {
        // Until car 0 or car 1 is owned, only those two can be bought.
        lockAllButStarters = !ArrayPrefs.GetBool("OwnsCar0", false) && !ArrayPrefs.GetBool("OwnsCar1", false);
    }
	
	// Update is called once per frame
	void LateUpdate () {
	    if(ArrayPrefs.GetBool("OwnsCar" + CarChooser.instance.index))
        {
            showText.color = Color.black;
            showText.text = "Owned";
        }
        else
        {
            int price = Prices[CarChooser.instance.index];
            // A car is locked while the progression tier is below its tier. For example, a tier 3
            // car unlocks at race progress 30.
            if (RaceProgression.GetTier() < tier[CarChooser.instance.index] || (lockAllButStarters && CarChooser.instance.index>1))
            {
                price = int.MaxValue;
                showText.color = Color.red;
                showText.text = "Locked";
            }
            else
            {
                // Red price text means the balance is short. ConfirmationText is refreshed only in
                // this branch.
                bool success = StatsManager.manager.GetTotalMoney() >= price;
                showText.text = string.Format("Buy for ${0}", price);
                if (success)
                {
                    showText.color = Normal;
                }
                else
                {
                    showText.color = Color.red;
                }
                ConfirmationText.text = string.Format("Buy this vehicle for ${0}?", price);
            }
        } 
	}
    public void StartPurchase()
    {
        int price = Prices[CarChooser.instance.index];
        if (ArrayPrefs.GetBool("OwnsCar" + CarChooser.instance.index))
        {
            return;
        }
        if (StatsManager.manager.GetTotalMoney() >= price)
        {
            ConfirmPurchase.SetActive(true);
        }
        else
        {
            InsufficientFunds.SetActive(true);
        }
    }
    public void FinishPurchase()
    {
        StatsManager.manager.Purchase(Prices[CarChooser.instance.index]);
        ArrayPrefs.SetBool("OwnsCar" + CarChooser.instance.index, true);
        Back();
    }
    public void Back()
    {
        ConfirmPurchase.SetActive(false);
        InsufficientFunds.SetActive(false);
    }
}
