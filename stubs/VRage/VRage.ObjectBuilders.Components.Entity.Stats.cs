// Stand-in for the engine's VRage.ObjectBuilders.Components.Entity.Stats: the object builder of an entity effect (its definition and who applied it).
namespace VRage.ObjectBuilders.Components.Entity.Stats
{
    public class MyObjectBuilder_EntityEffect : MyObjectBuilder_Base
    {
        public SerializableDefinitionId DefinitionId;
        public long ApplicantEntityId;
    }
}
