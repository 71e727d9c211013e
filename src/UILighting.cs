/*
 * Tints an image by summing the enabled, active lights near the camera or a chosen target. Each
 * light is weighted by a linear falloff over its range and by its intensity.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UILighting : MonoBehaviour {
    public static List<Light> Lights = new List<Light>();
    public Image image;
    public Transform target;
    public Color color;
	
    Transform t;

    void LateUpdate() {
        if (!target)
            t = CameraManager.TransformCurrent;
        else
            t = target;

        Color color = new Color(0, 0, 0, 0);

        for (int i = 0; i < Lights.Count; i++) {
	        if (!Lights[i].enabled)
		        continue;
	
	        if (!Lights[i].gameObject.activeInHierarchy)
		        continue;
	
	        // For example, a light with range 10 at distance 4 adds 0.6 times its colour times its
	        // intensity.
	        float dist = (Lights[i].transform.position - t.position).magnitude;
	        dist /= Lights[i].range;
	        dist = 1 - Mathf.Clamp01(dist);
	        color += Lights[i].color * dist * Lights[i].intensity;
        }

        // Only sums above 1 are scaled down, so dim light stays dim.
        if (color.maxColorComponent > 1)
            color /= color.maxColorComponent;
	
	    this.image.color = color * this.color;
    }
}
