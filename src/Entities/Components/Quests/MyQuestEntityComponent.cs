/*
 * Lets a character hold quests: it keeps the active quest instances and a map of completed quest
 * subtypes to completion times, and saves and loads both through its object builder. The server is
 * authoritative. The public Server events (StartQuest, AbandonQuest, RemoveCompletedQuest,
 * SetQuestTracked) forward themselves to the server when called on a client, and the server
 * mirrors each change to the controlling player's client through the private Client events.
 * Pending quest data is taken from the player storage component. Quests are only activated once
 * the character has a controlling identity, either when it is added to the scene or one frame
 * after control is first taken. Quest instances report back through their OnQuestUpdated and
 * OnQuestCompleted events, which this component subscribes to and unsubscribes from as quests
 * start, finish or leave the scene.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.Quests;
using Medieval.Definitions.Quests.Actions;
using Medieval.Entities.Components.Quests.Actions;
using Medieval.Inventory.Items;
using Medieval.ObjectBuilders.Components.Quests;
using Medieval.World;
using Sandbox.Engine.Utils;
using Sandbox.Game.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Players;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.World;
using VRage.Collections;
using VRage.Components;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Components.Session;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Network;
using VRage.Profiler;
using VRage.Session;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.ModAPI;
using VRageMath;
using VRage.Inventory;
using Medieval.Entities.Components;
using VRage.Utils;
using VRage.Logging;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Entities.Entity.Stats.Extensions;
using System.Security.Policy;
using System.Linq.Expressions;
using Sandbox.Engine.Physics;
using VRage.Serialization;
using Sandbox.Game.Multiplayer;
using VRage.Components.Physics;
using Sandbox.Engine.Multiplayer;
namespace Medieval.Entities.Components.Quests;
using MySession = Sandbox.Game.World.MySession;

/// <summary>
/// The component injected into characters for the purpose of allowing them to play quests.
/// </summary>
[ReplicatedComponent]
[MyComponent(typeof(MyObjectBuilder_QuestEntityComponent))]
[MyDependency(typeof(MyCharacterControllerComponent), Recursive = true)]
public class MyQuestEntityComponent : MyEntityComponent, IMyWaypointProvider, IMyEventProxy, IMyItemActivateHandler
{
    /// <summary>
    /// Delegate to handle quest events.
    /// </summary>
    public delegate void QuestDelegate(MyQuestEntityComponent questComponent, MyStringHash questSubtypeId);

    /// <summary>
    /// Delegate to handle quest completion events.
    /// </summary>
    public delegate void QuestCompletedDelegate(MyQuestEntityComponent questComponent, MyStringHash questSubtypeId, CompletionCause completionCause);

    /// <summary>
    /// Delegate to handle quest tracked events.
    /// </summary>
    public delegate void QuestTrackedDelegate(MyQuestEntityComponent questComponent, MyStringHash questSubtypeId, bool isTracked);

    /// <summary>
    /// Delegate defined quest component initialization.
    /// </summary>
    public delegate void QuestComponentInitializedDelegate(MyQuestEntityComponent questComponent);

    /// <summary>
    /// Raised when the component detects that the quests have been initialized.
    /// </summary>
    public static event QuestComponentInitializedDelegate OnQuestComponentInitialized;
    /// <summary>
    /// Raised when a quest is started.
    /// </summary>
    public static event QuestDelegate OnQuestStarted;
    /// <summary>
    /// Raised when a quest is abandoned.
    /// </summary>
    public static event QuestDelegate OnQuestAbandoned;
    /// <summary>
    /// Raised when a quest is updated.
    /// </summary>
    public static event QuestDelegate OnQuestUpdated;
    /// <summary>
    /// Raised when a quest is completed.
    /// </summary>
    public static event QuestCompletedDelegate OnQuestCompleted;
    /// <summary>
    /// Raised when a quest is tracked.
    /// </summary>
    public static event QuestTrackedDelegate OnQuestTrackedChanged;

    /// <summary>
    /// A list of active quests.
    /// </summary>
    public IReadOnlyList<MyQuest> ActiveQuests => m_activeQuests;

    /// <summary>
    /// A list of completed quests.
    /// </summary>
    public IReadOnlyCollection<MyStringHash> CompletedQuests => m_completedQuests.Keys;

    /// <summary>
    /// Maps quest subtype to the Unix time in seconds at which it completed; a present key is what
    /// counts as completed, and the value is what GetQuestCompletionTime returns and Serialize
    /// writes.
    /// </summary>
    private Dictionary<MyStringHash, long> m_completedQuests = new Dictionary<MyStringHash, long>();
    /// <summary>
    /// Holds at most one quest per subtype on the server, because StartQuest rejects duplicates;
    /// entries leave only through completion handling.
    /// </summary>
    private List<MyQuest> m_activeQuests = new List<MyQuest>();
    /// <summary>
    /// Persisted so the initial quest is offered once per character and not again after a reload;
    /// it is set only past the creative-mode skip in StartInitialQuest.
    /// </summary>
    private bool m_isInitialQuestChecked;
    /// <summary>
    /// Stays null when the definition passed to Init is of another type; StartActiveQuests, the
    /// hunger handler and StartInitialQuest read it without a null check.
    /// </summary>
    private MyQuestEntityComponentDefinition m_definition;

    /// <inheritdoc />
    public override void Init(MyEntityComponentDefinition definition)
    {
        base.Init(definition);
        m_definition = definition as MyQuestEntityComponentDefinition;
    }

    /// <inheritdoc />
    public override void OnAddedToScene()
    {
        base.OnAddedToScene();

        // Loading from player storage only works when a controlling player already exists;
        // otherwise InitializeQuestsFromControllerData retries the same load after control is
        // taken.
        var player = MyPlayers.Static.GetControllingPlayer(Entity);
        if (player != null)
        {
            var storageBuilder = ((VRage.Session.MySession)MySession.Static).Components.Get<MyPlayerStorageComponent>().GetPlayerData(player.Id);
            if (storageBuilder.QuestData != null)
            {
                Deserialize(storageBuilder.QuestData);
                // The stored data is cleared after loading because Deserialize appends to the
                // existing list and map, so a second load of the same data would duplicate the
                // active quests.
                storageBuilder.QuestData = null;
            }
        }

        // By default we start the quests at first control.
        var owner = MyIdentities.Static.GetIdentityFromEntity(Entity);
        // A character whose identity has no controller yet gets no quest activation, hunger hook
        // or initial quest until ControlTaken fires.
        var isControlled = owner != null && owner.Controller != null;
            
        if (!isControlled)
        {
            // Register to the on taking control
            var controller = Entity.Components.Get<MyEntityControllerComponentBase>();
            // This subscription is removed again in controller_OnTakeControl or in
            // OnRemovedFromScene, whichever comes first.
            controller.ControlTaken += controller_OnTakeControl;
            return;
        }

        StartActiveQuests();
    }

    /// <inheritdoc />
    public override void OnRemovedFromScene()
    {
        base.OnRemovedFromScene();
        var controller = Entity.Components.Get<MyEntityControllerComponentBase>();
        // Removing the handler here covers characters that leave the scene without ever being
        // controlled.
        controller.ControlTaken -= controller_OnTakeControl;
            
        // Quests are detached and deactivated but stay in m_activeQuests, so a later Serialize
        // still writes them and a later StartActiveQuests can reactivate them.
        foreach (MyQuest quest in m_activeQuests)
        {
            quest.OnQuestCompleted -= HandleQuestCompletion;
            quest.OnQuestUpdated -= HandleQuestUpdate;
            quest.Deactivate();
        }

        MyEntityStatComponent stats = Entity.Components.Get<MyEntityStatComponent>();
        if (stats != null)
        {
            MyEntityStat foodStat = stats.GetFood();
            if (foodStat != null)
            {
                // Mirrors the subscription made on the server in StartActiveQuests; on clients it
                // removes nothing that was added.
                foodStat.OnValueChanged -= foodStat_OnStatChanged;
            }
        }
    }

    private void StartActiveQuests()
    {
        // Start initial quest.
        if (Sync.IsServer && !m_isInitialQuestChecked && m_definition.InitialQuest != MyStringHash.NullOrEmpty)
        {
            // The initial quest is started through a scheduled callback one frame later, which
            // runs the StartInitialQuest(long) overload.
            AddScheduledCallback(StartInitialQuest, 1);
        }

        // Register hunger quest
        if (Sync.IsServer)
        {
            MyEntityStatComponent stats = Entity.Components.Get<MyEntityStatComponent>();
            if (stats != null)
            {
                MyEntityStat foodStat = stats.GetFood();
                if (foodStat != null)
                {
                    // Only the server watches hunger, so the hunger quest is started by the
                    // authority and then mirrored to the client by StartQuest.
                    foodStat.OnValueChanged += foodStat_OnStatChanged;
                }
            }
        }
        
        // This must also be called on Add to Scene because when the entity is added to the
        // scene the first time, it is not possible to serialize the identity, and thus
        // the identity component. Since identity is based on inventory items, we must
        // load the quests once it is created or initialized.
        var identity = MyIdentities.Static.GetIdentityFromEntity(Entity);
        if (identity == null || identity.Controller == null)
        {
            // Returning here leaves every loaded quest inactive and OnQuestComponentInitialized
            // unraised, although the initial-quest callback and the hunger hook above are already
            // registered.
            MyLog.Default.Error($"{nameof(MyQuestEntityComponent)}.{nameof(StartActiveQuests)}() : Owner identity still bad! Critical error.");
            return;
        }

        // Start active quests.
        foreach (MyQuest quest in new List<MyQuest>(m_activeQuests))
        {
            // Handle completions on the server only.
            if (Sync.IsServer)
                quest.OnQuestCompleted += HandleQuestCompletion;
            // Clients only listen for updates; they learn of completion through
            // HandleQuestCompletion_Client instead.
            quest.OnQuestUpdated += HandleQuestUpdate;
            quest.Activate();
        }
                
        // Raised on every successful pass, so it can fire more than once if the component is added
        // to the scene again.
        OnQuestComponentInitialized?.Invoke(this);
    }

    private void foodStat_OnStatChanged(MyEntityStat stat, float oldValue, float newValue)
    {
        // Low food dictionary/initial food quest starting!
        if (oldValue >= 30f && newValue < 30f)
        {
            // StartQuest ignores the request if the hunger quest is already active, or if it was
            // completed and is not repeatable.
            StartQuest(m_definition.HungerQuest);
        }
    }

    /// <summary>
    /// Adds an initial quest to the active quests list if the player has never been controlled.
    /// </summary>
    public void StartInitialQuest(bool ignoreCreativeCheck = false)
    {
        // Does nothing in creative mode unless the check is ignored.
        if (MySession.Static.CreativeMode && !ignoreCreativeCheck)
        {
            // In creative mode the flag stays false, so every later StartActiveQuests on the
            // server schedules this again.
            return;
        }
        
        m_isInitialQuestChecked = true;
        
        // Duplicate, missing-definition and completed-non-repeatable cases are all filtered inside
        // StartQuest.
        StartQuest(m_definition.InitialQuest);
    }

    /// <inheritdoc />
    [Update(false)]
    public void StartInitialQuest(long deltaFrames)
    {
        // The scheduled-callback form; it always applies the creative-mode check.
        StartInitialQuest(false);
    }

    /// <inheritdoc />
    public override bool IsSerialized => true;

    /// <inheritdoc />
    public override void Deserialize(MyObjectBuilder_EntityComponent builder)
    {
        // The base call runs first, then the quest-specific fields are read from the same builder.
        base.Deserialize(builder);

        // The builder is assumed to be the quest component type; its fields are read without a
        // null check on this cast.
        MyObjectBuilder_QuestEntityComponent questComponentBuilder = builder as MyObjectBuilder_QuestEntityComponent;

        // Load completed quests.
        if (questComponentBuilder.CompletedQuests != null)
        {
            foreach (MyObjectBuilder_QuestEntityComponent.CompletedQuest questEntry in questComponentBuilder.CompletedQuests)
            {
                // The indexer overwrites, so if a subtype appears twice the later entry's
                // timestamp wins.
                m_completedQuests[MyStringHash.GetOrCompute(questEntry.QuestSubtypeId)] = questEntry.CompletionTimestamp;
            }
        }

        // Load active quests.
        if (questComponentBuilder.ActiveQuests != null)
        {
            foreach (MyObjectBuilder_Quest questBuilder in questComponentBuilder.ActiveQuests)
            {
                // The quest definition is looked up by the builder's subtype; entries without a
                // loaded definition are skipped and so disappear on the next save.
                MyQuestDefinition definition = MyDefinitionManager.Get<MyQuestDefinition>(MyObjectBuilderExtensions.GetId(questBuilder).SubtypeId);
                if (definition != null)
                {
                    MyQuest quest = new MyQuest(definition, this);

                    quest.Deserialize(questBuilder);

                    // Loaded quests are added but not activated or subscribed; StartActiveQuests
                    // does both.
                    m_activeQuests.Add(quest);
                }
            }
        }

        // Load initial quest shtuf.
        m_isInitialQuestChecked = questComponentBuilder.IsInitialQuestChecked;
    }

    /// <inheritdoc />
    public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
    {
        MyObjectBuilder_EntityComponent builder = base.Serialize(copy);

        MyObjectBuilder_QuestEntityComponent questComponentBuilder = builder as MyObjectBuilder_QuestEntityComponent;

        // Save completed quests.
        int completedQuestIndex = 0;
        // The array is sized to the map's count, and completedQuestIndex fills it in enumeration
        // order, so every slot is written exactly once.
        questComponentBuilder.CompletedQuests = new MyObjectBuilder_QuestEntityComponent.CompletedQuest[m_completedQuests.Count];
        foreach (var completedQuestEntry in m_completedQuests)
        {
            questComponentBuilder.CompletedQuests[completedQuestIndex] = new MyObjectBuilder_QuestEntityComponent.CompletedQuest();
            questComponentBuilder.CompletedQuests[completedQuestIndex].QuestSubtypeId = completedQuestEntry.Key.String;
            questComponentBuilder.CompletedQuests[completedQuestIndex].CompletionTimestamp = completedQuestEntry.Value;
            completedQuestIndex++;
        }

        // Save active quests.
        questComponentBuilder.ActiveQuests = new List<MyObjectBuilder_Quest>(m_activeQuests.Count);
        foreach (var activeQuest in m_activeQuests)
        {
            MyObjectBuilder_Quest questBuilder = activeQuest.Serialize() as MyObjectBuilder_Quest;

            questComponentBuilder.ActiveQuests.Add(questBuilder);
        }

        // Initial quest
        questComponentBuilder.IsInitialQuestChecked = m_isInitialQuestChecked;

        return builder;
    }

    /// <summary>
    /// Resolves the network endpoint of the player controlling this character; it returns null when
    /// no player controls it or that player has no connected client, and callers then skip the
    /// client notification.
    /// </summary>
    private EndpointId? GetEndpoint()
    {
        MyPlayer player = MyPlayers.Static.GetControllingPlayer(Entity);
        if (player == null)
        {
            return null;
        }
        MyNetworkClient client = null;
        if (!Sync.Clients.TryGetClient(player, out client))
        {
            return null;
        }
        return client.Endpoint;
    }

    /// <summary>
    /// Starts a quest and attaches it to this component.
    /// </summary>
    /// <param name="questSubtypeId">The id of the quest to start.</param>
    [Event, Reliable, Server]
    public void StartQuest(MyStringHash questSubtypeId)
    {
        // On a client the call is only forwarded; the local quest appears later through
        // StartQuest_Client.
        if (!Sync.IsServer)
        {
            MyMultiplayer.RaiseEvent(this, (MyQuestEntityComponent x) => x.StartQuest, questSubtypeId);
            return;
        }
        // Avoid adding the same instance twice.
        if (m_activeQuests.Find((x) => x.DefinitionId.SubtypeId == questSubtypeId) != null)
        {
            return;
        }

        // Looked up after the duplicate check, so an already-active subtype never logs a
        // missing-definition error.
        MyQuestDefinition definition = MyDefinitionManager.Get<MyQuestDefinition>(questSubtypeId);

        if (definition == null)
        {
            MyLog.Default.Error("Quest definition {0} was not found!", questSubtypeId);
            return;
        }

        // Only start repeatable quests again.
        if (m_completedQuests.ContainsKey(questSubtypeId) && !definition.IsRepeatable)
        {
            // For example, a completed non-repeatable quest returns here, while a repeatable one
            // starts again and keeps its old completion timestamp until it completes anew.
            return;
        }
        
        var quest = new MyQuest(definition, this);
        m_activeQuests.Add(quest);

        OnQuestStarted?.Invoke(this, questSubtypeId);
        
        // Completion is handled only on the server; the client is told afterwards by
        // HandleQuestCompletion.
        quest.OnQuestCompleted += HandleQuestCompletion;

        quest.OnQuestUpdated += HandleQuestUpdate;

        // The local character is skipped because the server process itself shows that character;
        // only a remote owner receives StartQuest_Client.
        if (Sync.IsServer && Entity != MySession.Static.LocalCharacter)
        {
            EndpointId? endpoint = GetEndpoint();
            if (endpoint.HasValue)
            {
                MyMultiplayer.RaiseEvent(this, (MyQuestEntityComponent x) => x.StartQuest_Client, questSubtypeId, endpoint.Value);
            }
        }

        // Start actions run only here on the server; the client mirror activates its copy without
        // running them.
        quest.PerformStartActions();
        quest.Activate();

        // The sender is the server's own id for local calls and the remote client's id otherwise;
        // if admin mode is on for that sender, the quest is completed immediately after starting.
        var sender = MyEventContext.Current.IsLocallyInvoked ? Sync.MyId : MyEventContext.Current.Sender.Value;
        if (MySession.Static.IsAdminModeEnabled(sender))
        {
            quest.ForceComplete();
        } 
    }

    [Event, Reliable, Client]
    private void StartQuest_Client(MyStringHash questSubtypeId)
    {
        // The client mirror has no duplicate, repeatable or null-definition checks; it trusts the
        // server's decision and subscribes only to updates.
        var quest = new MyQuest(MyDefinitionManager.Get<MyQuestDefinition>(questSubtypeId), this);
        m_activeQuests.Add(quest);

        OnQuestStarted?.Invoke(this, questSubtypeId);
        
        quest.OnQuestUpdated += HandleQuestUpdate;

        quest.Activate();
    }

    private void HandleQuestUpdate(MyQuest quest)
    {
        // The server pushes the quest's full serialized state to a remote owner after each update,
        // so the client copy never computes progress itself.
        if (Sync.IsServer && Entity != MySession.Static.LocalCharacter)
        {
            EndpointId? endpoint = GetEndpoint();
            if (endpoint.HasValue)
            {
                MyObjectBuilder_Quest questOb =
                    quest.Serialize() as MyObjectBuilder_Quest;
                MyMultiplayer.RaiseEvent(this,
                    (MyQuestEntityComponent x) => x.HandleQuestUpdate_Client, questOb,
                    endpoint.Value);
            }
        }

        OnQuestUpdated?.Invoke(this, quest.DefinitionId.SubtypeId);
    }

    [Event, Reliable, Client]
    private void HandleQuestUpdate_Client(MyObjectBuilder_Quest questOb)
    {
        if (questOb == null)
            return;
        // A quest that is missing on the client is ignored, as is a null payload.
        var quest = m_activeQuests.Find((x) => x.DefinitionId.SubtypeId == questOb.SubtypeId);

        if (quest == null)
            return;

        // The client's step index before applying the update decides whether a step transition
        // happened.
        var beforeIndex = quest.CurrentStepIndex;

        quest.Deactivate();
        if (beforeIndex != questOb.CurrentStepIndex)
        {
            // When the step changed, the actions of the step the client was on before the update
            // run locally, so client-side effects of finishing that step take place before the new
            // state is applied.
            var newStepCurrent = quest.Definition.Steps[beforeIndex];
            var actions = newStepCurrent.Actions;
            if (actions != null)
            {
                foreach (MyQuestActionBaseDefinition actionDef in actions)
                {
                    MyQuestActionBase action =
                        MyQuestActionBase.Factory.CreateInstance(actionDef.SerializedTypeId);
                    action.Init(actionDef);
                    action.PerformAction(this, quest);
                }
            }
        }
        // The quest is deactivated before its state is replaced and activated again afterwards, so
        // it runs with the server's state from then on.
        quest.Deserialize(questOb);
        quest.Activate();
        
        OnQuestUpdated?.Invoke(this, quest.DefinitionId.SubtypeId);
    }

    private void HandleQuestCompletion(MyQuest quest, CompletionCause completionCause)
    {
        // Removal and unsubscribing happen before the event, so listeners already see the quest
        // gone from ActiveQuests.
        m_activeQuests.Remove(quest);
        quest.OnQuestCompleted -= HandleQuestCompletion;
        quest.OnQuestUpdated -= HandleQuestUpdate;
        // Taken from the server's clock and sent to the client, so both sides record the same
        // completion time.
        var timeCompleted = DateTimeOffset.Now.ToUnixTimeSeconds();
        if (completionCause != default(CompletionCause))
        {
            // A cause equal to the enum's default value ends the quest without recording it, so
            // StartQuest can start it again even if it is not repeatable.
            m_completedQuests[quest.DefinitionId.SubtypeId] = timeCompleted;
        }

        OnQuestCompleted?.Invoke(this, quest.DefinitionId.SubtypeId, completionCause);

        // As with starts, the local character is skipped and only a remote owner is notified.
        if (Sync.IsServer && Entity != MySession.Static.LocalCharacter)
        {
            EndpointId? endpoint = GetEndpoint();
            if (endpoint.HasValue)
            {
                MyMultiplayer.RaiseEvent(this,
                    (MyQuestEntityComponent x) => x.HandleQuestCompletion_Client,
                    quest.DefinitionId.SubtypeId, completionCause, timeCompleted,
                    endpoint.Value);
            }
        }
    }

    [Event, Reliable, Client]
    private void HandleQuestCompletion_Client(MyStringHash questSubtypeId, CompletionCause completionCause,
        long completionTime)
    {
        // An unknown subtype is ignored, which also covers a duplicated completion message.
        var quest = m_activeQuests.Find((x) => x.DefinitionId.SubtypeId == questSubtypeId);

        if (quest == null)
            return;

        if (completionCause == CompletionCause.LastStepCompleted)
        {
            // Only a completion by its last step lets the client copy process that step before it
            // is removed.
            quest.HandleStepCompleted();
        }
            
        m_activeQuests.Remove(quest);
        quest.OnQuestUpdated -= HandleQuestUpdate;
        if (completionCause != default(CompletionCause))
        {
            // The server's timestamp is stored, not the client's clock, and the same default-cause
            // rule as on the server applies.
            m_completedQuests[quest.DefinitionId.SubtypeId] = completionTime;
        }

        OnQuestCompleted?.Invoke(this, quest.DefinitionId.SubtypeId, completionCause);
    }

    /// <summary>
    /// Abandons a started quest.
    /// </summary>
    /// <param name="questSubtypeId">The subtypeId of the quest to abandon.</param>
    [Event, Reliable, Server]
    public void AbandonQuest(MyStringHash questSubtypeId)
    {
        // Forwarded to the server, like StartQuest.
        if (!Sync.IsServer)
        {
            MyMultiplayer.RaiseEvent(this, (MyQuestEntityComponent x) => x.AbandonQuest, questSubtypeId);
            return;
        }
        
        MyQuest abandonedQuest = m_activeQuests.Find((x) => x.DefinitionId.SubtypeId == questSubtypeId);

        if (abandonedQuest == null)
        {
            return;
        }
        
        // The quest is failed but not removed here; it leaves m_activeQuests only if it reports
        // completion through HandleQuestCompletion.
        abandonedQuest.ForceFailure();

        OnQuestAbandoned?.Invoke(this, questSubtypeId);
    }

    [Event, Reliable, Server]
    public void RemoveCompletedQuest(MyStringHash questSubtypeId)
    {
        // Forwarded to the server; the client's own map changes only when
        // RemoveCompletedQuest_Notify arrives.
        if (!Sync.IsServer)
        {
            MyMultiplayer.RaiseEvent(this, (MyQuestEntityComponent x) => x.RemoveCompletedQuest, questSubtypeId);
            return;
        }

        // Removing a subtype that was never completed does nothing and sends nothing.
        if (!m_completedQuests.ContainsKey(questSubtypeId))
            return;

        m_completedQuests.Remove(questSubtypeId);

        // Only a remote caller is told of the removal, and the reply goes back to the client that
        // asked.
        if (!MyEventContext.Current.IsLocallyInvoked)
        {
            MyMultiplayer.RaiseEvent(this,
                (MyQuestEntityComponent x) => x.RemoveCompletedQuest_Notify, questSubtypeId,
                MyEventContext.Current.Sender);
        }
    }

    [Event, Reliable]
    private void RemoveCompletedQuest_Notify(MyStringHash questSubtypeId)
    {
        // Keeps the client's completed map in step with the server so the quest no longer counts
        // as completed.
        if (!m_completedQuests.ContainsKey(questSubtypeId))
            return;

        m_completedQuests.Remove(questSubtypeId);
    }

    /// <summary>
    /// Gets a specific active quest by its type. Returns null if the player is not playing that quest.
    /// </summary>
    /// <param name="questSubtypeId">The id of the quest to search for in active quests.</param>
    /// <returns>The quest, or null if not found.</returns>
    public MyQuest GetActiveQuest(MyStringHash questSubtypeId)
    {
        // Linear search over the active list; null means the quest is not in progress.
        foreach (var quest in ActiveQuests)
        {
            if (quest.DefinitionId.SubtypeId == questSubtypeId)
            {
                return quest;
            }
        }
        return null;
    }

    /// <summary>
    /// Gets whether the player is currently playing the quest type.
    /// </summary>
    /// <param name="questSubtypeId">The id of the quest to search for in active quests.</param>
    /// <returns>True if the quest is active.</returns>
    public bool IsQuestActive(MyStringHash questSubtypeId)
    {
        // Same lookup as GetActiveQuest, reduced to a yes or no answer.
        return m_activeQuests.Find((x) => x.DefinitionId.SubtypeId == questSubtypeId) != null;
    }

    /// <summary>
    /// Gets whether the player has completed the quest type.
    /// </summary>
    /// <param name="questSubtypeId">The id of the quest to search for in complete quests.</param>
    /// <returns>True if the quest was completed.</returns>
    public bool IsQuestCompleted(MyStringHash questSubtypeId)
    {
        // True for any recorded completion, including repeatable quests that have since been
        // started again.
        return m_completedQuests.ContainsKey(questSubtypeId);
    }
    
    /// <summary>
    /// Gets the completion time (as posix seconds) of a completed quest (or NULL if not
    /// completed yet).
    /// </summary>
    /// <param name="questSubtypeId">The id of the quest to search for in complete
    /// quests.</param>
    /// <returns>The quest completion time, or NULL if not found.</returns>
    public long? GetQuestCompletionTime(MyStringHash questSubtypeId)
    {
        long time = 0;
        // The lookup result decides between null and the stored time, so a timestamp of 0 still
        // counts as completed.
        if (!m_completedQuests.TryGetValue(questSubtypeId, out time))
            return null;
        return time;
    }

    /// <summary>
    /// Force fails a current quest. This is mainly available as an admin tool /fail quest.
    /// </summary>
    /// <param name="questSubtypeId"></param>
    /// <returns>True if the quest was failed.</returns>
    public bool FailQuest(MyStringHash questSubtypeId)
    {
        // Unlike AbandonQuest this is not forwarded; on a client it just reports false.
        if (!Sync.IsServer)
        {
            return false;
        }
                
        MyQuest abandonedQuest = m_activeQuests.Find((x) => x.DefinitionId.SubtypeId == questSubtypeId);
        if (abandonedQuest == null)
        {
            return false;
        }
                
        // Fails the quest without raising OnQuestAbandoned, unlike AbandonQuest.
        abandonedQuest.ForceFailure();

        return true;
    }

    /// <summary>
    /// Forces a quest to complete. This is mainly available as an admin tool with /complete quest.
    /// </summary>
    /// <param name="questSubtypeId"></param>
    /// <returns>True if the quest was completed.</returns>
    public bool CompleteQuest(MyStringHash questSubtypeId)
    {
        if (!Sync.IsServer)
        {
            // Server-only for the same reason as FailQuest, and also not forwarded.
            return false;
        }
                
        MyQuest completedQuest = m_activeQuests.Find((x) => x.DefinitionId.SubtypeId == questSubtypeId);
        if (completedQuest == null)
        {
            return false;
        }

        // Whatever follows completion is left to the quest and its OnQuestCompleted event.
        completedQuest.ForceComplete();

        return true;
    }

    /// <summary>
    /// Sets a current quest to be tracked or untracked on waypoints.
    /// </summary>
    /// <param name="questSubtypeId"></param>
    /// <returns></returns>
    [Event, Reliable, Server]
    public void SetQuestTracked(MyStringHash questSubtypeId, bool isTracked)
    {
        if (!Sync.IsServer)
        {
            // Forwarded to the server, which decides and then echoes the change back.
            MyMultiplayer.RaiseEvent(this, (MyQuestEntityComponent x) => x.SetQuestTracked, questSubtypeId,
                isTracked);
            return;
        }
        MyQuest quest = m_activeQuests.Find((x) => x.DefinitionId.SubtypeId == questSubtypeId);
        if (quest == null)
        {
            return;
        }

        // Setting the same value again changes nothing and sends no event or message.
        if (quest.IsTracked != isTracked)
        {
            quest.IsTracked = isTracked;
            
            OnQuestTrackedChanged?.Invoke(this, questSubtypeId, isTracked);

            // Unlike start, update and completion, this sends to any endpoint found, without the
            // local-character check.
            EndpointId? endpoint = GetEndpoint();
            if (endpoint.HasValue)
            {
                MyMultiplayer.RaiseEvent(this, (MyQuestEntityComponent x) => x.SetQuestTracked_Client, questSubtypeId,
                    isTracked, endpoint.Value);
            }
        }
    }

    [Event, Reliable, Client]
    private void SetQuestTracked_Client(MyStringHash questSubtypeId, bool isTracked)
    {
        // A missing quest on the client is ignored.
        MyQuest quest = m_activeQuests.Find((x) => x.DefinitionId.SubtypeId == questSubtypeId);
        if (quest == null)
        {
            return;
        }

        // The value is applied unconditionally because the server only sends actual changes.
        quest.IsTracked = isTracked;
        
        OnQuestTrackedChanged?.Invoke(this, questSubtypeId, isTracked);
    }

    /// <summary>
    /// Gets whether the quest is tracked or not. Always returns false if quest is not in progress.
    /// </summary>
    /// <param name="questSubtypeId"></param>
    /// <returns></returns>
    public bool IsQuestTracked(MyStringHash questSubtypeId)
    {
        MyQuest quest = m_activeQuests.Find((x) => x.DefinitionId.SubtypeId == questSubtypeId);
        if (quest == null)
        {
            return false;
        }

        // False both for untracked quests and for quests that are not active.
        return quest.IsTracked;
    }

    /// <inheritdoc />
    public IEnumerable<MyWaypoint> GetWaypoints(long player, Vector3D location, double range)
    {
        // Contributes no waypoints, so the provider interface yields an empty sequence.
        yield break;
    }

    public bool CanHandle(MyInventoryItem item)
    {
        // Only quest items are routed to Activate.
        return item is MyQuestItem;
    }

    public bool Activate(MyEntity target, MyInventoryBase inventory, MyInventoryItem item, bool activate)
    {
        // The item must be used on the character that owns this component.
        if (target != Entity)
            return false;
        
        MyQuestItemDefinition questItemDefinition = item.GetDefinition() as MyQuestItemDefinition;
        if (questItemDefinition == null)
            return false;

        MyQuestDefinition questDefinition = MyDefinitionManager.Get<MyQuestDefinition>(questItemDefinition.Quest);
        if (questDefinition == null)
            return false;

        // An already-active quest leaves the item in the inventory and reports failure.
        if (IsQuestActive(questDefinition.Id.SubtypeId))
            return false;

        // For example, reading the item for a completed non-repeatable quest starts nothing, but
        // still plays the sound and consumes the item below.
        if (questDefinition.IsRepeatable || !IsQuestCompleted(questDefinition.Id.SubtypeId))
        {
            StartQuest(questDefinition.Id.SubtypeId);
        }

        var readSound = Entity.Get<MyCharacterSoundComponent>();
        // The sound plays only if the character has a sound component.
        readSound?.StartSecondarySound(questItemDefinition.UseSound, true);

        // One unit is removed and true is returned whether or not a quest was started.
        inventory.Remove(item, 1);

        return true;
    }

    private void controller_OnTakeControl(MyIdentity obj)
    {
        var controller = Entity.Components.Get<MyEntityControllerComponentBase>();
        // The handler unsubscribes itself, so it runs only for the first control taken.
        controller.ControlTaken -= controller_OnTakeControl;

        if (Sync.IsServer)
        {
            // Only the server schedules loading and activation one frame later; clients get quest
            // state from the server's events.
            AddScheduledCallback(InitializeQuestsFromControllerData, 1);
        }
    }

    [Update(false)]
    private void InitializeQuestsFromControllerData(long deltaFrames)
    {
        // Quest component may have not loaded the quests yet because, sounds like, the
        // identity inventory items (and probably the identity inventories) are not
        // deserialized at the point when the character is added to the scene.
        var player = MyPlayers.Static.GetControllingPlayer(Entity);
        // With no controlling player the method returns without starting quests, and nothing
        // reschedules it.
        if (player == null)
        {
            // Player was not created yet?! This should never happen.
            return;
        }

        var storageBuilder = ((VRage.Session.MySession)MySession.Static).Components.Get<MyPlayerStorageComponent>().GetPlayerData(player.Id);
        // Same load-and-clear step as OnAddedToScene, so the data is applied once whichever path
        // runs first.
        if (storageBuilder.QuestData != null)
        {
            Deserialize(storageBuilder.QuestData);
            storageBuilder.QuestData = null;
        }
        
        // Activation now runs with the identity and controller in place, which StartActiveQuests
        // requires.
        StartActiveQuests();
    }
}
