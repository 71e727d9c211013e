/*
 * Each Chunk streams a 3×3 block of zone scenes around the zone the player's car occupies. On
 * Start it joins the static Chunks registry and caches its trigger box's world bounds. It then
 * polls the car position every 0.25 s, and once the car is inside, loadChunks makes it the centre.
 * Zones outside the new block are dropped from the registry and unloaded, and missing neighbours
 * are queued on MemoryManager. forceSetCenter does the same but loads synchronously, while the
 * static ForceLoadChunks rebuilds the whole block around any coordinate. All of these share
 * Chunks, currentID, Biome and loadEnabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Chunk : MonoBehaviour
{
    /// <summary>
    /// Grid coordinate of a zone, set per chunk in the inspector; equality compares both x and y.
    /// </summary>
    [System.Serializable]
    public struct zoneID
    {
        public int x;
        public int y;

        public zoneID(int X, int Y)
        {
            x = X;
            y = Y;
        }

        public static bool operator ==(zoneID a, zoneID b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(zoneID a, zoneID b)
        {
            return a.x != b.x || (a.y != b.y);
        }
    }

    /// <summary>
    /// Registry of live chunks: added in Start, removed in OnDestroy and also removed directly when
    /// a chunk is unloaded for being out of range.
    /// </summary>
    public static List<Chunk> Chunks = new List<Chunk>();

    /// <summary>
    /// Linear search on both coordinates; returns null when no registered chunk has that
    /// coordinate.
    /// </summary>
    public static Chunk getChunkByID(zoneID id)
    {
        for (int i = 0; i < Chunks.Count; i++)
        {
            if (Chunks[i].ZoneID.x == id.x && Chunks[i].ZoneID.y == id.y)
            {
                return Chunks[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Null until the chunk whose ZoneID equals currentID has run Start.
    /// </summary>
    public static Chunk getCurrent()
    {
        return getChunkByID(currentID);
    }

    public int biome;
    /// <summary>
    /// Biome of the centre chunk, copied from the instance field biome whenever a chunk becomes or
    /// already is the centre.
    /// </summary>
    public static int Biome;
    public zoneID ZoneID;
    /// <summary>
    /// Centre of the loaded 3×3 block; the range tests and load loops are all relative to it.
    /// </summary>
    public static zoneID currentID;
    /// <summary>
    /// When false, loadChunks, forceSetCenter and ForceLoadChunks load and unload nothing.
    /// </summary>
    public static bool loadEnabled = true;
    public BoxCollider boxCollider;
    /// <summary>
    /// World-space bounds of the trigger box, captured once in Start because the box itself is
    /// deactivated afterwards.
    /// </summary>
    private Bounds B;

    private void Start()
    {
        if (SceneManager.GetActiveScene().buildIndex != SpawnPlayer.GameplayID)
        {
            UnloadScene(string.Format("Zone({0},{1})", ZoneID.x, ZoneID.y));
        }

        // Backward scan for another registered chunk with the same GameObject name; a match logs
        // an error and requests unloading of this chunk's own scene.
        for (int i = Chunks.Count - 1; i > -1; i--)
        {
            if (Chunks[i].gameObject.name.Equals(gameObject.name))
            {
                Debug.LogError("Multiple chunks of name " + gameObject.name);
                SceneManager.UnloadSceneAsync(gameObject.scene);
            }
        }

        Chunks.Add(this);

        if (boxCollider == null)
        {
            // The true argument also searches inactive children, so a box that starts disabled is
            // still found.
            boxCollider = GetComponentInChildren<BoxCollider>(true);
        }

        if (boxCollider != null)
        {
            // The collider is enabled first because Unity reports empty bounds for a disabled
            // collider. Its object is then deactivated and the reference dropped, so only B is
            // used from here on. Polling of Test begins after 1 s and repeats every 0.25 s.
            // Without a box no polling starts, so this chunk never makes itself the centre.
            boxCollider.enabled = true;
            B = (boxCollider).bounds;
            boxCollider.gameObject.SetActive(false);
            boxCollider = null;
            InvokeRepeating("Test", 1, 0.25f);
        }
        // Chunks loaded by ForceLoadChunks already see themselves as centre here, because
        // currentID was set before their scenes loaded.
        if (currentID.x == ZoneID.x && currentID.y == ZoneID.y)
        {
            Biome = biome;
        }
    }

    /// <summary>
    /// Point-in-box test against the player's car; it runs on every poll, but loadChunks returns
    /// quickly once this chunk is already the centre.
    /// </summary>
    private void Test()
    {
        if (B.Contains(CarPhysics.PlayerTransform.position))
        {
            loadChunks();
        }
    }

    private void OnDestroy()
    {
        Chunks.Remove(this);
    }

    public void UnloadScene(string sceneName)
    {
        // UnloadSceneAsync returns null when the named scene cannot be unloaded; that case is only
        // logged.
        AsyncOperation async = SceneManager.UnloadSceneAsync(sceneName);
        if (async == null)
        {
            Debug.LogError("What the fuck?");
        }
    }

    public void LoadScene(string sceneName)
    {
        // Loading is deferred to MemoryManager's queue instead of starting at once.
        MemoryManager.instance.AddSceneToQueue(sceneName);
    }

    public void loadChunks()
    {
        // Biome is published even when loading is disabled.
        Biome = biome;
        if (!loadEnabled)
        {
            return;
        }
        if (currentID.x != ZoneID.x || currentID.y != ZoneID.y)
        {
            // Iterates backwards because entries are removed during the loop. With the centre at
            // (5,2), chunks with x 4..6 and y 1..3 stay, and a chunk at (7,2) is removed and
            // "zone(7,2)" unloaded.
            for (int i = Chunks.Count - 1; i > -1; i--)
            {
                bool inrange = Chunks[i].ZoneID.x >= ZoneID.x - 1 && Chunks[i].ZoneID.x <= ZoneID.x + 1 &&
                         Chunks[i].ZoneID.y >= ZoneID.y - 1 && Chunks[i].ZoneID.y <= ZoneID.y + 1;
                if (!inrange)
                {
                    var cacheID = Chunks[i].ZoneID;
                    var cacheChunk = Chunks[i];
                    Chunks.Remove(cacheChunk);
                    UnloadScene("zone(" + cacheID.x + "," + cacheID.y + ")");
                }
            }
            
            MemoryManager.forceClearMemory = true;

            // Visits the nine cells around the centre, skipping any that are already registered
            // and any whose scene is not in the build. For example, centre (0,0) covers x and y
            // from -1 to 1.
            for (int i = ZoneID.x - 1; i < ZoneID.x + 2; i++)
            {
                for (int y = ZoneID.y - 1; y < ZoneID.y + 2; y++)
                {
                    bool generate = true;
                    for (int c = 0; c < Chunks.Count; c++)
                    {
                        if (Chunks[c].ZoneID.x == i && Chunks[c].ZoneID.y == y)
                        {
                            generate = false;
                        }
                    }

                    var levelName = "zone(" + i + "," + y + ")";
                    if(generate && Application.CanStreamedLevelBeLoaded(levelName))
                    {
                        LoadScene(levelName);
                    }
                }
            }
            
            Biome = biome;
            // currentID is written last, so the inequality check above only lets the first poll
            // inside a box do work.
            currentID = ZoneID;
        }
    }

    public void forceSetCenter()
    {
        Biome = biome;
        if (!loadEnabled)
        {
            return;
        }
        // Same steps as loadChunks, except missing neighbours are loaded immediately and
        // additively rather than through MemoryManager's queue.
        if (currentID.x != ZoneID.x || currentID.y != ZoneID.y)
        {
            for (int i = Chunks.Count - 1; i > -1; i--)
            {
                bool inrange = Chunks[i].ZoneID.x >= ZoneID.x - 1 && Chunks[i].ZoneID.x <= ZoneID.x + 1 &&
                         Chunks[i].ZoneID.y >= ZoneID.y - 1 && Chunks[i].ZoneID.y <= ZoneID.y + 1;
                if (!inrange)
                {
                    var cacheID = Chunks[i].ZoneID;
                    var cacheChunk = Chunks[i];
                    Chunks.Remove(cacheChunk);
                    UnloadScene("zone(" + cacheID.x + "," + cacheID.y + ")");
                }
            }

            MemoryManager.forceClearMemory = true;

            for (int i = ZoneID.x - 1; i < ZoneID.x + 2; i++)
            {
                for (int y = ZoneID.y - 1; y < ZoneID.y + 2; y++)
                {
                    bool generate = true;
                    for (int c = 0; c < Chunks.Count; c++)
                    {
                        if (Chunks[c].ZoneID.x == i && Chunks[c].ZoneID.y == y)
                        {
                            generate = false;
                        }
                    }

                    var levelName = "zone(" + i + "," + y + ")";
                    if (generate && Application.CanStreamedLevelBeLoaded(levelName))
                    {
                        SceneManager.LoadScene(levelName, LoadSceneMode.Additive);
                    }
                }
            }

            Biome = biome;
            currentID = ZoneID;
        }
    }

    /// <summary>
    /// True when ForceLoadChunks has never started a load or its last tracked load has finished.
    /// </summary>
    public static bool canLoad
    {
        get
        {
            if(CurrentOperation == null)
            {
                return true;
            }

            return CurrentOperation.isDone;
        }
    }

    /// <summary>
    /// Only the last LoadSceneAsync started by ForceLoadChunks is kept, so canLoad waits on that
    /// one scene alone.
    /// </summary>
    private static AsyncOperation CurrentOperation;

    /// <summary>
    /// Returns null without doing anything when loading is disabled or the previous forced load is
    /// still running.
    /// </summary>
    public static AsyncOperation ForceLoadChunks(zoneID center)
    {
        if (!loadEnabled)
        {
            return null;
        }

        if (!canLoad)
        {
            return null;
        }

        AsyncOperation Operation = null;

        // Empties the registry and requests unloading of every registered zone, regardless of
        // distance from the new centre.
        while (Chunks.Count > 0)
        {
            for (int i = Chunks.Count - 1; i > -1; i--)
            {
                Chunk chunk = Chunks[i];
                Chunks.Remove(Chunks[i]);
                SceneManager.UnloadSceneAsync("zone(" + chunk.ZoneID.x + "," + chunk.ZoneID.y + ")");
            }
        }

        // Set before the loads start, so each arriving chunk's Start sees itself as centre and
        // publishes its biome.
        currentID = center;
        for (int x = center.x - 1; x < center.x + 2; x++)
        {
            for (int y = center.y - 1; y < center.y + 2; y++)
            {
                string LevelName = "zone(" + x + "," + y + ")";

                if (Application.CanStreamedLevelBeLoaded(LevelName))
                {
                    // With the registry empty, every loadable cell of the 3×3 block is requested.
                    // Operation ends as the last one started, for example zone(center.x+1,
                    // center.y+1) when it exists, or null when none are loadable.
                    Operation = SceneManager.LoadSceneAsync(LevelName, LoadSceneMode.Additive);
                    Operation.allowSceneActivation = true;
                }
            }
        }

        MemoryManager.forceClearMemory = true;

        CurrentOperation = Operation;
        return Operation;
    }
}
