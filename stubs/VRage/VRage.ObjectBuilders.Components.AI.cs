// Stand-in for the engine's VRage.ObjectBuilders.Components.AI: the object builder of an entity's AI controller component.
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.AI
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_AiControllerComponent : MyObjectBuilder_EntityComponent
    {
    }
}
