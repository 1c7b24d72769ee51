/*
 * Quest condition builder that also saves whether the tutorial-completed response has already been
 * handled.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Quests.Conditions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuestConditionTutorialCompleted : MyObjectBuilder_QuestConditionBase
  {
    public bool ResponseHandled;
  }
}
