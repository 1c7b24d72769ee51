/*
 * Starts the quest named by the definition on the owning quest component; this runs only on the
 * server.
 */
using Medieval.Definitions.Quests.Actions;
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Sandbox.Game.Gui;

using Sandbox.Game.Multiplayer;
using VRage.Utils;

namespace Medieval.Entities.Components.Quests.Actions
{
    [MyQuestActionType(typeof(MyObjectBuilder_QuestActionStartQuest))]
    public class MyQuestActionStartQuest : MyQuestActionBase
    {
        public override void PerformAction(MyQuestEntityComponent owner, MyQuest quest)
        {
            if (!Sync.IsServer)
                return;

            MyQuestActionStartQuestDefinition definition = m_definition as MyQuestActionStartQuestDefinition;
            // The quest started is the one named by QuestSubtypeId, not the quest passed in.
            owner.StartQuest(definition.QuestSubtypeId);
        }
    }
}
