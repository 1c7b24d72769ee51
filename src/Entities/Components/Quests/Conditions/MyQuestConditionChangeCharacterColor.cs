/*
 * Completes as soon as the owner's character changes the color of its clothes. On the server,
 * activation subscribes to the static color-changed event and deactivation unsubscribes. The
 * handler ignores every other character. The condition keeps no progress of its own, so
 * serialization just uses the base, and the active description is a fixed English sentence rather
 * than a localized text.
 */
using System.Collections.Generic;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Multiplayer;

namespace Medieval.Entities.Components.Quests.Conditions;

[MyQuestConditionType(typeof(MyObjectBuilder_QuestConditionChangeCharacterColor))]
public class MyQuestConditionChangeCharacterColor : MyQuestConditionBase
{
    public override void Deserialize(MyObjectBuilder_QuestConditionBase builder)
    {
        base.Deserialize(builder);
    }

    public override MyObjectBuilder_QuestConditionBase Serialize()
    {
        return base.Serialize();
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        if (!Sync.IsServer)
            return;

        // This is a static event shared by all characters, so OnDeactivate must remove the handler
        // again.
        MyCharacterExtensions.OnColorChanged += MyCharacterExtensions_OnColorChanged;
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();

        if (!Sync.IsServer)
            return;

        MyCharacterExtensions.OnColorChanged -= MyCharacterExtensions_OnColorChanged;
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
            description.Add("Change color of clothes at wardrobe.");
        }

        return description;
    }

    private void MyCharacterExtensions_OnColorChanged(VRage.Game.Entity.MyEntity character)
    {
        // Color changes on any other character are ignored, so only the owner's change completes
        // the condition.
        if (character != Owner.Entity)
            return;

        MarkAsCompleted();
    }
}
