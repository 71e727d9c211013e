/// <summary>
/// Ends the race as not finished: unpauses, flags results, resets player progress, and shows the
/// results screen.
/// </summary>
public class DNF {
    public static void EndRace()
    {
        PauseMenuHandler.pauseMenuHandler.UnPause();
        RaceResults.DNF = true;
        RaceProgress.player.progress = 0;
        GameObjectExtension.FindGameObject("Canvas").SetActive(false);
        GameObjectExtension.FindGameObject("RaceResults").SetActive(true);
    }
}
