/*
 * A finish-blueprint condition with an Amount and a Cancelled flag, which are zero and false when
 * omitted.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.FinishBlueprint")]
  public class MyObjectBuilder_QuestConditionFinishBlueprintDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
    public int Amount;
    public bool Cancelled;
  }
}
