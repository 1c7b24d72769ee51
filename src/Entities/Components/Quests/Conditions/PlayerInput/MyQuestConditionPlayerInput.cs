/*
 * Quest condition that completes when the owning player presses a configured input action. On the
 * machine whose local character owns the quest, activation pushes an input context bound to the
 * key. A press there completes the condition directly on the server, or from a client raises a
 * reliable static event to the server. On the server, each active instance subscribes to a shared
 * static event. When a client's message arrives, it resolves the sender's identity, and each
 * subscriber completes and unsubscribes only if that identity owns its quest.
 */
using System;
using Medieval.ObjectBuilders.Components.Quests.Conditions;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage;
using VRage.Game.Input;
using VRage.Network;
using VRage.Utils;

namespace Medieval.Entities.Components.Quests.Conditions.PlayerInput
{
  [StaticEventOwner]
  [MyQuestConditionType(typeof (MyObjectBuilder_QuestConditionPlayerInput))]
  public class MyQuestConditionPlayerInput : MyQuestConditionBase, IMyEventOwner, IMyEventProxy
  {
    private MyQuestConditionPlayerInputDefinition m_playerInputDefinition;
    private MyInputContext m_inputContext;

    /// <summary>
    /// Static and shared by every instance. Handlers receive the identity id of the client that
    /// pressed the key.
    /// </summary>
    private static event Action<long> OnClientResponseReceived;

    public override void Init(Medieval.Definitions.Quests.Conditions.MyQuestConditionBaseDefinition definition)
    {
      base.Init(definition);
      m_playerInputDefinition = m_definition as MyQuestConditionPlayerInputDefinition;
    }

    ~MyQuestConditionPlayerInput()
    {
      OnClientResponseReceived -= new Action<long>(HandleClientResponse);
    }

    public override void Deserialize(Medieval.ObjectBuilders.Components.Quests.Conditions.MyObjectBuilder_QuestConditionBase builder)
    {
      base.Deserialize(builder);
    }

    public override Medieval.ObjectBuilders.Components.Quests.Conditions.MyObjectBuilder_QuestConditionBase Serialize()
    {
      return base.Serialize();
    }

    protected override void OnActivate()
    {
      base.OnActivate();
      // The local owner with a bound key takes the input path, including a host that completes
      // directly in HandleInput. Everyone else takes the server subscription path, and non-owner
      // clients do nothing.
      if (MySession.Static.LocalCharacter != Owner.Entity || m_playerInputDefinition.Key == MyStringHash.NullOrEmpty)
      {
        if (!Sync.IsServer)
          return;
        MyQuestConditionPlayerInput.OnClientResponseReceived += new Action<long>(HandleClientResponse);
      }
      else
      {
        // Prevents pushing a second context if activation repeats.
        if (m_inputContext != null)
          return;
        m_inputContext = new MyInputContext("Quest");
        m_inputContext.RegisterAction(m_playerInputDefinition.Key, new InputEventHandler(HandleInput));
        m_inputContext.Push();
      }
    }

    protected override void OnDeactivate()
    {
      if (m_inputContext != null)
      {
        // Teardown pops and unregisters in reverse of setup before dropping the context.
        m_inputContext.Pop();
        m_inputContext.UnregisterAction(m_playerInputDefinition.Key);
        m_inputContext = (MyInputContext) null;
      }
      if (Sync.IsServer)
        MyQuestConditionPlayerInput.OnClientResponseReceived -= new Action<long>(HandleClientResponse);
      base.OnDeactivate();
    }

    public override System.Collections.Generic.List<string> GetDescription()
    {
      // Formats the active text with the key name, then converts key references through
      // ProcessString.
      string processString = global::Sandbox.Graphics.MyKeysToString.ProcessString(MyTexts.GetString(MyMedievalTexts.QuestCondition_PlayerInput_Active, m_playerInputDefinition.Key.String));
      System.Collections.Generic.List<string> description = base.GetDescription();
      description.Add(processString);
      return description;
    }

    private void HandleInput(ref MyInputContext.ActionEvent action)
    {
      if (action.Action == m_playerInputDefinition.Key)
      {
        if (Sync.IsServer)
        {
          MarkAsCompleted();
        }
        else
        {
          Func<IMyEventOwner, Action> inputHandledEvent = (Func<IMyEventOwner, Action>)(x => new Action(OnInputHandled));
          MyMultiplayer.RaiseStaticEvent(inputHandledEvent, default(EndpointId));
        }
      }
      // Leaves the action uncaptured, so handling it here does not mark the press as consumed.
      action.Captured = false;
    }

    [Event(null, 118)]
    [Reliable]
    [Server]
    private static void OnInputHandled()
    {
      // Resolves the sender's identity id, or 0 when the sender has no identity, before notifying
      // every subscribed instance.
      long identityFromSteamId = MyQuestConditionPlayerInput.ConvertSteamIdToPlayerIdentity(MyEventContext.Current.Sender.Value);
      if (MyQuestConditionPlayerInput.OnClientResponseReceived == null)
        return;
      MyQuestConditionPlayerInput.OnClientResponseReceived(identityFromSteamId);
    }

    private void HandleClientResponse(long playerId)
    {
      // An owner that is gone or closing makes the instance unsubscribe itself instead of
      // completing.
      if (Owner == null || Owner.Entity == null || Owner.Entity.MarkedForClose)
      {
        MyQuestConditionPlayerInput.OnClientResponseReceived -= new Action<long>(HandleClientResponse);
      }
      else
      {
        MyIdentity identityFromEntity = MyIdentities.Static.GetIdentityFromEntity(Owner.Entity);
        // Responses from other players' clients are ignored, so each client completes only its own
        // condition.
        if (identityFromEntity == null || identityFromEntity.Id != playerId)
          return;
        MyQuestConditionPlayerInput.OnClientResponseReceived -= new Action<long>(HandleClientResponse);
        MarkAsCompleted();
      }
    }

    private static long ConvertSteamIdToPlayerIdentity(ulong steamId)
    {
      // Reads the sender from the current event context, builds a player id from it and returns
      // that identity's id, or 0 when none exists.
      ulong senderId = MyEventContext.Current.Sender.Value;
      MyPlayer.PlayerId playerId = new MyPlayer.PlayerId(senderId);
      MyIdentity myIdentity = MyPlayers.Static.GetIdentity(playerId);
      return myIdentity != null ? myIdentity.Id : 0L;
    }
  }
}
