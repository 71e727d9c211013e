using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The open world streams its 1000-unit zones ("zone(x,y)", -3..3 on each axis)
/// around the player's car.</summary>
public class StreamingTests : JobTest
{
    CarPhysics player;

    void OpenWorld(int startX = 0)
    {
        // Each zone scene holds its chunk with its trigger volume.
        for (int x = -3; x <= 3; x++)
            for (int y = -3; y <= 3; y++)
            {
                Chunk.zoneID id = new Chunk.zoneID(x, y);
                StandIn.SceneContents["zone(" + x + "," + y + ")"] = scene => City.Make<Chunk>("Chunk(" + id.x + "," + id.y + ")", c =>
                {
                    c.ZoneID = id;
                    BoxCollider volume = TestWorld.Child(c.gameObject, "Volume", new Vector3(id.x * 1000, 0, id.y * 1000)).AddComponent<BoxCollider>();
                    volume.isTrigger = true;
                    volume.size = new Vector3(1000, 400, 1000);
                });
            }
        SceneManager.LoadScene("OpenWorld");
        StandIn.Step();
        TestWorld.Ground(10000);
        City.Managers();
        City.Make<MemoryManager>("MemoryManager");
        City.Make<PersistentWorld>("PersistentWorld");
        player = TestWorld.SpawnPlayer(new Vector3(startX * 1000 + 10, 0, 10));
        // As the player spawns: the block around its zone.
        Chunk.ForceLoadChunks(new Chunk.zoneID(startX, 0));
        Assert.True(StandIn.RunUntil(() => Loaded().SequenceEqual(Block(startX, 0)), 60));
    }

    static string[] Loaded()
    {
        return Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name)
            .Where(n => n.StartsWith("zone")).OrderBy(n => n).ToArray();
    }

    /// <summary>The zones of the build within one zone of the centre.</summary>
    static string[] Block(int cx, int cy)
    {
        return (from x in Enumerable.Range(cx - 1, 3) from y in Enumerable.Range(cy - 1, 3)
                where x >= -3 && x <= 3 && y >= -3 && y <= 3
                select "zone(" + x + "," + y + ")").OrderBy(n => n).ToArray();
    }

    [Fact]
    public void CrossingIntoTheNextZoneLoadsTheZonesAheadAndUnloadsThoseBehind()
    {
        OpenWorld();
        player.transform.position = new Vector3(1000, 0, 10);
        // Each chunk tests for the player every quarter second, from a second after it starts.
        StandIn.RunSeconds(1.5f);
        // The zones behind go at once; those ahead come one by one through the memory manager.
        Assert.Equal(6, Loaded().Length);
        Assert.True(StandIn.RunUntil(() => Loaded().SequenceEqual(Block(1, 0)), 600));
        Assert.True(Chunk.currentID == new Chunk.zoneID(1, 0));
        Assert.Equal(9, Chunk.Chunks.Count);
    }

    [Fact]
    public void SetCentralChunkMovesTheCentreAtOnceAndStopsAtTheMapEdge()
    {
        OpenWorld(-2);
        City.Make<SetCentralChunk>("SetCentralChunk", s => s.zoneID = new Chunk.zoneID(-3, 0));
        StandIn.Step(5);
        Assert.Equal(Block(-3, 0), Loaded());
        Assert.Equal(6, Loaded().Length);
        Assert.True(Chunk.currentID == new Chunk.zoneID(-3, 0));
    }
}
