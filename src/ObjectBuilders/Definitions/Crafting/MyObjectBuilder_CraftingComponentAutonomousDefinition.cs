/*
 * Crafting component definition that extends the base crafting settings. It adds accepted toolhead
 * tags, each a repeated AcceptedToolhead element with no wrapper, and the name of the toolhead
 * inventory.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;

namespace Medieval.ObjectBuilders.Definitions.Crafting
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CraftingComponentAutonomousDefinition : MyObjectBuilder_CraftingComponentBaseDefinition
  {
    [XmlElement("AcceptedToolhead")]
    public List<DefinitionTagId> AcceptedToolheads;
    public string ToolheadInventory;
  }
}
