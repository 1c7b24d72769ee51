/*
 * Combines child conditions with an operator. Each child is a Condition element whose XML type
 * name picks its concrete class, and there are separate descriptions for the active and completed
 * states. Operator is And when omitted, because And is the enum's zero value.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  [XmlType("Quest.Conditions.Composite")]
  public class MyObjectBuilder_QuestConditionCompositeDefinition : MyObjectBuilder_QuestConditionBaseDefinition
  {
    public string ActiveDescription;
    public string CompletedDescription;
    public QuestConditionCompositeOperator Operator;
    [XmlElement("Condition")]
    public MyObjectBuilder_QuestConditionBaseDefinition[] Children;
  }
}
