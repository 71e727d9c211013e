// Engine stand-in: UnityEngine.Color32, the engine's byte RGBA colour, written from the game's calls.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public partial struct Color32 : IEquatable<Color32>, IFormattable
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        static byte ToByte(float f) => (byte)MathF.Round(Mathf.Clamp01(f) * 255f);

        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        public override bool Equals(object other) => other is Color32 c && Equals(c);
        public bool Equals(Color32 o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override int GetHashCode() => (r << 24) | (g << 16) | (b << 8) | a;

        public override string ToString() => ToString(null, null);
        public string ToString(string format, IFormatProvider p)
        {
            p ??= CultureInfo.InvariantCulture;
            return "RGBA(" + r.ToString(format, p) + ", " + g.ToString(format, p) + ", " + b.ToString(format, p) + ", " + a.ToString(format, p) + ")";
        }
    }
}
