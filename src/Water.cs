/*
 * Scrolls the material's main texture diagonally by 0.5 per second, subtracting 1 from both axes
 * once x passes 1.
 */
using UnityEngine;

public class Water : MonoBehaviour
{
    public Material water;

    private void Update()
    {
        Vector2 offset = water.GetTextureOffset("_MainTex") + Vector2.one * Time.deltaTime * .5f;
        if (offset.x > 1)
        {
            offset -= Vector2.one;
        }

        water.SetTextureOffset("_MainTex", offset);
    }
}
