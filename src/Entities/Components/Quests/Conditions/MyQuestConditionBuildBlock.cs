/*
 * Quest condition that counts the allowed blocks the owner's character finishes building and
 * completes once the definition's Amount is reached. On the server, activation either completes at
 * once or subscribes to the builder tool's static finished-building event. It completes at once
 * when the definition lists no allowed blocks or the session does not require resources for
 * building. Deactivation removes the subscription. The count is saved and restored through the
 * object builder, so progress survives a reload. GetDescription shows either the completed text or
 * a progress line that names the allowed block or blocks.
 */
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Quests.Conditions;
using Medieval.GameSystems.Tools;
using Medieval.ObjectBuilders;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage;
using VRage.Definitions.Block;
using VRage.Game;

namespace Medieval.Entities.Components.Quests.Conditions;

[MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionBuildBlock))]
public class MyQuestConditionBuildBlock : MyQuestConditionBase
{
    /// <summary>
    /// Number of allowed blocks built so far; it is clamped to Amount once the condition completes.
    /// </summary>
    private int m_amountBuilt;

    public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
    {
        base.Deserialize(builder);

        MyObjectBuilder_QuestConditionBuildBlock myObjectBuilder_QuestConditionBuildBlock = builder as MyObjectBuilder_QuestConditionBuildBlock;
        // Restoring the saved count lets a reloaded quest continue from its earlier progress.
        m_amountBuilt = myObjectBuilder_QuestConditionBuildBlock.AmountBuilt;
    }

    public override MyObjectBuilder_QuestConditionBase Serialize()
    {
        MyObjectBuilder_QuestConditionBase myObjectBuilder_QuestConditionBase = base.Serialize();

        // The base creates the builder through the factory for this instance's type, so it is cast
        // to the build-block builder so the count can be added.
        MyObjectBuilder_QuestConditionBuildBlock myObjectBuilder_QuestConditionBuildBlock = myObjectBuilder_QuestConditionBase as MyObjectBuilder_QuestConditionBuildBlock;

        myObjectBuilder_QuestConditionBuildBlock.AmountBuilt = m_amountBuilt;

        return myObjectBuilder_QuestConditionBase;
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        // Clients neither count builds nor complete the condition; progress comes only from events
        // on the server.
        if (!Sync.IsServer)
            return;

        MyQuestConditionBuildBlockDefinition myQuestConditionBuildBlockDefinition = m_definition as MyQuestConditionBuildBlockDefinition;
        // With no allowed blocks there is nothing to count, and without resource requirements the
        // task is treated as already met. In both cases the count is set to Amount and the
        // condition completes at once.
        if (myQuestConditionBuildBlockDefinition.AllowedBlocks.Count == 0 || !(MySession.Static.Settings as MyObjectBuilder_MedievalSessionSettings).BuildingRequiresResources)
        {
            m_amountBuilt = myQuestConditionBuildBlockDefinition.Amount;
            MarkAsCompleted();
        }
        else
        {
            // This is a static event, so OnDeactivate must remove the handler, or this instance
            // would keep receiving build events.
            MyBuilderToolBehavior.OnFinishedBuilding += MyBuilderItemBehavior_OnFinishedBuilding;
        }
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();

        if (!Sync.IsServer)
            return;

        MyBuilderToolBehavior.OnFinishedBuilding -= MyBuilderItemBehavior_OnFinishedBuilding;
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
            MyQuestConditionBuildBlockDefinition myQuestConditionBuildBlockDefinition = m_definition as MyQuestConditionBuildBlockDefinition;
            // For a single allowed block, its display name is used, or the id's text if its
            // definition cannot be found. The format receives Amount twice along with the current
            // count.
            if (myQuestConditionBuildBlockDefinition.AllowedBlocks.Count == 1)
            {
                MyDefinitionId blockId = myQuestConditionBuildBlockDefinition.AllowedBlocks.First();
                MyBlockDefinition blockDefinition = MyDefinitionManager.Get<MyBlockDefinition>(blockId);

                string displayName = blockId.ToString();
                if (blockDefinition != null)
                    displayName = blockDefinition.DisplayNameText;

                description.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_BuildBlock_Active), myQuestConditionBuildBlockDefinition.Amount, displayName, m_amountBuilt, myQuestConditionBuildBlockDefinition.Amount));
            }
            else if (myQuestConditionBuildBlockDefinition.AllowedBlocks.Count > 1)
            {
                // For several blocks, the display names of the definitions that are found are
                // joined with commas, and missing definitions are left out. For example, three ids
                // with one unknown give "A, B". With no allowed blocks, no progress line is added.
                string displayName = string.Empty;
                foreach (var blockId in myQuestConditionBuildBlockDefinition.AllowedBlocks)
                {
                    MyBlockDefinition blockDefinition = MyDefinitionManager.Get<MyBlockDefinition>(blockId);
                    if (blockDefinition == null)
                        continue;

                    if (displayName.Length != 0)
                        displayName += ", ";

                    displayName += blockDefinition.DisplayNameText;
                }

                description.Add(string.Format(MyTexts.GetString(MyMedievalTexts.QuestCondition_BuildBlock_List_Active), myQuestConditionBuildBlockDefinition.Amount, displayName, m_amountBuilt));
            }
        }

        return description;
    }

    private void MyBuilderItemBehavior_OnFinishedBuilding(MyPlayer buildingPlayer, MyDefinitionId blockDefinitionId)
    {
        // Only builds by the player whose controlled entity is this condition's owner entity count
        // toward progress.
        if (Owner == null || buildingPlayer.ControlledEntity != Owner.Entity)
            return;

        MyQuestConditionBuildBlockDefinition myQuestConditionBuildBlockDefinition = m_definition as MyQuestConditionBuildBlockDefinition;
        // Blocks outside the allowed set are ignored.
        if (!myQuestConditionBuildBlockDefinition.AllowedBlocks.Contains(blockDefinitionId))
            return;

        m_amountBuilt++;

        // For example, with Amount 3, the first two allowed blocks only call MarkDirty. The third
        // sets the count to 3 and completes the condition.
        if (m_amountBuilt >= myQuestConditionBuildBlockDefinition.Amount)
        {
            m_amountBuilt = myQuestConditionBuildBlockDefinition.Amount;
            MarkAsCompleted();
        }
        else
        {
            MarkDirty();
        }
    }
}
