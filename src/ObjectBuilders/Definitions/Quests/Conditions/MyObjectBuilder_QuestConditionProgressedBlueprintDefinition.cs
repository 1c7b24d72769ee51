/*
 * A progressed-blueprint condition holding an Amount and a Skipped flag, which are zero and false
 * when omitted.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.ProgressedBlueprint")]
  public class MyObjectBuilder_QuestConditionProgressedBlueprintDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
    public int Amount;
    public bool Skipped;
  }
}
