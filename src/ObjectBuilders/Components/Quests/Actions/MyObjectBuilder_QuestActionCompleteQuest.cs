/*
 * Quest action builder with no fields of its own, so only its type is saved.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Quests.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuestActionCompleteQuest : MyObjectBuilder_QuestActionBase
  {
  }
}
