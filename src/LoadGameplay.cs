/*
 * Picks the first scene, once per component. With neither starter car owned it loads the showroom.
 * Otherwise "In Garage", true by default, loads this LoadLevel's level, and false loads the world
 * directly.
 */
using UnityEngine;

public class LoadGameplay : MonoBehaviour {
    bool loaded;
    public void loadLevel()
    {
        if (loaded) return;
        loaded = true;
        if (!ArrayPrefs.GetBool("OwnsCar0", false) && !ArrayPrefs.GetBool("OwnsCar1", false))
        {
            LoadLevel load = GetComponent<LoadLevel>();
            load.LevelToLoad = "Showroom";
            load.loadLevel();
            return;
        }
        if (ArrayPrefs.GetBool("In Garage", true))
        {
            GetComponent<LoadLevel>().loadLevel(true);
        }
        else
        {
            PersistentWorld.instance.LoadDirect();
        }
    }
}
