// Engine stand-in: UnityEngine.Application. A desktop platform; Quit sends OnApplicationQuit
// and stops the run loop at the end of the frame; the build is never vouched for as genuine.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isMobilePlatform { get { return false; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        /// <summary>The stand-in can run the check, and never vouches for a build.</summary>
        public static bool genuineCheckAvailable { get { return true; } }
        public static bool genuine { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        public static bool runInBackground { get; set; }
        public static string dataPath { get { return Folder("Data"); } }
        public static string persistentDataPath { get { return Folder("Persistent"); } }
        static string Folder(string name)
        {
            string path = Path.Combine(PlayerPrefs.Folder, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static bool CanStreamedLevelBeLoaded(string levelName) { return SceneManagement.SceneManager.BuildIndexOf(levelName) >= 0; }
        public static bool CanStreamedLevelBeLoaded(int levelIndex) { return levelIndex >= 0 && levelIndex < SceneManagement.SceneManager.sceneCountInBuildSettings; }

        public static void Quit()
        {
            if (StandIn.QuitRequested) return;
            StandIn.QuitRequested = true;
            Debug.Log("Application.Quit");
            foreach (Object o in StandIn.FindAll(typeof(MonoBehaviour), false)) Messages.Call(o, "OnApplicationQuit");
            PlayerPrefs.Save();
        }
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
        internal static void Reset() { targetFrameRate = -1; backgroundLoadingPriority = ThreadPriority.BelowNormal; }
    }
}
