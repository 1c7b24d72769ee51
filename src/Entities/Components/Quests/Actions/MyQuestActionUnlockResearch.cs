/*
 * On the server, unlocks the research entry named by the definition on the owner entity's research
 * component.
 */
using Medieval.Definitions.Quests.Actions;
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Gui;

using Sandbox.Game.Multiplayer;

namespace Medieval.Entities.Components.Quests.Actions
{
    [MyQuestActionType(typeof(MyObjectBuilder_QuestActionUnlockResearch))]
    public class MyQuestActionUnlockResearch : MyQuestActionBase
    {
        public override void PerformAction(MyQuestEntityComponent owner, MyQuest quest)
        {
            if (!Sync.IsServer)
                return;

            MyQuestActionUnlockResearchDefinition definition = m_definition as MyQuestActionUnlockResearchDefinition;
            // A definition without a research id does nothing, and an entity without a research
            // component is skipped by the null-conditional call.
            if (definition.ResearchDefinitionId != null)
            {
                MyResearchComponent researchComponent = owner.Entity.Get<MyResearchComponent>();
                researchComponent?.Unlock(definition.ResearchDefinitionId.Value);
            }
        }
    }
}
