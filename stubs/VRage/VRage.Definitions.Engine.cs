// Stand-in for the engine's VRage.Definitions.Engine: the physical material definition and its builder.
using VRage.Game;
using VRage.Game.Definitions;

namespace VRage.Definitions.Engine
{
    public class MyObjectBuilder_PhysicalMaterialDefinition : MyObjectBuilder_DefinitionBase
    {
    }

    [MyDefinitionType(typeof(MyObjectBuilder_PhysicalMaterialDefinition))]
    public class MyPhysicalMaterialDefinition : MyDefinitionBase
    {
        public int Hardness;
        public float BreachingStress;
        public float AxialStressMultiplier = 1;
        public float BendingStressMultiplier = 1;
    }
}
