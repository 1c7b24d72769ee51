// Stand-in for the engine's VRage.Library.Utils: a seedable random number generator and the shared instance.
using System;

namespace VRage.Library.Utils
{
    public class MyRandom
    {
        [ThreadStatic]
        private static MyRandom s_instance;

        private Random m_random;

        public static MyRandom Instance => s_instance ??= new MyRandom();

        public MyRandom() { m_random = new Random(); }

        public MyRandom(int seed) { m_random = new Random(seed); }

        public void SetSeed(int seed) => m_random = new Random(seed);

        public int Next() => m_random.Next();
        public int Next(int maxValue) => m_random.Next(maxValue);
        public int Next(int minValue, int maxValue) => m_random.Next(minValue, maxValue);
        public double NextDouble() => m_random.NextDouble();
        public float NextFloat() => (float)m_random.NextDouble();
        public float NextFloat(float minValue, float maxValue) => minValue + (maxValue - minValue) * NextFloat();
        public long NextLong() => ((long)m_random.Next() << 32) | (uint)m_random.Next();
    }
}
