/*
 * Counts blueprint building groups that end for the owner's character and completes after Amount
 * of them. Whether finished or cancelled groups count depends on the definition's Cancelled flag.
 * On the server it listens to the static blueprint-completed event from activation until
 * deactivation. The count is saved and restored through the object builder. The description shows
 * either the finish progress text or the cancel progress text.
 */
using System.Collections.Generic;
using Medieval.Definitions.Quests.Conditions;
using Medieval.Entities.Components.Grid;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Game.Multiplayer;
using VRage;

namespace Medieval.Entities.Components.Quests.Conditions;

[MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionFinishBlueprint))]
public class MyQuestConditionFinishBlueprint : MyQuestConditionBase
{
    /// <summary>
    /// Number of matching blueprint endings seen so far; it is clamped to Amount on completion.
    /// </summary>
    private int m_amountFinished;

    public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
    {
        base.Deserialize(builder);

        MyObjectBuilder_QuestConditionFinishBlueprint myObjectBuilder_QuestConditionFinishBlueprint = builder as MyObjectBuilder_QuestConditionFinishBlueprint;
        m_amountFinished = myObjectBuilder_QuestConditionFinishBlueprint.AmountFinished;
    }

    public override MyObjectBuilder_QuestConditionBase Serialize()
    {
        MyObjectBuilder_QuestConditionBase myObjectBuilder_QuestConditionBase = base.Serialize();

        MyObjectBuilder_QuestConditionFinishBlueprint myObjectBuilder_QuestConditionFinishBlueprint = myObjectBuilder_QuestConditionBase as MyObjectBuilder_QuestConditionFinishBlueprint;

        myObjectBuilder_QuestConditionFinishBlueprint.AmountFinished = m_amountFinished;

        return myObjectBuilder_QuestConditionBase;
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        // Only the server tracks progress, so clients never subscribe.
        if (!Sync.IsServer)
            return;

        MySurvivalBlueprintBuildingGroup.OnBlueprintCompleted += HandleBlueprintCompleted;
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();

        if (!Sync.IsServer)
            return;

        MySurvivalBlueprintBuildingGroup.OnBlueprintCompleted -= HandleBlueprintCompleted;
    }

    public override List<string> GetDescription()
    {
        List<string> description = base.GetDescription();

        if (IsCompleted)
        {
            description.AddRange(m_definition.GetCompletedDescription());
        }
        else
        {
            MyQuestConditionFinishBlueprintDefinition myQuestConditionFinishBlueprintDefinition = m_definition as MyQuestConditionFinishBlueprintDefinition;
            // Cancelled chooses the text template, and both templates receive Amount and the
            // current count.
            if (!myQuestConditionFinishBlueprintDefinition.Cancelled)
                description.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_FinishBlueprint_Active), myQuestConditionFinishBlueprintDefinition.Amount, m_amountFinished));
            else
                description.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_CancelBlueprint_Active), myQuestConditionFinishBlueprintDefinition.Amount, m_amountFinished));

        }

        return description;
    }

    private void HandleBlueprintCompleted(MySurvivalBlueprintBuildingGroup group, bool isCancelled)
    {
        // The group's owner player may be null, which gives a null entity that cannot match a
        // present owner.
        VRage.Game.Entity.MyEntity groupEntity = group.Owner?.ControlledEntity;
        if (Owner == null || groupEntity != Owner.Entity)
            return; 
        
        MyQuestConditionFinishBlueprintDefinition myQuestConditionFinishBlueprintDefinition = m_definition as MyQuestConditionFinishBlueprintDefinition;
        // The definition's Cancelled flag picks which endings count: when it is false only
        // finished blueprints count, and when it is true only cancelled ones count.
        if (myQuestConditionFinishBlueprintDefinition.Cancelled != isCancelled)
            return;

        m_amountFinished++;

        // For example, with Amount 2, the first match calls MarkDirty and the second clamps the
        // count to 2 and completes the condition.
        if (m_amountFinished >= myQuestConditionFinishBlueprintDefinition.Amount)
        {
            m_amountFinished = myQuestConditionFinishBlueprintDefinition.Amount;
            MarkAsCompleted();
        }
        else
        {
            MarkDirty();
        }
    }
}
