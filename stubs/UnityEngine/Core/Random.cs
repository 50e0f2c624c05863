// Stand-in for Unity's Random: a seeded pseudo-random generator (Range max is exclusive for ints, inclusive for floats).
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_Random = new System.Random();

        public static float value => (float)s_Random.NextDouble();

        public static float Range(float min, float max) => min + (float)s_Random.NextDouble() * (max - min);

        public static int Range(int min, int max) => max <= min ? min : s_Random.Next(min, max);
    }
}
