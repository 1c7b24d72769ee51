using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.MechanicalPower
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_MechanicalPowerSystemDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public float? TransmissionFrictionMultiplier;
  }
}
