// Stand-in for Unity's Random: a xorshift128 generator keyed by InitState, so a seed repeats its sequence.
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

        static State current = Seeded(Environment.TickCount);

        static State Seeded(int seed)
        {
            var s = new State { s0 = (uint)seed };
            s.s1 = s.s0 * 1812433253u + 1u;
            s.s2 = s.s1 * 1812433253u + 1u;
            s.s3 = s.s2 * 1812433253u + 1u;
            return s;
        }

        public static void InitState(int seed) => current = Seeded(seed);

        public static State state
        {
            get => current;
            set => current = value;
        }

        static uint Next()
        {
            uint t = current.s0 ^ (current.s0 << 11);
            current.s0 = current.s1;
            current.s1 = current.s2;
            current.s2 = current.s3;
            current.s3 = current.s3 ^ (current.s3 >> 19) ^ t ^ (t >> 8);
            return current.s3;
        }

        // Between 0 and 1, both inclusive.
        public static float value => (Next() & 0x7FFFFF) / 8388607f;

        // Float range: both ends inclusive.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive * (1f - t) + maxInclusive * t;
        }

        // Int range: max exclusive; when max is below min, the result lies in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            long span = Math.Abs((long)maxExclusive - minInclusive);
            long offset = (long)(Next() % (ulong)span);
            return (int)(minInclusive < maxExclusive ? minInclusive + offset : minInclusive - offset);
        }
    }
}
