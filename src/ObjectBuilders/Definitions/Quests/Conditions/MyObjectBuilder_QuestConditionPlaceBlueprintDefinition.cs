/*
 * A place-blueprint condition with an Amount and a GridFamily string, both plain child elements.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.PlaceBlueprint")]
  public class MyObjectBuilder_QuestConditionPlaceBlueprintDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
    public int Amount;
    public string GridFamily;
  }
}
