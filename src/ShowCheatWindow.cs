/*
 * A hidden cheat menu: alternating button inputs open a window whose buttons grant money, cars and
 * race progress, make the car heavier, repair it and remove pursuers.
 */
using UnityEngine;

public class ShowCheatWindow : MonoBehaviour
{
    public GameObject cheatWindow;
    int CheatProgress = 0;
    public static readonly int[] SpecialCars = new int[] { 98, 99 };

    public void ResetProgress()
    {
        CheatProgress = 0;
    }
    /// <summary>
    /// Inputs must alternate false, true, false and so on, starting with false. Any wrong input
    /// restarts progress at 0, and the 21st correct input opens the window and resets progress.
    /// </summary>
    public void Increment(bool b)
    {
        if (b == (CheatProgress % 2 == 1))
        {
            CheatProgress++;
        }
        else
        {
            CheatProgress = 0;
        }

        if (CheatProgress > 20)
        {
            CheatProgress = 0;
            cheatWindow.SetActive(true);
        }
    }
    public void UnlockAllThings()
    {
        StatsManager.manager.AddMoney(10000000);
        // Marks car indexes 0 to 99 as owned.
        for (int i = 0; i < 100; i++)
        {
            ArrayPrefs.SetBool("OwnsCar" + i, true);
        }
    }
    public void HeavyCar()
    {
        CarPhysics.Player.attachedRigidbody.mass = CarPhysics.Player.attachedRigidbody.mass * 10;
        // Disabling and then re-enabling the component runs its OnDisable and OnEnable after the
        // mass change.
        CarPhysics.Player.enabled = false;
        CarPhysics.Player.enabled = true;
    }
    public void Repair()
    {
        CarDamage.player.Repair();
    }
    public void GetSpecialCars()
    {
        for (int i = 0; i < SpecialCars.Length; i++)
        {
            ArrayPrefs.SetBool("OwnsCar" + SpecialCars[i], true);
        }
    }
    public void SetRace10()
    {
        RaceProgression.SetProgress(10);
    }
    public void SetRace20()
    {
        RaceProgression.SetProgress(20);
    }
    public void SetRace30()
    {
        RaceProgression.SetProgress(30);
    }
    public void SetRace40()
    {
        RaceProgression.SetProgress(40);
    }
    public void SetRace50()
    {
        RaceProgression.SetProgress(50);
    }
    public void LoseCops()
    {
        // Acts only while the player is wanted, and destroys each pursuer's whole object.
        if (ChaseManager.isPlayerWanted == false) { return; }
        for (int i = 0; i < ChaseManager.player.Pursuers.Count; i++)
        {
            Destroy(ChaseManager.player.Pursuers[i].gameObject);
        }
    }
}
