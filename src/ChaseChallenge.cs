using UnityEngine;

/// <summary>
/// The chase challenge that RaceProgression sets every ten races (progress 5, 15, 25 …). While it
/// is pending the next event stays hidden and the race results keep showing the "ChaseChallenge"
/// notice. It is met by escaping a chase or by wrecking a pursuing car; either clears both flags
/// and brings the next event back.
/// </summary>
public static class ChaseChallenge
{
    private const string Pending = "ChaseChallenge";
    private const string Notice = "ShowChallenge";
    /// <summary>
    /// The player escaped a chase (ChaseManager.StopChase).
    /// </summary>
    public static void Escape(float chaseTime, int fine)
    {
        if (!ArrayPrefs.GetBool(Pending, false))
            return;
        Complete();
    }

    /// <summary>
    /// A pursuing car was wrecked (CarDamage); it counts only during the player's chase.
    /// </summary>
    public static void Complete46()
    {
        if (!ArrayPrefs.GetBool(Pending, false) || !ChaseManager.isPlayerWanted)
            return;
        Complete();
    }

    private static void Complete()
    {
        ArrayPrefs.SetBool(Pending, false);
        ArrayPrefs.SetBool(Notice, false);
        PlayerPrefs.Save();
        GameObject notice = GameObjectExtension.Find("ChaseChallenge");
        if (notice)
            notice.SetActive(false);
        // Shows the frontier event again, where the world's events are loaded.
        if (Object.FindObjectOfType<RaceProgression>() && CarPhysics.Player)
            RaceProgression.UpdateEventEnabled();
    }
}
