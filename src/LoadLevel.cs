/*
 * Loads scenes, fading music first and showing an optional loading-screen prefab. The first
 * LoadLevel to start stores its prefab in the static loadingScreen, which the static loadLevel
 * uses. The latest async load is kept in loading.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadLevel : MonoBehaviour {
    public string LevelToLoad;
    public GameObject LoadingScreen;
    public static AsyncOperation loading;
    public static GameObject loadingScreen;
    public bool LoadOnEnable;
    bool canLoad = true;

    void Start()
    {
        if (!loadingScreen)
        {
            loadingScreen = LoadingScreen;
        }
    }
    void OnEnable()
    {
        if(LoadOnEnable)
        {
            loadLevel();
        }
    }
    public void loadLevel(bool allowSceneActivation = true)
    {
        // Each component loads at most once. Every UI Selectable is disabled so no more clicks
        // reach menus during the load.
        if (!canLoad) return;
        canLoad = false;
        var selectables = FindObjectsOfType<UnityEngine.UI.Selectable>();
        for (int i = 0; i < selectables.Length; i++)
        {
            selectables[i].enabled = false;
        }
        MusicPlayer.fadeOut();
        if (LoadingScreen)
        {
            Instantiate(LoadingScreen);
            loading = SceneManager.LoadSceneAsync(LevelToLoad);
            // With false, Unity holds the loaded scene until allowSceneActivation becomes true.
            loading.allowSceneActivation = allowSceneActivation;    
        }
        else
        {
            SceneManager.LoadScene(LevelToLoad);
        }
    }
    public static void loadLevel(string LevelToLoad, bool allowSceneActivation = true)
    {
        MusicPlayer.fadeOut();
        if (loadingScreen)
        {
            Instantiate(loadingScreen);
            loading = SceneManager.LoadSceneAsync(LevelToLoad);
            loading.allowSceneActivation = allowSceneActivation;
        }
        else
        {
            SceneManager.LoadScene(LevelToLoad);            
        }
    }
}
