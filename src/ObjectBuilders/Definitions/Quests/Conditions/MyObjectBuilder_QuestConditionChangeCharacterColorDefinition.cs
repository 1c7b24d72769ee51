/*
 * A condition with no parameters besides IsHidden, so the type name
 * Quest.Conditions.ChangeCharacterColor alone selects it.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.ChangeCharacterColor")]
  public class MyObjectBuilder_QuestConditionChangeCharacterColorDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
  }
}
