/*
 * Names the initial quest and a hunger quest as strings. Both are null when omitted.
 */
using VRage.Game;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Definitions.Quests
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuestEntityComponentDefinition : MyObjectBuilder_EntityComponentDefinition
  {
    public string InitialQuest;
    public string HungerQuest;
  }
}
