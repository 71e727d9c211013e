using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

/// <summary>J40: the level-building tools, through their inspector actions.</summary>
public class LevelToolTests : JobTest
{
    static MeshRenderer Part(Transform parent, string name, Mesh mesh, params Material[] materials)
    {
        GameObject part = new GameObject(name);
        part.transform.SetParent(parent, false);
        part.AddComponent<MeshFilter>().sharedMesh = mesh;
        MeshRenderer renderer = part.AddComponent<MeshRenderer>();
        renderer.sharedMaterials = materials;
        return renderer;
    }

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

        caster.Create();
        caster.Create();
        Transform shadows = block.transform.Find("Shadows");
        Assert.Equal(1, block.GetComponentsInChildren<Transform>().Count(t => t.name == "Shadows"));
        MeshRenderer copy = Assert.Single(shadows.GetComponentsInChildren<MeshRenderer>());
        Assert.Equal("Walls", copy.name);
        Assert.Equal(walls.transform.position, copy.transform.position);
        Assert.Same(walls.GetComponent<MeshFilter>().sharedMesh, copy.GetComponent<MeshFilter>().sharedMesh);
        Assert.Same(brick, Assert.Single(caster.Opaque).material);
        Assert.Same(glass, Assert.Single(caster.NonOpaque).material);

        caster.Replace();
        Assert.Equal(new[] { shadow, glass }, copy.sharedMaterials);
        Assert.Equal(ShadowCastingMode.ShadowsOnly, copy.shadowCastingMode);
        Assert.False(copy.receiveShadows);
        Assert.Equal(ShadowCastingMode.Off, walls.shadowCastingMode);
        Assert.Equal(ShadowCastingMode.Off, low.shadowCastingMode);
        Assert.Same(block.transform, shadows.parent);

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
        b.gameObject.SetActive(false);
        MeshRenderer c = Part(level.transform, "C", new Mesh(), good);
        FindStupidMaterials finder = level.AddComponent<FindStupidMaterials>();
        finder.StupidMaterial = "Stupid";

        finder.Find();
        Assert.Equal(new[] { "A", "B" }, finder.IdiotMaterials.Select(g => g.name).OrderBy(n => n));
        finder.DeleteAll();
        Assert.Empty(finder.IdiotMaterials);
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
        Mesh sill = new Mesh { vertices = new[] { new Vector3(-1, 0, -2), new Vector3(0, 0, 1) }, uv = new Vector2[2] };
        Mesh window = new Mesh { vertices = new[] { new Vector3(5, 5, 5) }, uv = new Vector2[1] };
        MeshFilter roofFilter = Part(car.transform, "Roof", roof, paint).GetComponent<MeshFilter>();
        MeshFilter sillFilter = Part(car.transform, "Sill", sill, paint).GetComponent<MeshFilter>();
        MeshFilter windowFilter = Part(car.transform, "Window", window, glass).GetComponent<MeshFilter>();

        uvs.Generate();

        Assert.Equal(new[] { new Vector2(0.25f, 0.25f), new Vector2(0.75f, 0.75f) }, roofFilter.sharedMesh.uv2);
        Assert.Equal(new[] { new Vector2(0f, 0f), new Vector2(0.5f, 0.75f) }, sillFilter.sharedMesh.uv2);
        Assert.Empty(windowFilter.sharedMesh.uv2);
        Assert.Empty(roof.uv2);
        Assert.Equal(2, uvs.meshes.Count);
    }
}
