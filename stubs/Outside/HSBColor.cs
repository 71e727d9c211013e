// Stand-in for a colour-space helper (HSBColor): hue, saturation, brightness and alpha, all in
// 0..1, with real conversions from and to RGB.
using System;
using UnityEngine;

[Serializable]
public struct HSBColor
{
    public float h, s, b, a;

    public HSBColor(float h, float s, float b, float a) { this.h = h; this.s = s; this.b = b; this.a = a; }
    public HSBColor(float h, float s, float b) : this(h, s, b, 1f) { }

    public static HSBColor FromColor(Color color)
    {
        float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
        float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
        float delta = max - min;
        float hue = 0f;
        if (delta > 0f)
        {
            if (max == color.r) hue = (color.g - color.b) / delta;
            else if (max == color.g) hue = 2f + (color.b - color.r) / delta;
            else hue = 4f + (color.r - color.g) / delta;
            hue /= 6f;
            if (hue < 0f) hue += 1f;
        }
        return new HSBColor(hue, max > 0f ? delta / max : 0f, max, color.a);
    }

    public static Color ToColor(HSBColor hsb)
    {
        float v = hsb.b;
        if (hsb.s <= 0f) return new Color(v, v, v, hsb.a);
        float sector = (hsb.h - Mathf.Floor(hsb.h)) * 6f;
        int i = (int)Mathf.Floor(sector) % 6;
        float f = sector - Mathf.Floor(sector);
        float p = v * (1f - hsb.s), q = v * (1f - hsb.s * f), t = v * (1f - hsb.s * (1f - f));
        switch (i)
        {
            case 0: return new Color(v, t, p, hsb.a);
            case 1: return new Color(q, v, p, hsb.a);
            case 2: return new Color(p, v, t, hsb.a);
            case 3: return new Color(p, q, v, hsb.a);
            case 4: return new Color(t, p, v, hsb.a);
            default: return new Color(v, p, q, hsb.a);
        }
    }

    public Color ToColor() { return ToColor(this); }
}
