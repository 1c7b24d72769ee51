using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Components
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_PlanetReachabilityComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public List<MyObjectBuilder_ReachabilityProviderBase> Providers;
  }
}
