/*
 * Empty object builder that every quest action builder in this namespace derives from.
 */
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Quests.Actions
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuestActionBase : MyObjectBuilder_Base
  {
  }
}
