using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_LandscapeStakeComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public float Range;
    public string Dummy;
  }
}
