using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components.Block
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_BuildableBlockComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public string DestroyedEvent;
    public string DeconstructedEvent;
    public string BecomeFunctionalEvent;
    public string BecomeNonFunctionalEvent;
  }
}
