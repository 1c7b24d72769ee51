using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_CrankComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public float? AngularImpulse;
    public float? AngularVelocityLimit;
    public string ActionSound;
  }
}
