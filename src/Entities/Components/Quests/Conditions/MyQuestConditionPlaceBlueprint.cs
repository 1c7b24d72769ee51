/*
 * Counts blueprint placements made by the owner's entity and completes once the definition's
 * Amount is reached. On the server it listens to the static grid-placed event while the condition
 * is active. A placement counts only if at least one placed entity carries the blueprint grid tag.
 * When GridFamily is set, the first placed entity's grid family must also match it. The count is
 * saved and restored through the object builder.
 */
using System.Collections.Generic;
using Medieval.Definitions.Quests.Conditions;
using Medieval.GameSystems.Building;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using VRage;
using VRage.Components.Entity.CubeGrid;
using VRage.Definitions.Grid;
using VRage.Game.Entity;
using VRage.Utils;

namespace Medieval.Entities.Components.Quests.Conditions;

[MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionPlaceBlueprint))]
public class MyQuestConditionPlaceBlueprint : MyQuestConditionBase
{
    /// <summary>
    /// Number of valid blueprint placements so far; it is clamped to Amount on completion.
    /// </summary>
    private int m_amountPlaced;

    public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
    {
        base.Deserialize(builder);

        MyObjectBuilder_QuestConditionPlaceBlueprint myObjectBuilder_QuestConditionPlaceBlueprint = builder as MyObjectBuilder_QuestConditionPlaceBlueprint;
        m_amountPlaced = myObjectBuilder_QuestConditionPlaceBlueprint.AmountPlaced;
    }

    public override MyObjectBuilder_QuestConditionBase Serialize()
    {
        MyObjectBuilder_QuestConditionBase myObjectBuilder_QuestConditionBase = base.Serialize();

        MyObjectBuilder_QuestConditionPlaceBlueprint myObjectBuilder_QuestConditionPlaceBlueprint = myObjectBuilder_QuestConditionBase as MyObjectBuilder_QuestConditionPlaceBlueprint;

        myObjectBuilder_QuestConditionPlaceBlueprint.AmountPlaced = m_amountPlaced;

        return myObjectBuilder_QuestConditionBase;
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        // Clients do not subscribe, so placements are counted only on the server.
        if (!Sandbox.Game.Multiplayer.Sync.IsServer)
            return;

        MyGridPlacer.OnGridPlaced += OnGridPlaced;
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();

        if (!Sandbox.Game.Multiplayer.Sync.IsServer)
            return;

        MyGridPlacer.OnGridPlaced -= OnGridPlaced;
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
            MyQuestConditionPlaceBlueprintDefinition myQuestConditionPlaceBlueprintDefinition = m_definition as MyQuestConditionPlaceBlueprintDefinition;
            description.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_PlaceBlueprint_Active), myQuestConditionPlaceBlueprintDefinition.Amount, m_amountPlaced));
        }

        return description;
    }

    private void OnGridPlaced(MyEntity builder, List<MyEntity> placedEntities)
    {
        // Only placements whose builder entity is this condition's owner entity are considered.
        if (Owner == null || builder != Owner.Entity)
            return;

        // An empty placement has no first entity to inspect, so it is ignored.
        if (placedEntities.Count == 0)
            return;

        MyQuestConditionPlaceBlueprintDefinition myQuestConditionPlaceBlueprintDefinition = m_definition as MyQuestConditionPlaceBlueprintDefinition;

        // The family comes only from the first placed entity. If that entity has no grid data
        // component, the hash is null and the family check is skipped.
        MyStringHash? gridFamilyHash = placedEntities[0]?.Get<MyGridDataComponent>()?.GridFamilyId.SubtypeId;
        // A placement is rejected only when the placed family is known, the definition names a
        // family, and the two differ. An empty GridFamily accepts any family.
        if (gridFamilyHash != null && myQuestConditionPlaceBlueprintDefinition.GridFamily != MyStringHash.NullOrEmpty && myQuestConditionPlaceBlueprintDefinition.GridFamily != gridFamilyHash.Value)
            return;

        // Placements with no blueprint-tagged entity do not count, and one tagged entity is
        // enough.
        bool foundTag = false;
        foreach (MyEntity placedEntity in placedEntities)
        {
            if (placedEntity.HasTag(MyGridFamilyDefinition.BlueprintGridTag))
            {
                foundTag = true;
                break;
            }
        }

        if (!foundTag)
            return;


        m_amountPlaced++;

        // For example, with Amount 1, the first valid placement clamps the count to 1 and
        // completes the condition.
        if (m_amountPlaced >= myQuestConditionPlaceBlueprintDefinition.Amount)
        {
            m_amountPlaced = myQuestConditionPlaceBlueprintDefinition.Amount;
            MarkAsCompleted();
        }
        else
        {
            MarkDirty();
        }
    }
}
