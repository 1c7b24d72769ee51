/*
 * Field-less quest action builder; nothing about the research is stored on it.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Quests.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuestActionLockResearch : MyObjectBuilder_QuestActionBase
  {
  }
}
