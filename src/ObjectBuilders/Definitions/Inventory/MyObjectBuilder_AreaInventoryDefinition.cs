using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Inventory
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_AreaInventoryDefinition : MyObjectBuilder_MultiComponentDefinition
  {
    public float? Radius;
    public bool? AllowOutput;
  }
}
