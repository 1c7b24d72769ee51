using System.Xml.Serialization;
using Medieval.ObjectBuilders.Definitions.Components.Block;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_RatchetComponentDefinition : MyObjectBuilder_MechanicalSubBlockComponentDefinition
  {
    public string PawlName;
  }
}
