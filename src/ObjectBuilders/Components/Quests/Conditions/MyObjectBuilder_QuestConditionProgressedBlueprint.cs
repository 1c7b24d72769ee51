/*
 * Quest condition builder that adds an integer finished-amount counter to the inherited completion
 * flag.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuestConditionProgressedBlueprint : MyObjectBuilder_QuestConditionBase
  {
    public int AmountFinished;
  }
}
