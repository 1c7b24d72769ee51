/*
 * A search category that lists definition tags as repeated Entry elements directly inside the
 * definition, alongside the visual settings it inherits.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;

namespace Medieval.ObjectBuilders.Definitions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_SearchCategoryDefinition : MyObjectBuilder_VisualDefinitionBase
  {
    [XmlElement("Entry")]
    public List<DefinitionTagId> Entries;
  }
}
