/*
 * Base for quest conditions, with an IsHidden attribute that defaults to false.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuestConditionBaseDefinition : MyObjectBuilder_Base
  {
    [XmlAttribute]
    public bool IsHidden;
  }
}
