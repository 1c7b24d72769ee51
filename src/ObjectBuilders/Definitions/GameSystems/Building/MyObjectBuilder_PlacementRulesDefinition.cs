/*
 * A set of placement rules referenced by definition id, each written as a repeated Rule element
 * with no wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.GameSystems.Building
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_PlacementRulesDefinition : MyObjectBuilder_DefinitionBase
  {
    [XmlElement("Rule")]
    public List<SerializableDefinitionId> Rules;
  }
}
