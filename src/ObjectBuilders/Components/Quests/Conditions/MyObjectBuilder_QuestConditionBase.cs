/*
 * Base builder for quest conditions; it saves only whether the condition is completed.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuestConditionBase : MyObjectBuilder_Base
  {
    public bool IsCompleted;
  }
}
