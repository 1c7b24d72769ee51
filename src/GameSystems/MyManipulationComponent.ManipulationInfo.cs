/*
 * Builds a ManipulationInfo from its saved form, casting the entity id to unsigned and rebuilding
 * the world matrix from the saved translation, forward and up vectors.
 */
using ObjectBuilders.GameSystems;
using VRageMath;

namespace Medieval.GameSystems
{
    public partial class MyManipulationComponent
    {
        private partial struct ManipulationInfo
        {
            public ManipulationInfo(in MyObjectBuilder_ManipulationComponent.ManipulationInfo ob)
                : this((ulong)ob.EntityId, MatrixD.CreateWorld(ob.Translation, ob.Forward, ob.Up), ob.HoldPoint, ob.Holding)
            {
            }
        }
    }
}
