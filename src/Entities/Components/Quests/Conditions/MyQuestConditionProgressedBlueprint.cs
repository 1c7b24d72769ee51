/*
 * Counts blueprint layers that progress for the owner's character and completes after the
 * definition's Amount. On the server it listens to the static layer-progressed event while active.
 * Each event says whether the layer was skipped, and only events whose flag equals the
 * definition's Skipped flag count. Progress is stored in the object builder, and the description
 * picks either the finish-layer text or the skip-layer text.
 */
using System.Collections.Generic;
using Medieval.Definitions.Quests.Conditions;
using Medieval.Entities.Components.Grid;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Game.Multiplayer;
using VRage;

namespace Medieval.Entities.Components.Quests.Conditions;

[MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionProgressedBlueprint))]
public class MyQuestConditionProgressedBlueprint : MyQuestConditionBase
{
    /// <summary>
    /// Number of matching layer events so far; it is clamped to Amount on completion.
    /// </summary>
    private int m_amountFinished;

    public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
    {
        base.Deserialize(builder);

        MyObjectBuilder_QuestConditionProgressedBlueprint myObjectBuilder_QuestConditionProgressedBlueprint = builder as MyObjectBuilder_QuestConditionProgressedBlueprint;
        m_amountFinished = myObjectBuilder_QuestConditionProgressedBlueprint.AmountFinished;
    }

    public override MyObjectBuilder_QuestConditionBase Serialize()
    {
        MyObjectBuilder_QuestConditionBase myObjectBuilder_QuestConditionBase = base.Serialize();

        MyObjectBuilder_QuestConditionProgressedBlueprint myObjectBuilder_QuestConditionProgressedBlueprint = myObjectBuilder_QuestConditionBase as MyObjectBuilder_QuestConditionProgressedBlueprint;

        myObjectBuilder_QuestConditionProgressedBlueprint.AmountFinished = m_amountFinished;

        return myObjectBuilder_QuestConditionBase;
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        // Only the server counts layers, so clients never subscribe.
        if (!Sync.IsServer)
            return;

        MySurvivalBlueprintBuildingGroup.OnLayerProgressed += HandleLayerCompleted;
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();

        if (!Sync.IsServer)
            return;

        MySurvivalBlueprintBuildingGroup.OnLayerProgressed -= HandleLayerCompleted;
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
            MyQuestConditionProgressedBlueprintDefinition myQuestConditionFinishBlueprintDefinition = m_definition as MyQuestConditionProgressedBlueprintDefinition;
            // Skipped chooses the text template, and both templates receive Amount and the current
            // count.
            if (!myQuestConditionFinishBlueprintDefinition.Skipped)
                description.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_FinishBlueprintLayer_Active), myQuestConditionFinishBlueprintDefinition.Amount, m_amountFinished));
            else
                description.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_SkipBlueprintLayer_Active), myQuestConditionFinishBlueprintDefinition.Amount, m_amountFinished));
        }

        return description;
    }

    private void HandleLayerCompleted(MySurvivalBlueprintBuildingGroup group, bool isSkipped)
    {
        // A group without an owner player gives a null entity, which cannot match a present owner.
        VRage.Game.Entity.MyEntity groupEntity = group.Owner?.ControlledEntity;
        if (Owner == null || groupEntity != Owner.Entity)
            return;

        MyQuestConditionProgressedBlueprintDefinition myQuestConditionFinishBlueprintDefinition = m_definition as MyQuestConditionProgressedBlueprintDefinition;
        // With Skipped false only layers completed normally count, and with Skipped true only
        // skipped layers count.
        if (myQuestConditionFinishBlueprintDefinition.Skipped != isSkipped)
            return;

        m_amountFinished++;

        // For example, with Amount 4, the fourth matching layer clamps the count to 4 and
        // completes the condition, and the earlier ones only call MarkDirty.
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
