using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Tools
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_RopeToolBehaviorDefinition : MyObjectBuilder_ToolBehaviorDefinition
  {
    public SerializableDefinitionId RopeDefinitionId;
    public int RopeRemoveTimeMs;
  }
}
