// Stand-in for Unity: Random (xorshift128 generator; seeded from the clock until InitState is called).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Random, this stub has no state property for saving and restoring the
    /// generator, so InitState is the only way to set or repeat a sequence.
    /// </summary>
    public static class Random
    {
        static uint s0, s1, s2, s3;
        static bool seeded;
        static readonly object gate = new object();

        public static void InitState(int seed)
        {
            lock (gate)
            {
                s0 = (uint)seed;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
                seeded = true;
            }
        }

        static uint Next()
        {
            if (!seeded) InitState(Environment.TickCount ^ (int)DateTime.UtcNow.Ticks);
            lock (gate)
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1; s1 = s2; s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        // Uniform in [0, 1], both ends included.
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        // Float range includes max.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // Int range excludes max; with max < min the result lies in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            long span = (long)maxExclusive - minInclusive;
            long step = (long)(Next() % (ulong)Math.Abs(span));
            return (int)(span > 0 ? minInclusive + step : minInclusive - step);
        }

        public static Vector2 insideUnitCircle
        {
            get { float angle = value * 2f * Mathf.PI, r = (float)Math.Sqrt(value); return new Vector2((float)Math.Cos(angle) * r, (float)Math.Sin(angle) * r); }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), angle = value * 2f * Mathf.PI, r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3((float)Math.Cos(angle) * r, (float)Math.Sin(angle) * r, z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Cbrt(value);
    }
}
