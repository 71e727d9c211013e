using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The pause menu's quit button. Outside a race it saves the world and returns to the main menu,
/// where Play resumes the saved world. During a race it abandons the race as did-not-finish; the
/// EndRace button, shown only while racing, does the same. Disabling this component (the tutorial
/// does) blocks both.
/// </summary>
public class QuitButton : MonoBehaviour
{
    public GameObject EndRace;

    void Start()
    {
        Button button = GetComponent<Button>();
        if (button)
            button.onClick.AddListener(Quit);
        button = EndRace ? EndRace.GetComponent<Button>() : null;
        if (button)
            button.onClick.AddListener(Quit);
    }

    void Update()
    {
        if (EndRace)
            EndRace.SetActive(RaceInitializer.instance);
    }

    public void Quit()
    {
        if (!enabled)
            return;
        if (RaceInitializer.instance)
        {
            DNF.EndRace();
            return;
        }
        PersistentWorld.Save();
        // Time and sound are restored here, as the next scene does not do it.
        PauseMenuHandler.pauseMenuHandler.ForceUnPause();
        LoadLevel.loadLevel("AnimatedMenu", true);
    }
}
