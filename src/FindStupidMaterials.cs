/*
 * Runs in the editor to gather every MeshRenderer, including inactive ones and assets, whose
 * shared material is named StupidMaterial, and can destroy their objects.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class FindStupidMaterials : MonoBehaviour
{
    public string               StupidMaterial;
    public List <GameObject>    IdiotMaterials = new List <GameObject>();

    public void Find()
    {
        MeshRenderer [] allMeshes = Resources.FindObjectsOfTypeAll(typeof(MeshRenderer)) as MeshRenderer [];

        for (int i = 0; i < allMeshes.Length; i ++)
        {
            // Find appends without clearing, so a second call lists the same objects again;
            // DeleteAll's null check skips the repeats once destroyed.
            if (allMeshes[i].sharedMaterial != null && allMeshes[i].sharedMaterial.name == StupidMaterial)
            IdiotMaterials.Add(allMeshes[i].gameObject);
        }
    }

    public void ClearList()
    {
        IdiotMaterials.Clear();
    }

    public void DeleteAll()
    {
        for (int i = 0; i < IdiotMaterials.Count; i ++)
            if (IdiotMaterials[i] != null)
                DestroyImmediate(IdiotMaterials[i].gameObject);
        
        IdiotMaterials.Clear();
    }
}
