using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions.GUI
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_InventoryControllerDefinition : MyObjectBuilder_GridControllerDefinition
  {
    public bool EnableDragAndDrop;
    public bool EnableUse;
  }
}
