using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Features
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_WonderMarkerComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public string WonderName;
    public string Texture;
    public bool? HideEntity;
  }
}
