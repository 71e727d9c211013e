/*
 * Sets Time.timeScale when the object wakes or is enabled, depending on the flags. In pause mode
 * it also stops audio and blocks the pause menu, and OnDisable undoes that.
 */
using UnityEngine;

public class SetTimeScale : MonoBehaviour
{
    public bool setOnEnable = false;
    public bool Pause = false;
	public float newTimeScale = 1.0f;
	public bool setOnSceneLoad = true;
	
    public void SetTime()
    {
        if(Pause)
        {
            Time.timeScale = 0;
            AudioListener.pause = true;
            PauseMenuHandler.Enabled = false;
        }
        else
        {
            Time.timeScale = newTimeScale;
        }
    }

	void Awake ()
	{
	    if (setOnSceneLoad)
            SetTime();
	}

    void OnEnable()
    {
        if(setOnEnable)
            SetTime();
    }
    void OnDisable()
    {
        if(Pause)
        {
            PauseMenuHandler.Enabled = true;
            AudioListener.pause = false;
            // Resumes at scale 1 regardless of newTimeScale, then unpauses the pause menu only if
            // one exists and is paused.
            Time.timeScale = 1;
            if (!PauseMenuHandler.pauseMenuHandler)
                return;
            if (PauseMenuHandler.isPaused)
                PauseMenuHandler.pauseMenuHandler.UnPause();
        }
    }
}
