// Engine stand-in: UnityEngine.Random, the engine's seedable random source (xorshift128, fixed default seed), written from the game's calls.
using System;

namespace UnityEngine
{
    public static partial class Random
    {
        [Serializable]
        public partial struct State
        {
            internal uint s0, s1, s2, s3;
        }

        const int DefaultSeed = 0x5EED;
        static State s;

        static Random() { Reset(); }

        // Back to the fixed default seed, so runs repeat.
        internal static void Reset() => InitState(DefaultSeed);

        public static void InitState(int seed)
        {
            uint x = (uint)seed;
            s.s0 = x;
            s.s1 = x = 1812433253u * (x ^ (x >> 30)) + 1u;
            s.s2 = x = 1812433253u * (x ^ (x >> 30)) + 1u;
            s.s3 = 1812433253u * (x ^ (x >> 30)) + 1u;
            if ((s.s0 | s.s1 | s.s2 | s.s3) == 0) s.s3 = 1u;
        }

        public static State state { get => s; set => s = value; }

        static uint NextUInt()
        {
            uint t = s.s0 ^ (s.s0 << 11);
            s.s0 = s.s1; s.s1 = s.s2; s.s2 = s.s3;
            s.s3 = s.s3 ^ (s.s3 >> 19) ^ t ^ (t >> 8);
            return s.s3;
        }

        // 0..1, both ends included.
        public static float value => (NextUInt() & 0x7FFFFFu) / 8388607f;

        // min..max, both ends included.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // min..max-1 (max left out); a reversed pair gives max+1..min; equal gives min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(minInclusive + (long)(NextUInt() % (uint)((long)maxExclusive - minInclusive)));
            if (minInclusive > maxExclusive) return (int)(minInclusive - (long)(NextUInt() % (uint)((long)minInclusive - maxExclusive)));
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float a = Range(0f, 2f * MathF.PI);
                float r = MathF.Sqrt(MathF.Max(0f, 1f - z * z));
                return new Vector3(r * MathF.Cos(a), r * MathF.Sin(a), z);
            }
        }


        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, 2f * MathF.PI);
                float r = MathF.Sqrt(value);
                return new Vector2(r * MathF.Cos(a), r * MathF.Sin(a));
            }
        }

        // Uniformly distributed rotation.
        public static Quaternion rotationUniform
        {
            get
            {
                float u1 = value, u2 = Range(0f, 2f * MathF.PI), u3 = Range(0f, 2f * MathF.PI);
                float a = MathF.Sqrt(1f - u1), b = MathF.Sqrt(u1);
                return new Quaternion(a * MathF.Sin(u2), a * MathF.Cos(u2), b * MathF.Sin(u3), b * MathF.Cos(u3));
            }
        }

        public static Quaternion rotation => rotationUniform;

        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax) => ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax) =>
            ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax) =>
            ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value);
            float sat = Mathf.Lerp(saturationMin, saturationMax, value);
            float v = Mathf.Lerp(valueMin, valueMax, value);
            Color c = Color.HSVToRGB(h, sat, v, true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
