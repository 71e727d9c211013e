/// <summary>
/// Holds the world's biome ids: Chunk.biome and Chunk.Biome hold them as ints, and
/// BiomeTextures.materials is indexed by them. The default biome is 0.
/// </summary>
public static class GameObject_Root
{
    public enum Biomes
    {
        Default = 0,
        sugarCrush = 1
    }
}
