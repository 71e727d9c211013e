// The start: the engine's part of starting the game, on the engine stand-in. The engine loads the
// first scene of the build (the startup scene), whose objects are created here as the scene file
// would; InitializeGame then starts everything else. Runs frames, prints every scene load and log
// line, and stops once the startup has moved on to the next scene or the game quits.
//
//   dotnet run --project start -- returning   a returning player (starter car 0 owned)
//   dotnet run --project start -- first       a first run (no car owned: Skip starts the tutorial)
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1 || args[0] != "first" && args[0] != "returning")
        {
            Console.Error.WriteLine("usage: Start first|returning");
            return 2;
        }
        // PlayerPrefs of its own, empty at every start.
        string prefs = Path.Combine(Path.GetTempPath(), "game-start", args[0]);
        if (Directory.Exists(prefs)) Directory.Delete(prefs, true);
        StandIn.Reset(prefs);
        if (args[0] == "returning")
        {
            ArrayPrefs.SetBool("OwnsCar0", true);
            PlayerPrefs.Save();
        }

        StandIn.SceneContents["Startup"] = BuildStartup;
        string reached = null;
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.buildIndex != 0) reached = scene.name; };
        SceneManager.LoadScene(0);
        int frames = 0;
        while (reached == null && !StandIn.QuitRequested && frames < 120 / StandIn.FrameTime)
        {
            StandIn.Frame();
            frames++;
        }
        if (reached != null)
            Console.WriteLine("The startup moved on to \"" + reached + "\" after " + Time.unscaledTime.ToString("F2") + " s.");
        else
            Console.WriteLine(StandIn.QuitRequested ? "The game quit." : "The startup did not move on.");
        return reached != null || StandIn.QuitRequested ? 0 : 1;
    }

    /// <summary>The startup scene's objects, with the fields the scene file sets.</summary>
    public static void BuildStartup(Scene scene)
    {
        GameObject loadingScreen = StandIn.Prefab("LoadingScreen", root => root.AddComponent<Canvas>());

        GameObject canvas = new GameObject("Canvas", typeof(Canvas));
        GameObject permission = Child(canvas, "ReadPermissionWindow", false);
        GameObject error = Child(canvas, "Error", false);
        GameObject skip = Child(canvas, "Skip", true);
        Button skipButton = skip.AddComponent<Button>();

        GameObject startup = new GameObject("InitializeGame");
        startup.SetActive(false);
        InitializeGame game = startup.AddComponent<InitializeGame>();
        game.ReadPermissionWindow = permission;
        game.Error = error;
        game.SkipButton = skip;
        skipButton.onClick.AddListener(game.Skip);
        LoadLevel load = startup.AddComponent<LoadLevel>();
        load.LoadingScreen = loadingScreen;
        PersistentWorld world = startup.AddComponent<PersistentWorld>();
        world.LoadingScreen = loadingScreen;
        startup.SetActive(true);
    }

    static GameObject Child(GameObject parent, string name, bool active)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        child.SetActive(active);
        return child;
    }
}
