/*
 * Scales this mesh's UVs about (0.5, 0.5) by scale, always starting from the UVs read on the first
 * call so repeated calls don't compound.
 */
using UnityEngine;

public class WheelScaler : MonoBehaviour 
{
	Mesh M;

	Vector2 [] OriginalUVs;

	public float scale = 1.0f;

	public void UpdateScale()
	{
		if(M == null)
        {
            M = GetComponent <MeshFilter>().mesh;
            OriginalUVs = M.uv;
        }

        Vector2[] UVs = OriginalUVs.Clone() as Vector2[];

        for(int i = 0; i < UVs.Length; i ++)
        {
            UVs[ i ] -= new Vector2(0.5f,0.5f);
            UVs[ i ] *= scale;
            UVs[ i ] += new Vector2(0.5f,0.5f);
        }

        M.uv = UVs;
	}
}
