using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Components.Crafting
{
  /// <summary>Crafting component definition.</summary>
  [MyObjectBuilderDefinition((string) null)]
  [XmlSerializerAssembly("MedievalEngineers.ObjectBuilders.XmlSerializers")]
  public class MyObjectBuilder_CraftingComponentDefinition : MyObjectBuilder_MultiComponentDefinition
  {
    /// <summary>Inventory assigned for crafting use.</summary>
    public string CraftingInventory;
    /// <summary>
    /// Inventory where new items will be put when this processor produces something.
    /// </summary>
    public string ProductInventory;
    /// <summary>
    /// Inventory with resources necessary to produce something using recipe.
    /// </summary>
    public string InputInventory;
    /// <summary>
    /// Inventory where crafted items are produced.
    /// </summary>
    public string OutputInventory;
    /// <summary>How many power providers are required for this production.</summary>
    [XmlIgnore]
    public MyObjectBuilder_CraftingComponentDefinition.MyPowerProviderRequired? PowerRequired;
    // Written as a plain enum: a nullable enum loses its XmlType name, which then clashes with the other MyPowerProviderRequired enums.
    [XmlElement("PowerRequired")]
    public MyObjectBuilder_CraftingComponentDefinition.MyPowerProviderRequired PowerRequiredValue { get => PowerRequired ?? default; set => PowerRequired = value; }
    [XmlIgnore]
    public bool PowerRequiredValueSpecified { get => PowerRequired.HasValue; set { } }
    /// <summary>Id of the power provider.</summary>
    [XmlElement("PowerProvider")]
    public SerializableDefinitionId[] PowerProviders;
    /// <summary>How will the power be consumed.</summary>
    public MyObjectBuilder_CraftingComponentDefinition.PowerConsumptionStyles? PowerConsumptionStyle;
    /// <summary>
    /// Multiplier for power consumption of resulting production.
    /// </summary>
    public float? PowerConsumptionMultiplier;
    /// <summary>
    /// Enables <see cref="T:Medieval.Components.Crafting.MyCraftingComponent" /> to show output.
    /// </summary>
    public bool? ShowOutput;
    /// <summary>
    /// Nullable so an unset value can be told apart from an explicit one.
    /// </summary>
    public float? CraftingSpeedMultiplier;
    /// <summary>
    /// If true, input items from recipes will be returned if recipe crafting is canceled.
    /// </summary>
    public bool? ReturnPrerequisitesOnCancel;
    /// <summary>
    /// Should the crafting result stack with existing items in the output inventory?
    /// </summary>
    public bool? MergeStacks;
    public string CraftString;
    public string CraftingString;

    /// <summary>
    /// None needs no provider, Any needs at least one of PowerProviders, All needs every one.
    /// </summary>
    [XmlType("CraftingComponentPowerProviderRequired")]
    public enum MyPowerProviderRequired
    {
      None = 0,
      Any = 1,
      All = 2,
    }

    /// <summary>
    /// AtStart draws power once when a craft begins; the continuous styles draw it for the craft's
    /// duration.
    /// </summary>
    public enum PowerConsumptionStyles
    {
      AtStart = 0,
      Continuous = 1,
      ContinuousIntegrated = 2,
    }
  }
}
