/*
 * Holds two internal static methods with empty bodies, so calling either one has no effect.
 */
using VRageMath;

namespace Medieval
{
    class MyMedievalLocalOverrides
    {
        internal static void SetupBeforeInit()
        {
        }

        internal static void Setup()
        {
        }
    }
}
