// Stand-in for the Unity engine: Random, one seeded generator (same seed, same draws)
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static void InitState(int seed)
        {
            // Consecutive seeds give nearly the same first draws in System.Random: the seed is mixed first.
            uint z = (uint)seed * 0x9E3779B9u;
            z = (z ^ (z >> 16)) * 0x85EBCA6Bu;
            z = (z ^ (z >> 13)) * 0xC2B2AE35u;
            generator = new System.Random((int)((z ^ (z >> 16)) & 0x7FFFFFFF));
        }

        public static float value
        {
            get { return (float)generator.NextDouble(); }
        }

        // The top is left out.
        public static int Range(int minInclusive, int maxExclusive)
        {
            return maxExclusive <= minInclusive ? minInclusive : generator.Next(minInclusive, maxExclusive);
        }

        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * (float)generator.NextDouble();
        }
    }
}
