// Stand-in for the engine's VRage.ObjectBuilders.Components.Physics: saved constraints and attachment components.
using VRage.Game.ObjectBuilders.ComponentSystem;

namespace VRage.ObjectBuilders.Components.Physics
{
    public class MyObjectBuilder_Constraint : MyObjectBuilder_Base
    {
        public SerializableDefinitionId DefinitionId;
        public long Left;
        public long Right;
    }

    public class MyObjectBuilder_ConstraintAttachmentComponent : MyObjectBuilder_EntityComponent
    {
    }
}
