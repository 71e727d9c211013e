using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "new tier unlocked" window. RaceResults calls Show on Continue after a tier's last race was
/// won, which clears "ShownTier"; showing it sets the flag again.
/// </summary>
public class NewTierUnlock : MonoBehaviour
{
    public GameObject Window;
    public Text TierText;

    public void Show()
    {
        ArrayPrefs.SetBool("ShownTier", true);
        PlayerPrefs.Save();
        if (TierText)
            TierText.text = "Tier " + RaceProgression.GetTier() + " Unlocked!";
        if (Window)
            Window.SetActive(true);
    }
}
