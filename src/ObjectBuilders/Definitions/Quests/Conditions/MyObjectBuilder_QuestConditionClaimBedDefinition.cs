/*
 * A parameterless condition, selected in XML by the type name Quest.Conditions.ClaimBed.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.ClaimBed")]
  public class MyObjectBuilder_QuestConditionClaimBedDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
  }
}
