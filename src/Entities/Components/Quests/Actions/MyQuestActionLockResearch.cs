/*
 * On the server, locks the research entry named by the definition on the owner entity's research
 * component.
 */
using Medieval.Definitions.Quests.Actions;
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Gui;

using Sandbox.Game.Multiplayer;

namespace Medieval.Entities.Components.Quests.Actions
{
    [MyQuestActionType(typeof(MyObjectBuilder_QuestActionLockResearch))]
    public class MyQuestActionLockResearch : MyQuestActionBase
    {
        public override void PerformAction(MyQuestEntityComponent owner, MyQuest quest)
        {
            if (!Sync.IsServer)
                return;

            MyQuestActionLockResearchDefinition definition = m_definition as MyQuestActionLockResearchDefinition;
            // A definition without a research id does nothing, and an entity without a research
            // component is skipped by the null-conditional call.
            if (definition.ResearchDefinitionId != null)
            {
                MyResearchComponent researchComponent = owner.Entity.Get<MyResearchComponent>();
                researchComponent?.Lock(definition.ResearchDefinitionId.Value);
            }
        }
    }
}
