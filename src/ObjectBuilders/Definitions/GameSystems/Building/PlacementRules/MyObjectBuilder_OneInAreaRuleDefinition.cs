using System.Xml.Serialization;
using Medieval.ObjectBuilders.Definitions.GameSystems.Building;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.GameSystems.Building.PlacementRules
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_OneInAreaRuleDefinition : MyObjectBuilder_PlacementRuleDefinition
  {
  }
}
