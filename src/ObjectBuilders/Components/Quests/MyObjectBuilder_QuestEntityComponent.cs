/*
 * Entity component builder that saves a holder's quest progress. Completed quests are stored as a
 * subtype id with a completion timestamp. Active quests are stored as full quest builders,
 * alongside a flag for the initial quest check.
 */
using System.Collections.Generic;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;

namespace Medieval.ObjectBuilders.Components.Quests
{
  [MyObjectBuilderDefinition((string) null)]
  public class MyObjectBuilder_QuestEntityComponent : MyObjectBuilder_EntityComponent
  {
    public CompletedQuest[] CompletedQuests;
    public List<MyObjectBuilder_Quest> ActiveQuests;
    public bool IsInitialQuestChecked;

    public class CompletedQuest
    {
      public string QuestSubtypeId;
      public long CompletionTimestamp;
    }
  }
}
