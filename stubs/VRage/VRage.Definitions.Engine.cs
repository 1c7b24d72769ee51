// Stand-in for the engine's VRage.Definitions.Engine: the physical material definition (its hardness) and its builder.
using VRage.Game;
using VRage.Game.Definitions;

namespace VRage.Definitions.Engine
{
    public class MyObjectBuilder_PhysicalMaterialDefinition : MyObjectBuilder_DefinitionBase
    {
        public float Hardness;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_PhysicalMaterialDefinition))]
    public class MyPhysicalMaterialDefinition : MyDefinitionBase
    {
        public float Hardness;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            Hardness = ((MyObjectBuilder_PhysicalMaterialDefinition)builder).Hardness;
        }
    }
}
