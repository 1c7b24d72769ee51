/*
 * Turns a quest's fail conditions on or off using the definition's Enabled flag. If the definition
 * names a quest subtype, the owner's active quest with that subtype is changed, and nothing
 * happens when no such quest is active. If no subtype is named, the quest running this action is
 * changed instead. There is no Sync.IsServer check, so this runs wherever the action is performed.
 */
using Medieval.Definitions.Quests.Actions;
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Sandbox.Game.Gui;

namespace Medieval.Entities.Components.Quests.Actions;

[MyQuestActionType(typeof(MyObjectBuilder_QuestActionSetFailConditionEnabled))]
public class MyQuestActionSetFailConditionEnabled : MyQuestActionBase
{
    public override void Init(MyQuestActionBaseDefinition definition)
    {
        base.Init(definition);
        _ = m_definition;
    }

    public override void PerformAction(MyQuestEntityComponent owner, MyQuest quest)
    {
        MyQuestActionSetFailConditionEnabledDefinition myQuestActionSetFailConditionEnabledDefinition = m_definition as MyQuestActionSetFailConditionEnabledDefinition;
        if (myQuestActionSetFailConditionEnabledDefinition.QuestSubtypeId != VRage.Utils.MyStringHash.NullOrEmpty)
        {
            MyQuest activeQuest = owner.GetActiveQuest(myQuestActionSetFailConditionEnabledDefinition.QuestSubtypeId);
            if (activeQuest != null)
            {
                activeQuest.SetFailConditionsEnabled(myQuestActionSetFailConditionEnabledDefinition.Enabled);
            }
        }
        else
        {
            // An empty subtype means the action applies to the quest that triggered it.
            quest.SetFailConditionsEnabled(myQuestActionSetFailConditionEnabledDefinition.Enabled);
        }
    }
}
