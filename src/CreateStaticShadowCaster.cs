/*
 * Builds shadow-casting copies of every mesh under this object's root so the originals can stop
 * casting shadows. Create destroys earlier copies, duplicates each renderer into a static
 * "Shadows" child, and groups every copied material slot by material into the Opaque or NonOpaque
 * list. Each group's shaderMode can be edited before Replace applies the modes to the copies,
 * makes the surviving copies shadow-only and turns shadow casting off on the other renderers under
 * the root. Revert destroys the copies and turns shadow casting on everywhere.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CreateStaticShadowCaster : MonoBehaviour
{
    /// <summary>
    /// Opaque swaps the slot to OpaqueShadowMaterial, Unchanged keeps the original material, and
    /// Destroy deletes the copy's whole object.
    /// </summary>
    [HideInInspector]
    public enum ShaderMode
    {
        Opaque,
        Unchanged,
        Destroy
    }

    [System.Serializable]
    public struct ShadowMat
    {
        public Material material;
        public ShaderMode shaderMode;
        /// <summary>
        /// meshRenderers and rendererIndex are parallel lists: entry j names a copy and the slot on
        /// it that holds this material. One renderer appears twice if the material fills two of its
        /// slots.
        /// </summary>
        public List<MeshRenderer> meshRenderers;
        public List<int> rendererIndex;

        public ShadowMat(Material mat, ShaderMode shaderDrawingMode)
        {
            material = mat;
            shaderMode = shaderDrawingMode;
            meshRenderers = new List<MeshRenderer>();
            rendererIndex = new List<int>();
        }
    }

    public List<ShadowMat> Opaque = new List<ShadowMat>();
    public List<ShadowMat> NonOpaque = new List<ShadowMat>();

    public Material OpaqueShadowMaterial;
    public GameObject ShadowParent;

    public void Create()
    {
        //reset mats
        Opaque.Clear();
        NonOpaque.Clear();

        //delete any previous shadows
        if (ShadowParent)
        {
            // Removing old copies before the scan below keeps them from being copied again.
            DestroyImmediate(ShadowParent);
        }

        //create new
        ShadowParent = new GameObject();
        Transform t = ShadowParent.transform;
        t.parent = this.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        ShadowParent.name = "Shadows";
        ShadowParent.isStatic = true;

        //go through all meshrends that exist
        MeshRenderer[] meshRenderers = transform.root.GetComponentsInChildren<MeshRenderer>();

        // The renderer array is taken before any copies are added, so new copies are never
        // revisited.
        for (int i = 0; i < meshRenderers.Length; i++)
        {
            MeshFilter filter = meshRenderers[i].GetComponent<MeshFilter>();
            if (!filter) { continue; }

            // A renderer listed in LOD 0 is kept even if it is also in later levels. One found
            // only in later levels is skipped, and one under a group but in no level is kept.
            LODGroup group = meshRenderers[i].GetComponentInParent<LODGroup>();
            if(group != null)
            {
                LOD[] lods = group.GetLODs();
                bool isFirstLOD = false;
                bool isUnderLOD = false;
                for (int j = 0; j < lods.Length; j++)
                {
                    if(lods[j].renderers.Contains(meshRenderers[i]))
                    {
                        if(j == 0)
                        {
                            isFirstLOD = true;
                        }
                        else
                        {
                            isUnderLOD = true;
                        }

                    }
                }
                // if only under LOD and not also at 0, skip
                if(isUnderLOD && !isFirstLOD)
                {
                    continue;
                }
            }

            //dupe mesh
            Transform go = new GameObject().transform;
            go.gameObject.name = meshRenderers[i].gameObject.name;
            go.parent = t;
            go.gameObject.isStatic = true;
            go.position = meshRenderers[i].transform.position;
            go.rotation = meshRenderers[i].transform.rotation;
            go.localScale = meshRenderers[i].transform.lossyScale;
            go.gameObject.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
            MeshRenderer mr = go.gameObject.AddComponent<MeshRenderer>();
            mr.sharedMaterials = meshRenderers[i].sharedMaterials;

            //associate with mats
            for (int j = 0; j < mr.sharedMaterials.Length; j++)
            {
                Material mat = mr.sharedMaterials[j];
                bool addedToExistingMat = false;

                // ShadowMat is a struct, but its lists are reference types, so adding through the
                // indexer's copy still grows the stored group's lists.
                for (int k = 0; k < Opaque.Count; k++)
                {
                    if (Opaque[k].material == mat)
                    {
                        Opaque[k].meshRenderers.Add(mr);
                        Opaque[k].rendererIndex.Add(j);
                        addedToExistingMat = true;
                    }
                }
                for (int k = 0; k < NonOpaque.Count; k++)
                {
                    if (NonOpaque[k].material == mat)
                    {
                        NonOpaque[k].meshRenderers.Add(mr);
                        NonOpaque[k].rendererIndex.Add(j);
                        addedToExistingMat = true;
                    }
                }

                // Each material lives in only one group, so a later slot with the same material
                // joins that group rather than creating a new one.
                if (addedToExistingMat) { continue; }

                // A material whose RenderType tag is not exactly Opaque (fallbacks not searched)
                // starts as Unchanged in NonOpaque.
                bool isOpaque = mat.GetTag("RenderType", false).Equals("Opaque");
                ShadowMat newMat = new ShadowMat(mat, isOpaque ? ShaderMode.Opaque : ShaderMode.Unchanged);
                newMat.meshRenderers.Add(mr);
                newMat.rendererIndex.Add(j);
                if (isOpaque)
                {
                    Opaque.Add(newMat);

                }
                else
                {
                    NonOpaque.Add(newMat);
                }
            }
        }

    }
    public void Replace()
    {
        // Nothing happens until Create has built copies and a replacement material is assigned.
        if (!ShadowParent) { 
            return; 
        }
        if (!OpaqueShadowMaterial) {
            return;
        }
        //For each material
        for (int i = 0; i < Opaque.Count; i++)
        {
            //for every mesh using that material
            for (int j = 0; j < Opaque[i].meshRenderers.Count; j++)
            {
                //destory if its not meant to be seen. our shadow has it, so kill it
                if (Opaque[i].shaderMode == ShaderMode.Destroy)
                {
                    // Unity's null check also catches a copy that is already destroyed, for
                    // example by another Destroy group that shares it.
                    if (Opaque[i].meshRenderers[j])
                        DestroyImmediate(Opaque[i].meshRenderers[j].gameObject);

                    continue;
                }
                // Skips copies destroyed earlier, since this group may share a renderer with a
                // Destroy group handled before it.
                if (!Opaque[i].meshRenderers[j]) { continue; }
                //if its an opaque material, lets swap it to our shadow caster material
                if (Opaque[i].shaderMode == ShaderMode.Opaque)
                {
                    Material[] shareMats = Opaque[i].meshRenderers[j].sharedMaterials;
                    // Only the slot recorded for this entry changes. The array is read, edited and
                    // written back because sharedMaterials hands out a copy.
                    shareMats[Opaque[i].rendererIndex[j]] = OpaqueShadowMaterial;
                    Opaque[i].meshRenderers[j].sharedMaterials = shareMats;
                }
                //should be doing this anyways, since its opaque
                Opaque[i].meshRenderers[j].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
                Opaque[i].meshRenderers[j].receiveShadows = false;
            }
        }

        // NonOpaque groups get the same handling, and a group here whose mode was set to Opaque
        // also receives the replacement material.
        for (int i = 0; i < NonOpaque.Count; i++)
        {
            for (int j = 0; j < NonOpaque[i].meshRenderers.Count; j++)
            {
                if (NonOpaque[i].shaderMode == ShaderMode.Destroy)
                {
                    if (NonOpaque[i].meshRenderers[j])
                        DestroyImmediate(NonOpaque[i].meshRenderers[j].gameObject);

                    continue;
                }
                if (!NonOpaque[i].meshRenderers[j]) { continue; }
                if (NonOpaque[i].shaderMode == ShaderMode.Opaque)
                {
                    Material[] shareMats = NonOpaque[i].meshRenderers[j].sharedMaterials;
                    shareMats[NonOpaque[i].rendererIndex[j]] = OpaqueShadowMaterial;
                    NonOpaque[i].meshRenderers[j].sharedMaterials = shareMats;
                }
                NonOpaque[i].meshRenderers[j].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
                NonOpaque[i].meshRenderers[j].receiveShadows = false;
            }
        }
        // Detaching the copies first keeps the root scan from finding them, so only the other
        // renderers lose shadows and the copies stay shadow-only.
        ShadowParent.transform.parent = null;
        MeshRenderer[] renderers = transform.root.gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (var mr in renderers)
        {
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        ShadowParent.transform.parent = this.transform;
    }
    public void Revert()
    {
        if (!ShadowParent) { return; }
        ShadowParent.transform.parent = null;
        DestroyImmediate(ShadowParent);

        // Sets shadow casting to On for every renderer under the root, whatever mode each one had
        // before Replace.
        MeshRenderer[] renderers = transform.root.gameObject.GetComponentsInChildren<MeshRenderer>();
        foreach (var mr in renderers)
        {
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        }
    }
}
