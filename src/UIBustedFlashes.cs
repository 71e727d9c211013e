/*
 * Tints a UI image with the colour of nearby lights from UILighting's shared list, at full
 * brightness, and dims it as the chase player's arrest timer rises.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBustedFlashes : MonoBehaviour
{
    Color lastColor;
    public Image image;
    public Transform target;

    Transform t;

    void LateUpdate()
    {
        if (!target)
            t = CameraManager.TransformCurrent;
        else
            t = target;

        Color color = new Color(0, 0, 0, 0);

        for (int i = 0; i < UILighting.Lights.Count; i++)
        {
            if (!UILighting.Lights[i].enabled)
                continue;

            if (!UILighting.Lights[i].gameObject.activeInHierarchy)
                continue;

            float dist = (UILighting.Lights[i].transform.position - t.position).magnitude;
            dist /= UILighting.Lights[i].range;
            dist = 1 - Mathf.Clamp01(dist);
            color += UILighting.Lights[i].color * dist * UILighting.Lights[i].intensity;
        }

        // Scales the colour so its brightest channel is 1 and its alpha becomes 1; with no light
        // in range the alpha stays 0 and lastColor keeps its old value.
        if (color.maxColorComponent > 0)
            color /= color.maxColorComponent;

        color.a = color.maxColorComponent;

        if (color.maxColorComponent > 0)
            lastColor = color;

        if (!ChaseManager.player)
        {
            image.color = Color.clear;
            return;
        }

        // An arrest timer of 0 gives the full tint, 1.5 gives half and 3 gives none.
        float v = 1 - ChaseManager.player.ArrestTimer / 3f;

        image.color = lastColor * v;
    }
}
