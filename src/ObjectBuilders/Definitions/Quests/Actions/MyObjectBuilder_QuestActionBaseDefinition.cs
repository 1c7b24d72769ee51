/*
 * Base for quest actions. It carries a Weight, which is written as an attribute on each action
 * element.
 */
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuestActionBaseDefinition : MyObjectBuilder_Base
  {
    [XmlAttribute]
    public float Weight;
  }
}
