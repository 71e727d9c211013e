/*
 * Lets the player cycle through, buy and apply entries from an inspector-set Part list for one
 * category of one car. The chosen index is stored under CarName plus the category name, and each
 * ownership flag under that key plus the index. Revert reloads the saved choice. SetCustomizations
 * pushes the current entry into ApplyCustomizations. Initialize claims the static instance for the
 * matching category, and DeInitialize releases it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Upgrader : MonoBehaviour
{
    public static Upgrader instance;
    public string CarName;
    public PartType partType;
    /// <summary>
    /// Currently shown entry of Upgrades; Next and Previous keep it inside the array.
    /// </summary>
    public int Index;

    [SerializeField]
    public enum PartType
    {
        Grip,
        Power,
        Drivetrain,
        Gearbox,
        Braking,
        Nitro
    }

    [System.Serializable]
    public struct Part
    {
        public float EnhancementAmount;

        public string partName;
        public int cost;

        [Header("Gearbox Only")]
        public CarPhysics.Gear[] AdditionalGears;
        public bool ReplaceGears;
    }

    public Part[] Upgrades = new Part[1];

    /// <summary>
    /// The Unity editor calls this when the component is added or reset; it names the first entry.
    /// </summary>
    private void Reset()
    {
        Upgrades[0].partName = "Stock";
    }

    /// <summary>
    /// Each enable outside the showroom reloads the saved choice and reapplies it.
    /// </summary>
    void OnEnable()
    {
        if (Showroom.IsShowroom)
            return;

        Revert();
    }

    /// <summary>
    /// Several Upgraders may receive this call; only the one whose partType matches becomes
    /// instance.
    /// </summary>
    public void Initialize(PartType p)
    {
        if (p != partType)
            return;

        instance = this;
    }

    /// <summary>
    /// Wraps around: with 3 entries, Next from 2 gives 0, and Previous from 0 gives 2.
    /// </summary>
    public void Next()
    {
        Index++;
        while (Index >= Upgrades.Length)
            Index -= Upgrades.Length;
    }

    public void Previous()
    {
        Index--;
        while (Index < 0)
            Index += Upgrades.Length;
    }

    /// <summary>
    /// Loads the saved index (0 if none), marks entry 0 as owned, then pushes the entry's values.
    /// </summary>
    public void Revert()
    {
        Index = PlayerPrefs.GetInt(CarName + (partType.ToString()), 0);
        SetPartOwned(CarName + partType.ToString() + 0);

        SetCustomizations();
    }

    /// <summary>
    /// On a successful charge the index is saved and Revert reapplies it. Otherwise the
    /// InsufficientFunds object is shown.
    /// </summary>
    public void Purchase()
    {
        SetPartOwned(CarName + partType.ToString() + Index);
        if (StatsManager.manager.Purchase(Upgrades[Index].cost))
        {
            PlayerPrefs.SetInt(CarName + (partType.ToString()), Index);
            Revert();
        }
        else
        {
            GameObjectExtension.Find("InsufficientFunds").SetActive(true);
        }
    }

    /// <summary>
    /// Saves and applies the shown entry without charging.
    /// </summary>
    public void ApplyCurrent()
    {
        PlayerPrefs.SetInt(CarName + (partType.ToString()), Index);
        SetCustomizations();
    }

    /// <summary>
    /// Gearbox entries copy their gear list and replace flag. Every other category writes
    /// EnhancementAmount into its single field.
    /// </summary>
    public void SetCustomizations()
    {
        float Percent = Upgrades[Index].EnhancementAmount;
        switch (partType)
        {
            case PartType.Gearbox:
                ApplyCustomizations.Gears = Upgrades[Index].AdditionalGears;
                ApplyCustomizations.ReplaceGears = Upgrades[Index].ReplaceGears;
                break;
            case PartType.Braking:
                ApplyCustomizations.Braking = Percent;
                break;
            case PartType.Drivetrain:
                ApplyCustomizations.Clutch = Percent;
                break;
            case PartType.Grip:
                ApplyCustomizations.Grip = Percent;
                break;
            case PartType.Nitro:
                ApplyCustomizations.Nitro = Percent;
                break;
            case PartType.Power:
                ApplyCustomizations.Power = Percent;
                break;
        }
    }

    public void DeInitialize()
    {
        Revert();
        instance = null;
    }

    public static bool OwnsPart(string key)
    {
        return PlayerPrefs.GetInt(key, 0) == 1;
    }

    /// <summary>
    /// Ownership is stored as 1 and flushed with PlayerPrefs.Save at once.
    /// </summary>
    public static void SetPartOwned(string key)
    {
        PlayerPrefs.SetInt(key, 1);
        PlayerPrefs.Save();
    }
}
