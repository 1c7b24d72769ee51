/*
 * Quest action builder carrying no data beyond what it inherits from
 * MyObjectBuilder_QuestActionBase.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Quests.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuestActionFlagTutorialCompleted : MyObjectBuilder_QuestActionBase
  {
  }
}
