using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace ObjectBuilders.GameSystems
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_BannerComponent : MyObjectBuilder_Base
  {
    public class BannerBuilder
    {
      public int BannerId;
    }
  }
}
