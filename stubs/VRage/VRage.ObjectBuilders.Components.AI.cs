// Stand-in for the engine's VRage.ObjectBuilders.Components.AI: the object builder of the AI controller component.
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.AI
{
    public class MyObjectBuilder_AiControllerComponent : MyObjectBuilder_EntityComponent
    {
    }
}
