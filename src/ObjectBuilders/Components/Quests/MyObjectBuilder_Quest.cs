/*
 * Saved state of one quest: whether it is tracked and which step it is on. It also holds condition
 * builders for failure, success and the current step. The fail and success conditions each have a
 * separate flag saying whether they are enabled.
 */
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Quests
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_Quest : MyObjectBuilder_Base
  {
    public bool IsTracked;
    public int CurrentStepIndex;
    public MyObjectBuilder_QuestConditionBase FailCondition;
    public bool FailConditionsEnabled;
    public MyObjectBuilder_QuestConditionBase SuccessCondition;
    public bool SuccessConditionsEnabled;
    public MyObjectBuilder_QuestConditionBase CurrentStepCondition;
  }
}
