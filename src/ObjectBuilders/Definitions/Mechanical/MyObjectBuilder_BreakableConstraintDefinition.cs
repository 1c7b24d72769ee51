using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.ObjectBuilders.Definitions.Mechanical
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_BreakableConstraintDefinition : MyObjectBuilder_HavokConstraintDefinition
  {
    public float? MaxResistedForce;
    public TimeDefinition? BreakTime;
  }
}
