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
    }
}
