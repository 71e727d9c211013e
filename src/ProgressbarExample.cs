/*
 * Converts the percent to a 0–1 _Progress each frame: 42 gives 0.42, and 150 gives 1.
 */
using UnityEngine;

public class ProgressbarExample : MonoBehaviour
{
    public float progressPercent = 100f;

    private void Update()
    {
        float progress = Mathf.Clamp01(progressPercent * 0.01f);

        GetComponent<Renderer>().material.SetFloat("_Progress", progress);
    }
}
