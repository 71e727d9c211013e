/*
 * Alternates two groups of map siren renderers, red then blue, 2.5 times a second on real time, so
 * time scale does not affect it.
 */
using UnityEngine;

public class MapSirens : MonoBehaviour
{
	public MeshRenderer[] Red;

	public MeshRenderer[] Blue;

	private void Start()
	{
	}

	private void Update()
	{
		float num = Time.realtimeSinceStartup * 2.5f;
		num -= Mathf.Floor(num);
		bool flag = num > 0.5f;
		for (int i = 0; i < Red.Length; i++)
		{
			Red[i].enabled = flag;
		}
		for (int j = 0; j < Blue.Length; j++)
		{
			Blue[j].enabled = !flag;
		}
	}
}
