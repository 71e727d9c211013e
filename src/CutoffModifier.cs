/*
 * Copies the cutoff field into the renderer material's _Cutoff every frame.
 */
using UnityEngine;

public class CutoffModifier : MonoBehaviour
{
	public float cutoff;
	void Update()
	{
		GetComponent<Renderer>().material.SetFloat("_Cutoff", cutoff); 
	}
}
