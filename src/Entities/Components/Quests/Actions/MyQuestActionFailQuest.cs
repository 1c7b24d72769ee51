/*
 * Fails the quest named by the definition on the owning quest component; this runs only on the
 * server.
 */
using Medieval.Definitions.Quests.Actions;
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Sandbox.Game.Gui;

using Sandbox.Game.Multiplayer;
using VRage.Utils;

namespace Medieval.Entities.Components.Quests.Actions
{
    [MyQuestActionType(typeof(MyObjectBuilder_QuestActionFailQuest))]
    public class MyQuestActionFailQuest : MyQuestActionBase
    {
        public override void PerformAction(MyQuestEntityComponent owner, MyQuest quest)
        {
            if (!Sync.IsServer)
                return;

            MyQuestActionFailQuestDefinition definition = m_definition as MyQuestActionFailQuestDefinition;
            // The target is the quest named by QuestSubtypeId, which need not be the quest that
            // triggered this action.
            owner.FailQuest(definition.QuestSubtypeId);
        }
    }
}
