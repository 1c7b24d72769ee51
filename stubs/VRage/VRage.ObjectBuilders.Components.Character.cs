// Stand-in for the engine's VRage.ObjectBuilders.Components.Character: the object builder of a character's research component (the research it has unlocked).
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Character
{
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ResearchComponent : MyObjectBuilder_EntityComponent
    {
        public List<SerializableDefinitionId> Research = new List<SerializableDefinitionId>();
    }
}
