// Stand-in for the engine's VRage.Noise: a seeded noise source.
namespace VRage.Noise
{
    public class MySimplexFast
    {
        public readonly int Seed;
        public readonly double Frequency;

        public MySimplexFast(int seed = 1, double frequency = 1.0)
        {
            Seed = seed;
            Frequency = frequency;
        }
    }
}
