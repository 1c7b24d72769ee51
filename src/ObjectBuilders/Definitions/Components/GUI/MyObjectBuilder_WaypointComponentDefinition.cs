using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_WaypointComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public bool OnlyOwner;
    public SerializableDefinitionId? Waypoint;
  }
}
