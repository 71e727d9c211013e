/*
 * On load, halves the screen resolution, keeps the current fullscreen mode and keeps this object
 * across scene loads.
 */
using UnityEngine;

public class setScreenRes : MonoBehaviour {
	

	void Awake () 
	{
        Screen.SetResolution(Screen.currentResolution.width / 2, Screen.currentResolution.height / 2, Screen.fullScreen);
        DontDestroyOnLoad(gameObject);
    }
}
