/*
 * Completes the quest named by the definition on the owning quest component; this runs only on the
 * server.
 */
using Medieval.Definitions.Quests.Actions;
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Sandbox.Game.Gui;

using Sandbox.Game.Multiplayer;
using VRage.Utils;

namespace Medieval.Entities.Components.Quests.Actions
{
    [MyQuestActionType(typeof(MyObjectBuilder_QuestActionCompleteQuest))]
    public class MyQuestActionCompleteQuest : MyQuestActionBase
    {
        public override void PerformAction(MyQuestEntityComponent owner, MyQuest quest)
        {
            // Clients return at once, so the quest is completed only once, on the server.
            if (!Sync.IsServer)
                return;

            MyQuestActionCompleteQuestDefinition definition = m_definition as MyQuestActionCompleteQuestDefinition;
            // The quest completed is the one named by QuestSubtypeId, which need not be the quest
            // whose action is running.
            owner.CompleteQuest(definition.QuestSubtypeId);
        }
    }
}
