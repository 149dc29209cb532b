// Stand-in for UnityEngine (Unity engine core): Random (seeded by EngineHost.Boot).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random _rng = new System.Random(12345);
        // Stand-in helper (not Unity API): reseed, from EngineHost.Boot.
        internal static void InitStateInternal(int seed) => _rng = new System.Random(seed);

        public static float value => (float)_rng.NextDouble();
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : _rng.Next(minInclusive, maxExclusive);
        public static Vector2 insideUnitCircle
        {
            get { double a = _rng.NextDouble() * 2 * Math.PI, r = Math.Sqrt(_rng.NextDouble()); return new Vector2((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a))); }
        }
    }
}
