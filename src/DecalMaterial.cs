/*
 * On start, generates decal UVs for child meshes using material, and destroys the returned mesh
 * instances when this object is destroyed.
 */
using UnityEngine;

public class DecalMaterial : MonoBehaviour
{
    public Material material;
    Mesh[] meshes;

	// Use this for initialization
	void Start ()
    {
        meshes = DecalUVs.Generate(transform, material, material);
	}
	
	void OnDestroy ()
    {
        if(meshes == null)
            return;
        
        for(int i = 0; i < meshes.Length; i++)
        {
            if(meshes[i])
                DestroyImmediate(meshes[i]);
        }
	}
}
