// Engine stand-in: UnityEngine.Application. A desktop platform; Quit sends OnApplicationQuit
// and stops the run loop at the end of the frame; the build is never vouched for as genuine.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, Android = 11, LinuxPlayer = 13 }
    public enum ThreadPriority { Low = 0, BelowNormal = 1 }

    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        /// <summary>The stand-in can run the check, and never vouches for a build.</summary>
        public static bool genuineCheckAvailable { get { return true; } }
        public static bool genuine { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        public static string dataPath { get { return Folder("Data"); } }
        static string Folder(string name)
        {
            string path = Path.Combine(PlayerPrefs.Folder, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static bool CanStreamedLevelBeLoaded(string levelName) { return SceneManagement.SceneManager.BuildIndexOf(levelName) >= 0; }

        public static void Quit()
        {
            if (StandIn.QuitRequested) return;
            StandIn.QuitRequested = true;
            Debug.Log("Application.Quit");
            foreach (Object o in StandIn.FindAll(typeof(MonoBehaviour), false)) Messages.Call(o, "OnApplicationQuit");
            PlayerPrefs.Save();
        }
        internal static void Reset() { targetFrameRate = -1; backgroundLoadingPriority = ThreadPriority.BelowNormal; }
    }
}
