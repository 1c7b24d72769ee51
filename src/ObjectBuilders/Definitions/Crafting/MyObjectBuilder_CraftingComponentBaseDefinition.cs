/*
 * Base crafting component definition. It names the crafting, input and output inventories and
 * carries optional speed, constraint and cancel-return settings. It also holds a power requirement
 * and two crafting strings. The power requirement is held in a nullable field and reaches XML
 * through a plain-enum property with a Specified companion.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Crafting
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_CraftingComponentBaseDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public string CraftingInventory;
    public string InputInventory;
    public string OutputInventory;
    public float? CraftingSpeedMultiplier;
    public bool? ConstrainInventory;
    public bool? ReturnPrerequisitesOnCancel;
    /// <summary>
    /// The nullable field holds the value, while XmlIgnore keeps it out of XML; PowerRequiredValue
    /// carries it in and out instead.
    /// </summary>
    [XmlIgnore]
    public MyPowerProviderRequired? PowerRequired;
    // Written as a plain enum: a nullable enum loses its XmlType name, which then clashes with the other MyPowerProviderRequired enums.
    [XmlElement("PowerRequired")]
    public MyPowerProviderRequired PowerRequiredValue { get => PowerRequired ?? default; set => PowerRequired = value; }
    /// <summary>
    /// This follows the XmlSerializer Specified pattern. It returns true only when PowerRequired
    /// has a value, so the PowerRequired element is written only then. Its empty setter leaves
    /// reading entirely to the PowerRequiredValue setter.
    /// </summary>
    [XmlIgnore]
    public bool PowerRequiredValueSpecified { get => PowerRequired.HasValue; set { } }
    public string CraftString;
    public string CraftingString;

    [XmlType("CraftingPowerProviderRequired")]
    public enum MyPowerProviderRequired
    {
      /// <summary>
      /// None is 0, so PowerRequiredValue reports None when PowerRequired is null. The Specified
      /// check keeps that None from being written.
      /// </summary>
      None = 0,
      Any = 1,
      All = 2,
    }
  }
}
