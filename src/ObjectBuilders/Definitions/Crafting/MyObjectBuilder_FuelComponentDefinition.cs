/*
 * Fuel component definition that names the fuel inventory and lists accepted fuels as Fuel items.
 * Each fuel entry is a definition id with an optional time.
 */
using System.Xml.Serialization;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace Medieval.ObjectBuilders.Definitions.Crafting
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_FuelComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public string FuelInventory;
    [XmlArrayItem("Fuel")]
    public FuelTime[] FuelTimes;

    public struct FuelTime
    {
      public SerializableDefinitionId Id;
      /// <summary>
      /// Nullable, so a fuel entry may omit its time.
      /// </summary>
      public TimeDefinition? Time;
    }
  }
}
