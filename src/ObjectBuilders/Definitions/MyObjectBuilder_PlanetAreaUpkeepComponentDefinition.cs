using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_PlanetAreaUpkeepComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    [XmlArrayItem("Tag")]
    public List<string> TaxFreeFactions;
    public int DefaultPrepaidTax = 60;
  }
}
