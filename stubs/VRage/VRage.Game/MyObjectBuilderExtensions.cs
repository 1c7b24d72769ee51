// Stand-in for the engine's VRage.Game: MyObjectBuilderExtensions, the definition id of an object builder (its type and subtype).
using VRage.ObjectBuilders;

namespace VRage.Game
{
    public static class MyObjectBuilderExtensions
    {
        public static MyDefinitionId GetId(this MyObjectBuilder_Base builder) => new MyDefinitionId(builder.TypeId, builder.SubtypeId);
    }
}
