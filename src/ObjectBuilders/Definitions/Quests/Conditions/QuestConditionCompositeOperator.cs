/*
 * The operators a composite quest condition uses to combine its children. And is the zero value.
 */
namespace Medieval.ObjectBuilders.Definitions.Quests.Conditions
{
  public enum QuestConditionCompositeOperator
  {
    And,
    Or,
  }
}
