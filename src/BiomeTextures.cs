/*
 * Swaps a material on child meshes to match the current biome. Awake records every renderer slot,
 * including those on inactive children, that uses materials[0]. Each OnEnable then replaces those
 * slots with materials[Chunk.Biome], so materials must be ordered by biome index.
 */
using UnityEngine;
using System.Collections.Generic;

public class BiomeTextures : MonoBehaviour
{
    List<matType> Renderers = new List<matType>();
    public Material[] materials;

    private void Awake()
    {
        var renderers = GetComponentsInChildren<MeshRenderer>(true);

        for (int i = 0; i < renderers.Length; i++)
        {
            var mats = renderers[i].sharedMaterials;
	        for(int j = 0;j < mats.Length; j++)
            {
                if (mats[j] == materials[0])
                {
                    matType newMat = new matType(renderers[i], j);
                    Renderers.Add(newMat);
                }
            }
        }
    }

    private void OnEnable()
    {
        for (int i = 0; i < Renderers.Count; i++)
        {
            var mats = Renderers[i].meshRenderer.sharedMaterials;
            mats[Renderers[i].index] = materials[Chunk.Biome];
            // Only the slot index recorded in Awake is replaced; the renderer's other slots keep
            // their current materials.
            Renderers[i].meshRenderer.materials = mats;
        }
    }

    private void OnDestroy()
    {
        for (int i = 0; i < Renderers.Count; i++)
        {
            Renderers[i].meshRenderer = null;
        }
        Renderers.Clear();
    }

    /// <summary>
    /// Pairs a renderer with the slot index that holds the biome material.
    /// </summary>
    public class matType
    {
        public MeshRenderer meshRenderer;
        public int index;

        public matType(MeshRenderer M, int i)
        {
            meshRenderer = M;
            index = i;
        }
    }
}
