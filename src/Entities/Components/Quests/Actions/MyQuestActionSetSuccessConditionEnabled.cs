/*
 * Turns a quest's success conditions on or off using the definition's Enabled flag. If the
 * definition names a quest subtype, the owner's active quest with that subtype is changed, and
 * nothing happens when no such quest is active. If no subtype is named, the triggering quest is
 * changed. There is no server check, so this runs on whichever side performs the action.
 */
using Medieval.Definitions.Quests.Actions;
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Sandbox.Game.Gui;

namespace Medieval.Entities.Components.Quests.Actions;

[MyQuestActionType(typeof(MyObjectBuilder_QuestActionSetSuccessConditionEnabled))]
public class MyQuestActionSetSuccessConditionEnabled : MyQuestActionBase
{
    public override void Init(MyQuestActionBaseDefinition definition)
    {
        base.Init(definition);
        _ = m_definition;
    }

    public override void PerformAction(MyQuestEntityComponent owner, MyQuest quest)
    {
        var myQuestActionSetFailConditionEnabledDefinition = m_definition as MyQuestActionSetSuccessConditionEnabledDefinition;
        if (myQuestActionSetFailConditionEnabledDefinition.QuestSubtypeId != VRage.Utils.MyStringHash.NullOrEmpty)
        {
            MyQuest activeQuest = owner.GetActiveQuest(myQuestActionSetFailConditionEnabledDefinition.QuestSubtypeId);
            if (activeQuest != null)
            {
                activeQuest.SetSuccessConditionsEnabled(myQuestActionSetFailConditionEnabledDefinition.Enabled);
            }
        }
        else
        {
            // With no subtype named, the quest that ran this action is the one changed.
            quest.SetSuccessConditionsEnabled(myQuestActionSetFailConditionEnabledDefinition.Enabled);
        }
    }
}
