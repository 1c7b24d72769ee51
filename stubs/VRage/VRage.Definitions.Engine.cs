// Stand-in for the engine's VRage.Definitions.Engine: the physical material definition (hardness read from its builder, stresses kept as set) and its builder.
using VRage.Game;
using VRage.Game.Definitions;

namespace VRage.Definitions.Engine
{
    public class MyObjectBuilder_PhysicalMaterialDefinition : MyObjectBuilder_DefinitionBase
    {
        public int Hardness;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_PhysicalMaterialDefinition))]
    public class MyPhysicalMaterialDefinition : MyDefinitionBase
    {
        public int Hardness;
        public float BreachingStress;
        public float AxialStressMultiplier = 1;
        public float BendingStressMultiplier = 1;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            Hardness = ((MyObjectBuilder_PhysicalMaterialDefinition)builder).Hardness;
        }
    }
}
