using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's state is global, as in the engine itself: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the jobs' tests: every test starts the player afresh (the game's statics, the engine
/// stand-in's objects, scenes, time and input) with PlayerPrefs in an empty folder of its own.
/// </summary>
public abstract class JobTest : IDisposable
{
    protected readonly string PrefsFolder;

    protected JobTest()
    {
        PrefsFolder = Path.Combine(Path.GetTempPath(), "game-tests", GetType().Name + "-" + Guid.NewGuid().ToString("N"));
        StandIn.ReloadStatics(typeof(CarPhysics).Assembly);
        StandIn.Reset(PrefsFolder);
    }

    public void Dispose()
    {
        StandIn.Reset();
        try { Directory.Delete(PrefsFolder, true); } catch (IOException) { }
    }
}
