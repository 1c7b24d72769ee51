/*
 * Reads a claim block component's context menu definition id and the name of its destruction
 * particle effect from the object builder.
 */
using ObjectBuilders.Definitions;
using VRage.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions;
using VRage.Utils;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_ClaimBlockComponentDefinition))]
    public class MyClaimBlockComponentDefinition : MyEntityComponentDefinition
    {
        public MyDefinitionId ContextMenuId;
        public MyStringId DestructionParticleEffect;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = builder as MyObjectBuilder_ClaimBlockComponentDefinition;

            ContextMenuId = ob.ContextMenuId;
            // The effect name is interned as a MyStringId for cheap lookups later.
            DestructionParticleEffect = MyStringId.GetOrCompute(ob.DestructionParticleEffect);
        }
    }
}
