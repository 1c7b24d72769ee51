using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.ObjectBuilders.Definitions.Components.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_MechanicalAttachmentComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public Vector3 Forward;
    public Vector3 Up;
  }
}
