/*
 * Builds small scenes in code and drives four level-building components through their inspector
 * actions: a static shadow caster, a finder and remover of a named material, a top-down decal UV
 * projector and a waypoint recorder fed by a driven car. The first three tests shape their
 * hierarchies with Part and Material, then call the actions in the order a level builder would,
 * checking the scene after each. The recorder test instead spawns the player's car and records
 * while it drives.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

/// <summary>The level-building tools, through their inspector actions.</summary>
public class LevelToolTests : JobTest
{
    /// <summary>
    /// Adds a child that keeps its local transform (worldPositionStays false) and shares the given
    /// mesh. The materials fill the renderer's slots in order, so a multi-material part has one
    /// slot per material.
    /// </summary>
    static MeshRenderer Part(Transform parent, string name, Mesh mesh, params Material[] materials)
    {
        GameObject part = new GameObject(name);
        part.transform.SetParent(parent, false);
        part.AddComponent<MeshFilter>().sharedMesh = mesh;
        MeshRenderer renderer = part.AddComponent<MeshRenderer>();
        renderer.sharedMaterials = materials;
        return renderer;
    }

    /// <summary>
    /// The RenderType tag is set only when asked for. The shadow test tags brick "Opaque" and glass
    /// "Transparent", then expects them in the caster's Opaque and NonOpaque lists.
    /// </summary>
    static Material Material(string name, string renderType = null)
    {
        Material material = new Material(Shader.Find("Standard")) { name = name };
        if (renderType != null) material.SetOverrideTag("RenderType", renderType);
        return material;
    }

    [Fact]
    public void ShadowCasterIsCreatedReplacedAndReverted()
    {
        Material brick = Material("Brick", "Opaque"), glass = Material("Glass", "Transparent"), shadow = Material("Shadow");
        GameObject block = new GameObject("Block");
        CreateStaticShadowCaster caster = block.AddComponent<CreateStaticShadowCaster>();
        caster.OpaqueShadowMaterial = shadow;
        MeshRenderer walls = Part(block.transform, "Walls", new Mesh(), brick, glass);
        walls.transform.localPosition = new Vector3(3, 0, 4);
        MeshRenderer low = Part(block.transform, "WallsLow", new Mesh(), brick);
        block.AddComponent<LODGroup>().SetLODs(new[] { new LOD(0.5f, new Renderer[] { walls }), new LOD(0.1f, new Renderer[] { low }) });

        // Create runs twice, and the next assert checks that the second run leaves a single
        // Shadows object rather than adding another.
        caster.Create();
        caster.Create();
        Transform shadows = block.transform.Find("Shadows");
        Assert.Equal(1, block.GetComponentsInChildren<Transform>().Count(t => t.name == "Shadows"));
        // Only one copy exists, named after Walls, the first LOD's renderer; WallsLow gets none.
        MeshRenderer copy = Assert.Single(shadows.GetComponentsInChildren<MeshRenderer>());
        Assert.Equal("Walls", copy.name);
        // Walls sits at (3, 0, 4) locally, so matching world positions shows the copy was placed
        // where the original is.
        Assert.Equal(walls.transform.position, copy.transform.position);
        Assert.Same(walls.GetComponent<MeshFilter>().sharedMesh, copy.GetComponent<MeshFilter>().sharedMesh);
        Assert.Same(brick, Assert.Single(caster.Opaque).material);
        Assert.Same(glass, Assert.Single(caster.NonOpaque).material);

        // After Replace, the copy's opaque slot holds the shadow material and the glass slot is
        // kept, giving {shadow, glass}. The copy only casts shadows, and both LOD renderers stop
        // casting.
        caster.Replace();
        Assert.Equal(new[] { shadow, glass }, copy.sharedMaterials);
        Assert.Equal(ShadowCastingMode.ShadowsOnly, copy.shadowCastingMode);
        Assert.False(copy.receiveShadows);
        Assert.Equal(ShadowCastingMode.Off, walls.shadowCastingMode);
        Assert.Equal(ShadowCastingMode.Off, low.shadowCastingMode);
        Assert.Same(block.transform, shadows.parent);

        // Revert removes the Shadows object and turns casting back on for both LODs.
        caster.Revert();
        Assert.Null(block.transform.Find("Shadows"));
        Assert.Equal(ShadowCastingMode.On, walls.shadowCastingMode);
        Assert.Equal(ShadowCastingMode.On, low.shadowCastingMode);
    }

    [Fact]
    public void StupidMaterialsAreFoundAndRemoved()
    {
        Material stupid = Material("Stupid"), good = Material("Good");
        GameObject level = new GameObject("Level");
        MeshRenderer a = Part(level.transform, "A", new Mesh(), stupid);
        MeshRenderer b = Part(level.transform, "B", new Mesh(), stupid);
        // B is inactive yet still expected in the found list, while C, with a material of another
        // name, is not.
        b.gameObject.SetActive(false);
        MeshRenderer c = Part(level.transform, "C", new Mesh(), good);
        FindStupidMaterials finder = level.AddComponent<FindStupidMaterials>();
        finder.StupidMaterial = "Stupid";

        finder.Find();
        Assert.Equal(new[] { "A", "B" }, finder.IdiotMaterials.Select(g => g.name).OrderBy(n => n));
        finder.DeleteAll();
        Assert.Empty(finder.IdiotMaterials);
        // Unity's == reports destroyed objects as null, so this checks that DeleteAll removed A
        // and B.
        Assert.True(a == null && b == null);
        Assert.NotNull(c);
    }

    [Fact]
    public void DecalUVsAreProjectedFromAbove()
    {
        Material paint = Material("Paint"), decal = Material("Decal"), glass = Material("Glass");
        GameObject car = new GameObject("Car");
        DecalUVs uvs = car.AddComponent<DecalUVs>();
        uvs.material = paint;
        uvs.replacementMaterial = decal;
        // The roof (top, zoom 1) over a sill (bottom, zoom 2), 2 wide and 4 long.
        Mesh roof = new Mesh { vertices = new[] { new Vector3(-1, 1, -2), new Vector3(1, 1, 2) }, uv = new Vector2[2] };
        // The expected uv2 values fit u = 0.5 + x·zoom/4 and v = 0.5 + z·zoom/8. For the sill at
        // zoom 2, (0, 0, 1) gives (0.5, 0.75).
        Mesh sill = new Mesh { vertices = new[] { new Vector3(-1, 0, -2), new Vector3(0, 0, 1) }, uv = new Vector2[2] };
        Mesh window = new Mesh { vertices = new[] { new Vector3(5, 5, 5) }, uv = new Vector2[1] };
        MeshFilter roofFilter = Part(car.transform, "Roof", roof, paint).GetComponent<MeshFilter>();
        MeshFilter sillFilter = Part(car.transform, "Sill", sill, paint).GetComponent<MeshFilter>();
        MeshFilter windowFilter = Part(car.transform, "Window", window, glass).GetComponent<MeshFilter>();

        uvs.Generate();

        Assert.Equal(new[] { new Vector2(0.25f, 0.25f), new Vector2(0.75f, 0.75f) }, roofFilter.sharedMesh.uv2);
        Assert.Equal(new[] { new Vector2(0f, 0f), new Vector2(0.5f, 0.75f) }, sillFilter.sharedMesh.uv2);
        // The window uses glass rather than paint, so its mesh gets no uv2.
        Assert.Empty(windowFilter.sharedMesh.uv2);
        // The roof mesh built here still has no uv2 while its filter's mesh does, so Generate gave
        // the filter a new mesh instead of writing into this one.
        Assert.Empty(roof.uv2);
        // Two meshes are recorded, for the roof and the sill; the glass window is left out.
        Assert.Equal(2, uvs.meshes.Count);
    }

    [Fact]
    public void RecordingLaysRaceWaypointsAlongTheDrive()
    {
        GameObject prefab = TestWorld.PlayerCarPrefab();
        prefab.AddComponent<RaceWaypointUtility>();
        CarPhysics car = TestWorld.SpawnPlayer(Vector3.zero, 0, prefab);
        ButtonSelector.ControllerEnabled = true;
        RaceWaypointUtility recorder = car.GetComponent<RaceWaypointUtility>();

        // The car drives for 2 s and then coasts for 0.6 s, so the recording covers both throttle
        // and coasting.
        recorder.StartRecording();
        StandIn.SetAxis("TriggerRight", 1f);
        StandIn.RunSeconds(2f);
        StandIn.SetAxis("TriggerRight", 0f);
        StandIn.RunSeconds(0.6f);
        recorder.StopRecording();
        List<RaceWaypoints> path = RaceWaypointUtility.Waypoints;
        int count = path.Count;
        StandIn.RunSeconds(1f);
        // The count holds after another second, showing StopRecording ended the laying of
        // waypoints.
        Assert.Equal(count, path.Count);
        Assert.InRange(count, 8, 10);
        for (int i = 0; i < count - 1; i++)
        {
            Assert.Equal("Waypoint" + i, path[i].name);
            // Each waypoint links to the next one both by transform (next) and by component
            // (next1).
            Assert.Same(path[i + 1].transform, path[i].next);
            Assert.Same(path[i + 1], path[i].next1);
            Assert.True(path[i + 1].transform.position.z > path[i].transform.position.z);
        }
        // Five above the ground, straight down the road, the box from side to side where no wall is hit.
        Assert.All(path, waypoint => Assert.Equal(5, waypoint.transform.position.y, 3));
        Assert.All(path, waypoint => Assert.Equal(0, waypoint.transform.position.x, 2));
        Assert.Equal("Waypoints", path[0].transform.parent.name);
        Assert.Equal(new Vector3(202, 10, 10), path[0].GetComponent<BoxCollider>().size);
        // No limit where the throttle was down, a limit where the car coasted.
        Assert.Equal(-1, path[1].maxSpeed);
        Assert.InRange(path[count - 1].maxSpeed, 1f, 200f);

        // Rewinding to the third waypoint drops the rest and puts the car back there.
        recorder.resetFrame = 3;
        recorder.ResumeFromPoint();
        Assert.Equal(3, path.Count);
        // The car is put 5 below the third waypoint, which matches the height of 5 that waypoints
        // sit above the ground.
        Assert.Equal(path[2].transform.position - new Vector3(0, 5, 0), car.transform.position);
        StandIn.Step();
        // The hierarchy is checked only after a step, because Unity removes destroyed objects at
        // the frame's end while the list shrinks at once.
        Assert.Equal(3, GameObject.Find("Waypoints").transform.childCount);
    }
}
