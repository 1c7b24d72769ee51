/*
 * Quest condition builder that saves only the inherited completion flag.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuestConditionChangeCharacterColor : MyObjectBuilder_QuestConditionBase
  {
  }
}
