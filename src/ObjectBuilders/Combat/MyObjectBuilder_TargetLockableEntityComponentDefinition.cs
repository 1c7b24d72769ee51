using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;

namespace Medieval.ObjectBuilders.Combat
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_TargetLockableEntityComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public Vector3? TargetingOffset;
  }
}
