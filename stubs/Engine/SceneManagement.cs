// Engine stand-in: UnityEngine.SceneManagement and AsyncOperation. The scene list in build order
// is the project's data (ProjectSettings/EditorBuildSettings.txt, shipped with the game). A
// loaded scene holds what its builder (StandIn.SceneContents) and the code create in it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal int m_FramesLeft;
        internal int m_Frames;
        internal bool m_Done;
        public bool isDone { get { return m_Done; } }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed;
        internal void Finish()
        {
            m_Done = true;
            progress = 1;
            completed?.Invoke(this);
        }
        internal static AsyncOperation Done() { var op = new AsyncOperation(); op.Finish(); return op; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    /// <summary>
    /// A Scene here offers only name, buildIndex, isLoaded and GetRootGameObjects. Unity's Scene
    /// also has path, rootCount, IsValid and other members.
    /// </summary>
    public struct Scene
    {
        internal int m_Handle;
        public string name { get { return SceneManager.Info(this)?.Name; } }
        public int buildIndex { get { return SceneManager.Info(this)?.BuildIndex ?? -1; } }
        public bool isLoaded { get { return SceneManager.Info(this)?.Loaded ?? false; } }
        public GameObject[] GetRootGameObjects()
        {
            Scene self = this;
            return StandIn.LiveGameObjects().Where(g => g.transform.parent == null && g.m_Scene == self && !g.m_Building).ToArray();
        }
        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
        public override bool Equals(object o) { return o is Scene s && s.m_Handle == m_Handle; }
        public override int GetHashCode() { return m_Handle; }

        /// <summary>Where DontDestroyOnLoad puts objects, and where prefabs and loaded assets live.</summary>
        internal static readonly Scene DontDestroy = new Scene { m_Handle = -1 };
        internal static readonly Scene Assets = new Scene { m_Handle = -2 };
    }

    public static class SceneManager
    {
        internal class SceneInfo { public string Name; public int BuildIndex; public bool Loaded; }

        static readonly Dictionary<int, SceneInfo> s_Scenes = new Dictionary<int, SceneInfo>();
        static readonly List<Scene> s_Loaded = new List<Scene>();
        static readonly List<(AsyncOperation op, Action run)> s_Queue = new List<(AsyncOperation, Action)>();
        static Scene s_Active;
        static int s_NextHandle;
        static List<string> s_Build;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        /// <summary>The scene list in build order, read from the project's data.</summary>
        static List<string> Build
        {
            get
            {
                if (s_Build != null) return s_Build;
                string file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "EditorBuildSettings.txt");
                s_Build = File.Exists(file)
                    ? File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")).ToList()
                    : new List<string>();
                return s_Build;
            }
        }
        internal static int BuildIndexOf(string name)
        {
            int i = Build.IndexOf(name);
            if (i < 0) i = Build.FindIndex(n => Path.GetFileNameWithoutExtension(n) == name);
            return i;
        }

        internal static SceneInfo Info(Scene s)
        {
            if (s.m_Handle == -1) return new SceneInfo { Name = "DontDestroyOnLoad", BuildIndex = -1, Loaded = true };
            return s_Scenes.TryGetValue(s.m_Handle, out SceneInfo i) ? i : null;
        }

        internal static void Reset()
        {
            s_Scenes.Clear(); s_Loaded.Clear(); s_Queue.Clear();
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            s_Active = NewScene("", -1);
            StandIn.SceneForNewObjects = s_Active;
        }

        static Scene NewScene(string name, int index)
        {
            var s = new Scene { m_Handle = ++s_NextHandle };
            s_Scenes[s.m_Handle] = new SceneInfo { Name = name, BuildIndex = index, Loaded = true };
            s_Loaded.Add(s);
            return s;
        }

        public static int sceneCount { get { return s_Loaded.Count; } }
        public static Scene GetSceneAt(int index) { return s_Loaded[index]; }
        public static Scene GetActiveScene() { return s_Active; }
        public static bool SetActiveScene(Scene scene)
        {
            if (!s_Loaded.Contains(scene)) return false;
            Scene old = s_Active;
            s_Active = scene;
            StandIn.SceneForNewObjects = scene;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneByName(string name) { return s_Loaded.FirstOrDefault(s => Info(s).Name == name); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(BuildIndexOf(sceneName), sceneName, mode, 0); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Queue(sceneBuildIndex, null, mode, 0); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        /// <summary>
        /// Here an asynchronous load always takes three frames, whatever the scene holds, so
        /// progress climbs 0.3, 0.6, 0.9 before activation. In Unity the time depends on the
        /// scene's content.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(BuildIndexOf(sceneName), sceneName, mode, 3); }

        static AsyncOperation Queue(int index, string asked, LoadSceneMode mode, int frames)
        {
            if (index < 0 || index >= Build.Count)
            {
                Debug.LogError("Scene '" + (asked ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            string name = Path.GetFileNameWithoutExtension(Build[index]);
            var op = new AsyncOperation { m_FramesLeft = frames, m_Frames = frames };
            s_Queue.Add((op, () => Activate(name, index, mode)));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return Unload(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene) { return Unload(scene); }
        static AsyncOperation Unload(Scene scene)
        {
            if (!s_Loaded.Contains(scene) || s_Loaded.Count <= 1) return null;
            // An unload here always completes one frame later, however much the scene holds.
            var op = new AsyncOperation { m_FramesLeft = 1, m_Frames = 1 };
            s_Queue.Add((op, () => Remove(scene)));
            return op;
        }

        static void Remove(Scene scene)
        {
            if (!s_Loaded.Contains(scene)) return;
            foreach (GameObject root in scene.GetRootGameObjects()) root.DestroyNow();
            s_Loaded.Remove(scene);
            Info(scene).Loaded = false;
            if (s_Active == scene) SetActiveScene(s_Loaded[0]);
            sceneUnloaded?.Invoke(scene);
        }

        static void Activate(string name, int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                Scene[] old = s_Loaded.ToArray();
                foreach (GameObject go in StandIn.LiveGameObjects())
                    if (go.transform.parent == null && go.m_Scene != Scene.DontDestroy && go.m_Scene != Scene.Assets && !go.m_Destroyed)
                        go.DestroyNow();
                s_Loaded.Clear();
                foreach (Scene s in old) { Info(s).Loaded = false; sceneUnloaded?.Invoke(s); }
                Scene previous = s_Active;
                s_Active = NewScene(name, index);
                StandIn.SceneForNewObjects = s_Active;
                activeSceneChanged?.Invoke(previous, s_Active);
                // Each load writes a line to the log here. Unity logs nothing when a scene loads.
                Debug.Log("Loaded scene \"" + name + "\" (" + index + ")");
                Populate(s_Active, name);
                foreach (Object mb in StandIn.FindAll(typeof(MonoBehaviour), false)) Messages.Call(mb, "OnLevelWasLoaded", index, true);
                sceneLoaded?.Invoke(s_Active, mode);
            }
            else
            {
                Scene scene = NewScene(name, index);
                Debug.Log("Loaded scene \"" + name + "\" (" + index + ") additively");
                StandIn.SceneForNewObjects = scene;
                try
                {
                    Populate(scene, name);
                    sceneLoaded?.Invoke(scene, mode);
                }
                finally { StandIn.SceneForNewObjects = s_Active; }
            }
        }

        static void Populate(Scene scene, string name)
        {
            if (!StandIn.SceneContents.TryGetValue(name, out Action<Scene> build)) return;
            try { build(scene); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Moves the load queue on by one frame; called by the frame loop.</summary>
        internal static void Process()
        {
            while (s_Queue.Count > 0)
            {
                var (op, run) = s_Queue[0];
                if (op.m_FramesLeft > 0)
                {
                    op.m_FramesLeft--;
                    op.progress = 0.9f * (op.m_Frames - op.m_FramesLeft) / op.m_Frames;
                    return;
                }
                if (!op.allowSceneActivation) { op.progress = 0.9f; return; }
                s_Queue.RemoveAt(0);
                run();
                op.Finish();
            }
        }
    }
}
