/*
 * Keeps reputation and money in PlayerPrefs, saving after each write. Money reads as DefaultMoney
 * when unset. Start keeps the first instance across scene loads as manager and removes the
 * component from later ones.
 */
using UnityEngine;

public class StatsManager : MonoBehaviour {
    public static StatsManager manager;
    public const int DefaultMoney = 15500;
    public const int MaxReputation = 1000000;

    public static int getLevel()
    {
        if (GetReputation() < 400) return 1;
        // Integer division comes before the root: 950 gives 9, root 3, level 3. The under-400 case
        // keeps reputation 0 to 99 from giving level 0.
        return Mathf.FloorToInt(Mathf.Sqrt(GetReputation() / 100));
    }
    public static int getLevel(int currentReputation)
    {
        if (currentReputation < 400) return 1;
        return Mathf.FloorToInt(Mathf.Sqrt(currentReputation / 100));
    }
    public static int GetReputationAtLevel(int level)
    {
        // Inverse of getLevel: level 3 needs 900 reputation, and levels 1 and below need none.
        if (level <= 1) return 0;
        return level * level * 100;
    }

	// Use this for initialization
	void Start () {
        if (manager)
        {
            // Only this component is destroyed; the duplicate's game object stays.
            Destroy(this);
            return;
        }
        else
        {
            DontDestroyOnLoad(gameObject);
            manager = this;
        }
	}
    public static void AddReputation(int rep)
    {
        // Kept within 0..MaxReputation.
        PlayerPrefs.SetInt("Reputation", Mathf.Clamp(GetReputation() + rep, 0, MaxReputation));
        PlayerPrefs.Save();
    }
    public static void SubtractReputation(int rep)
    {
        // Never below 0; RaceResults already caps a loss at the reputation earned within the level.
        PlayerPrefs.SetInt("Reputation", Mathf.Clamp(GetReputation() - rep, 0, MaxReputation));
        PlayerPrefs.Save();
    }
    public static int GetReputation()
    {
        return PlayerPrefs.GetInt("Reputation", 0);
    }
    public static void AddCash(int cash)
    {
        int money = PlayerPrefs.GetInt("Money", DefaultMoney);
        // No bound, so a negative amount subtracts.
        money += cash;
        PlayerPrefs.SetInt("Money", money);
        PlayerPrefs.Save();
    }
    public void AddMoney(int Money)
    {
        AddCash(Money);     
    }
    public int GetTotalMoney()
    {
        int money = PlayerPrefs.GetInt("Money", DefaultMoney);
        return money;
    }
    public bool Purchase(int Cost)
    {
        int money = PlayerPrefs.GetInt("Money", DefaultMoney);
        money -= Cost;
        // With 15500 held and a cost of 20000 the result is -4500, so nothing is saved and false
        // is returned.
        if (money < 0)
        {
            return false;
        }
        PlayerPrefs.SetInt("Money", money);
        PlayerPrefs.Save();
        return true;
    }
    public bool PurchaseOverride(int Cost)
    {
        int money = PlayerPrefs.GetInt("Money", DefaultMoney);
        money -= Cost;
        if (money < 0)
        {
            PlayerPrefs.SetInt("Money", 0);
            PlayerPrefs.Save();
            return false;
        }
        PlayerPrefs.SetInt("Money", money);
        PlayerPrefs.Save();
        return true;
    }
}
