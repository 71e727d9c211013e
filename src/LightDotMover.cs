/*
 * Scrolls the _AlphaMap offset along two sine waves, each within ±0.5.
 */
using UnityEngine;

public class LightDotMover : MonoBehaviour
{
    void Update()
    {
        GetComponent<Renderer>().material.SetTextureOffset("_AlphaMap", new Vector2(Mathf.Sin(Time.time * 0.23123f) * 0.5f, Mathf.Sin(Time.time) * 0.5f));
    }
}
