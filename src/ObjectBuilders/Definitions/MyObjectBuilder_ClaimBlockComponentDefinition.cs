using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_ClaimBlockComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public SerializableDefinitionId ContextMenuId;
    public string DestructionParticleEffect;
  }
}
