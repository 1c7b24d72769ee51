/*
 * Queued crafting component definition that adds an optional production queue size. It also lists
 * crafting category names as repeated CraftingCategory elements with no wrapper.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Crafting
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CraftingComponentQueuedDefinition : MyObjectBuilder_CraftingComponentBaseDefinition
  {
    public int? ProductionQueueSize;
    [XmlElement("CraftingCategory")]
    public List<string> CraftingCategories;
  }
}
