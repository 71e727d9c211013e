/*
 * While enabled, registers this object's Light and Transform with HaloManager, which draws a
 * batched halo for it.
 */
using UnityEngine;

public class HaloHelper : MonoBehaviour {
	
	[HideInInspector]
	public Transform m_transform;
	[HideInInspector]
	public Light light;
	// Use this for initialization
	void OnEnable () {
		HaloManager.Add(this);
		light = GetComponent<Light>();
		m_transform = transform;
	}
	
	void OnDisable() {
		HaloManager.Remove(this);
	}
}
