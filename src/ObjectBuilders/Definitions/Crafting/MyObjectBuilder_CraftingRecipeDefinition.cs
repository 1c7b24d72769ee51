/*
 * Crafting recipe definition. It lists prerequisite and result items, each a tag or id with an
 * amount, and has an optional crafting time. It also holds optional visibility and description
 * flags and a list of category names.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;
using VRage.ObjectBuilders.Definitions.Inventory;

namespace Medieval.ObjectBuilders.Definitions.Crafting
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CraftingRecipeDefinition : MyObjectBuilder_VisualDefinitionBase
  {
    [XmlArrayItem("Item")]
    public List<Item> Prerequisites;
    [XmlArrayItem("Item")]
    public List<Item> Results;
    public TimeDefinition? CraftingTime;
    public bool? HiddenWithoutPrereqs;
    public bool? ShowFirstOutputAsDescription;
    [XmlArrayItem("Category")]
    public List<string> Categories;

    /// <summary>
    /// The XmlType name keeps this nested struct from clashing, in XML type naming, with other
    /// types named Item.
    /// </summary>
    [XmlType("CraftingRecipeItem")]
    public struct Item
    {
      public DefinitionTagId Id;
      [XmlAttribute]
      public int Amount;
    }
  }
}
