/*
 * Marks the tutorial as completed in the game config of the player whose character owns the quest.
 * The server first checks whether the owner is its own local character. If so, it updates and
 * saves its own config. Otherwise it finds the owner's identity and player and sends a reliable
 * event to that player's client, where the handler makes the same config change.
 */
using Medieval.Definitions.Quests.Actions;
using Medieval.ObjectBuilders.Components.Quests.Actions;
using Sandbox;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage.Game;
using VRage.Network;
using VRage.Utils;

namespace Medieval.Entities.Components.Quests.Actions;

[StaticEventOwner]
[MyQuestActionType(typeof(MyObjectBuilder_QuestActionFlagTutorialCompleted))]
public class MyQuestActionFlagTutorialCompleted : MyQuestActionBase
{
    public override void Init(MyQuestActionBaseDefinition definition)
    {
        base.Init(definition);
        _ = m_definition;
    }

    public override void PerformAction(MyQuestEntityComponent owner, MyQuest quest)
    {
        if (!Sync.IsServer)
        {
            return;
        }

        // The owner is not this machine's local character, so the config that must change lives on
        // another machine.
        if (MySession.Static.LocalCharacter != owner.Entity)
        {
            MyIdentity identityFromEntity = MyIdentities.Static.GetIdentityFromEntity(owner.Entity);
            if (identityFromEntity == null)
            {
                return;
            }

            MyPlayer player = MyPlayers.Static.GetPlayer(identityFromEntity);
            if (player != null)
            {
                // The event goes only to that player's endpoint; if the identity or the player
                // cannot be found, nothing is sent.
                MyMultiplayer.RaiseStaticEvent((IMyEventOwner x) => FlagTutorialCompletion, (EndpointId)player);
            }
        }
        else if (MySandboxGame.Config.Tutorial == TutorialSetting.Show)
        {
            MySandboxGame.Config.Tutorial = TutorialSetting.Complete;
            MySandboxGame.Config.Save();
        }
    }

    [Event(null, 49)]
    [Reliable]
    [Client]
    private static void FlagTutorialCompletion()
    {
        // Only a Show setting is changed, so a config that already holds another value keeps it.
        if (MySandboxGame.Config.Tutorial == TutorialSetting.Show)
        {
            MySandboxGame.Config.Tutorial = TutorialSetting.Complete;
            MySandboxGame.Config.Save();
        }
    }
}
