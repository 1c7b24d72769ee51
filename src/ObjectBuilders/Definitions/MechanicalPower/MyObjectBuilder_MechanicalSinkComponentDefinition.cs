using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.MechanicalPower
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_MechanicalSinkComponentDefinition : MyObjectBuilder_MechanicalComponentBaseDefinition
  {
    public float? Friction;
  }
}
