// Stand-in for Unity's Random (UnityEngine).
namespace UnityEngine
{
    public static class Random
    {
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive > minInclusive ? System.Random.Shared.Next(minInclusive, maxExclusive) : minInclusive;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)System.Random.Shared.NextDouble() * (maxInclusive - minInclusive);
    }
}
