using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Inventory
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_GroundInventoryDefinition : MyObjectBuilder_MultiComponentDefinition
  {
    public float? Radius;
    public bool? AllowSpawnInWorld;
  }
}
