// Stand-in for the engine's VRage.Library.Utils: MyHashUtils, an integer hash and a uniform float in [0, 1) drawn from a seed.
namespace VRage.Library.Utils
{
    public static class MyHashUtils
    {
        public static uint JenkinsHash(uint a)
        {
            a = (a + 0x7ed55d16) + (a << 12);
            a = (a ^ 0xc761c23c) ^ (a >> 19);
            a = (a + 0x165667b1) + (a << 5);
            a = (a + 0xd3a2646c) ^ (a << 9);
            a = (a + 0xfd7046c5) + (a << 3);
            a = (a ^ 0xb55a4f09) ^ (a >> 16);
            return a;
        }

        public static float UniformFloatFromSeed(this int seed) => (JenkinsHash((uint)seed) >> 8) / 16777216f;
    }
}
