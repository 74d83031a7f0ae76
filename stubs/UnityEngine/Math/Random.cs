// Stand-in for Unity's Random (UnityEngine): Unity's random-number calls, backed by System.Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly object s_Lock = new object();
        private static System.Random s_Random = new System.Random();

        // A float in [0, 1], both ends included.
        public static float value
        {
            get { lock (s_Lock) return s_Random.Next(0, (1 << 24) + 1) / (float)(1 << 24); }
        }

        // A float in [minInclusive, maxInclusive].
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // An int in [minInclusive, maxExclusive); min itself when both are equal; (max, min] when max < min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            lock (s_Lock)
            {
                if (maxExclusive > minInclusive) return s_Random.Next(minInclusive, maxExclusive);
                if (maxExclusive == minInclusive) return minInclusive;
                return (int)(minInclusive - (long)(s_Random.NextDouble() * ((long)minInclusive - maxExclusive)));
            }
        }
    }
}
