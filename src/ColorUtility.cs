/*
 * Converts colours between RGB and HSV, with each HSV component in the 0–1 range. HSVToRGB scales
 * hue into six sectors and builds the channels from V and three derived terms. RGBToHSV finds the
 * largest channel and passes it, with the other two in a fixed order and a sector offset, to a
 * shared helper that computes hue relative to that sector.
 */
using UnityEngine;

public static class ColorUtility
{
    public static Color HSVToRGB(float H, float S, float V)
    {
        // Zero saturation gives grey at brightness V, and the hue is ignored.
        if (S == 0)
        {
            return new Color(V, V, V);
        }
        else if (V == 0)
        {
            return Color.black;
        }
        else
        {
            Color col = Color.black;
            // For example, H = 0.5 gives Hval 3, sel 3 and mod 0; with S = V = 1 this makes v1 0
            // and v2 1, and case 4 yields cyan (0, 1, 1).
            float Hval = H * 6;
            int sel = Mathf.FloorToInt(Hval);
            float mod = Hval - sel;
            float v1 = V * (1 - S);
            float v2 = V * (1 - S * mod);
            float v3 = V * (1 - S * (1 - mod));
            // Cases 0, 6 and 7 repeat the red-side sectors, so hues in [-1/6, 0) or [1, 7/6) wrap
            // round. Any other sel matches no case, and the colour stays black.
            switch (sel + 1)
            {
                case 0:
                    col.r = V;
                    col.g = v1;
                    col.b = v2;
                    break;
                case 1:
                    col.r = V;
                    col.g = v3;
                    col.b = v1;
                    break;
                case 2:
                    col.r = v2;
                    col.g = V;
                    col.b = v1;
                    break;
                case 3:
                    col.r = v1;
                    col.g = V;
                    col.b = v3;
                    break;
                case 4:
                    col.r = v1;
                    col.g = v2;
                    col.b = V;
                    break;
                case 5:
                    col.r = v3;
                    col.g = v1;
                    col.b = V;
                    break;
                case 6:
                    col.r = V;
                    col.g = v1;
                    col.b = v2;
                    break;
                case 7:
                    col.r = V;
                    col.g = v3;
                    col.b = v1;
                    break;
            }
            col.r = Mathf.Clamp(col.r, 0f, 1f);
            col.g = Mathf.Clamp(col.g, 0f, 1f);
            col.b = Mathf.Clamp(col.b, 0f, 1f);
            return col;
        }
    }


    public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
    {
        // Strict comparisons settle ties: blue is chosen only when it exceeds both other channels,
        // and green only when it exceeds red, so equal channels fall to the red branch.
        if (rgbColor.b > rgbColor.g && rgbColor.b > rgbColor.r)
        {
            RGBToHSVHelper(4f, rgbColor.b, rgbColor.r, rgbColor.g, out H, out S, out V);
        }
        else
        {
            if (rgbColor.g > rgbColor.r)
            {
                RGBToHSVHelper(2f, rgbColor.g, rgbColor.b, rgbColor.r, out H, out S, out V);
            }
            else
            {
                RGBToHSVHelper(0f, rgbColor.r, rgbColor.g, rgbColor.b, out H, out S, out V);
            }
        }
    }

    private static void RGBToHSVHelper(float offset, float dominantcolor, float colorone, float colortwo, out float H, out float S, out float V)
    {
        V = dominantcolor;
        if (V != 0f)
        {
            float num = 0f;
            if (colorone > colortwo)
            {
                num = colortwo;
            }
            else
            {
                num = colorone;
            }
            // For (1, 0, 0.5) the red branch passes offset 0, colorone 0 and colortwo 0.5: V 1,
            // minimum 0, num2 1, S 1, H (0 - 0.5) / 6 = -0.083, wrapped to 0.917.
            float num2 = V - num;
            if (num2 != 0f)
            {
                S = num2 / V;
                H = offset + (colorone - colortwo) / num2;
            }
            else
            {
                S = 0f;
                H = offset + (colorone - colortwo);
            }
            H = H / 6f;
            if (H < 0f)
            {
                H += 1f;
            }
        }
        else
        {
            S = 0f;
            H = 0f;
        }
    }
}
