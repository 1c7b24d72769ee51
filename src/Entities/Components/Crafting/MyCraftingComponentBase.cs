/*
 * Runs one crafting recipe at a time for an entity, with the server making every decision and
 * broadcasting it to clients through replicated events. Requests enter through AddToProduction or
 * CancelCurrentCraft; clients forward them to the server, which takes prerequisites out of the
 * input inventory, stamps an absolute completion time and schedules Update for that moment, where
 * the results go into the output inventory. Power providers on the same entity can pause and
 * resume a craft by swapping the completion time for a stored remaining duration and back.
 * Inventories are resolved lazily, and each can be limited to the items named by the crafting
 * categories' recipes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Collections;
using VRage.Components;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Network;
using VRage.Utils;
using Sandbox.Game;
using Sandbox.Game.World;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.Entities.Inventory.Constraints;
using Sandbox.Game.Multiplayer;
using Medieval.Definitions.Crafting;
using Medieval.Inventory;
using Medieval.ObjectBuilders.Components.Crafting;
using Medieval.ObjectBuilders.Definitions.Crafting;

namespace Medieval.Entities.Components.Crafting
{
    [Obsolete("Legacy crafting component, use MyCraftingComponent instead.")]
    [MyComponent(typeof(MyObjectBuilder_CraftingComponentBase))]
    [ReplicatedComponent]
    public abstract class MyCraftingComponentBase : MyEntityComponent, IMyComponentEventProvider, IMyEventProxy, IMyEventOwner
    {
        public static string CRAFTING_STARTED_EVENT_NAME = "CraftingStart";
        public static string CRAFTING_STOPPED_EVENT_NAME = "CraftingStop";

        /// <summary>
        /// Names answered by HasEvent and raised on the entity's event bus whenever a craft starts,
        /// resumes, pauses, finishes or is cancelled.
        /// </summary>
        protected static HashSet<string> ComponentEvents = new HashSet<string>()
        {
            CRAFTING_STARTED_EVENT_NAME,
            CRAFTING_STOPPED_EVENT_NAME
        };

        protected MyCraftingComponentBaseDefinition m_definition;
        protected List<IMyPowerProvider> m_powerProviders;

        /// <summary>
        /// Decides which recipes pass CanCraft and which items CreateConstraints allows. It is
        /// cleared when the component leaves its container.
        /// </summary>
        protected HashSet<MyCraftingCategoryDefinition> m_craftingCategories = new HashSet<MyCraftingCategoryDefinition>();

        /// <summary>
        /// Non-null exactly while a craft is running or paused, so IsCrafting reads straight from
        /// it.
        /// </summary>
        protected MyCraftingRecipeDefinition m_currentProduction;
        /// <summary>
        /// Set to -1 when a craft ends or is cancelled.
        /// </summary>
        protected long m_currentCrafterId;
        protected MyInventory m_inputInventory;
        /// <summary>
        /// When this is resolved, prerequisites are parked here during a craft, so a cancel can
        /// hand back the exact items. When it is null, prerequisites are removed outright and
        /// re-added by id on cancel.
        /// </summary>
        protected MyInventory m_craftingInventory;
        protected MyInventory m_outputInventory;

        /// <summary>
        /// The full duration after CraftingSpeedMultiplier is applied. It serves as the divisor for
        /// CraftingProgress.
        /// </summary>
        protected TimeSpan m_craftingTime;
        /// <summary>
        /// Holds the time still needed only while a craft is paused or has just been deserialized.
        /// While a craft runs, it is zero and m_timeAtCraftCompletion carries an absolute game time
        /// instead, so at most one of the two is in use at once.
        /// </summary>
        protected TimeSpan m_remainingCraftingTime;
        protected TimeSpan m_timeAtCraftCompletion;
        protected bool m_isPowered;

        //for delayed scheduling after deserialization happens
        bool m_scheduleUpdateAfterDeserialize;
        MyComponentEventBus m_eventBus;

        public delegate void CraftCompletedDelegate(MyCraftingComponentBase craftingComponent, MyCraftingRecipeDefinition recipe, long crafterId);
        public static event CraftCompletedDelegate OnGlobalCraftCompleted = null;
        public event Action<MyCraftingComponentBase> CraftingStarted;
        public event Action<MyCraftingComponentBase> CraftingStopped;
        public event CraftCompletedDelegate OnCraftCompleted;

        /// <summary>
        /// Starts at the lowest value so the first inventory or ready-state change always moves it
        /// forward. Afterwards it only ever increases.
        /// </summary>
        protected long m_inventoryChangedTime = Int64.MinValue;
        /// <summary>
        /// False after the last finish attempt could not place its results in the output inventory.
        /// </summary>
        protected bool m_itemsAdded = true;

        protected enum FinishReason
        {
            Success,
            Pause,
            Cancel
        }

        public override string DebugName => "Crafting Component";

        /// <summary>
        /// An entity with no power providers counts as powered.
        /// </summary>
        public bool IsPowered => m_powerProviders == null || m_powerProviders.Count == 0 || m_isPowered;

        public float CraftingProgress
        {
            get
            {
                // A zero duration returns 0 here, which also keeps the divisions below from
                // dividing by zero.
                if (m_craftingTime.Ticks == 0) return 0;

                // While running, progress comes from the time left until completion. For example,
                // with a 10 s craft that completes 4 s from now, progress is 1 - 4/10 = 0.6.
                if (m_timeAtCraftCompletion > MySession.Static.ElapsedGameTime)
                {
                    var timeLeft = m_timeAtCraftCompletion - MySession.Static.ElapsedGameTime;
                    return 1f - (float)(timeLeft.TotalMilliseconds / m_craftingTime.TotalMilliseconds);
                }
                else if (m_remainingCraftingTime.Ticks > 0)
                {
                    return 1f - (float)(m_remainingCraftingTime.TotalMilliseconds / m_craftingTime.TotalMilliseconds);
                }

                return 0;
            }
        }

        public MyInventory InputInventory => m_inputInventory;

        public MyInventory OutputInventory => m_outputInventory;

        public MyCraftingRecipeDefinition CurrentCrafting => m_currentProduction;

        public long CurrentCrafterId => m_currentCrafterId;

        public CollectionReader<MyCraftingCategoryDefinition> CraftingCategories => m_craftingCategories;

        /// <summary>
        /// Multiplier applied to the time required to craft an item (1.0 = 100%).
        /// </summary>
        public float CraftingSpeedMultiplier { get; protected set; }

        public bool IsCrafting => m_currentProduction != null;

        public virtual bool WantsToCraft => IsCrafting;

        public MyStringId CraftString => m_definition.CraftString;

        public MyStringId CraftingString => m_definition.CraftingString;

        public TimeSpan TimeAtCraftCompletionTime => m_timeAtCraftCompletion;

        /// <summary>
        /// Uses the paused remaining time when one is stored. Otherwise it measures the distance to
        /// the completion time, which is negative once that time has passed.
        /// </summary>
        public TimeSpan RemainingCraftTime => m_remainingCraftingTime.Ticks > 0 ? m_remainingCraftingTime : m_timeAtCraftCompletion - MySession.Static.ElapsedGameTime;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            // A definition of the wrong type leaves m_definition null, and OnAddedToContainer then
            // removes the component.
            m_definition = definition as MyCraftingComponentBaseDefinition;
            if (m_definition == null)
                return;

            CraftingSpeedMultiplier = m_definition.CraftingSpeedMultiplier;
        }

        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            if (m_definition == null)
            {
                Container.Remove(this);
                return;
            }

            m_eventBus = Container.Get<MyComponentEventBus>();
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            // A deserialized craft stored only its remaining duration. It is turned back into an
            // absolute completion time here, against the current game clock, and only the server
            // schedules the Update that will finish it.
            if (m_scheduleUpdateAfterDeserialize && m_currentProduction != null)
            {
                m_timeAtCraftCompletion = MySession.Static.ElapsedGameTime + m_remainingCraftingTime;
                if (Sync.IsServer)
                    AddScheduledCallback(Update, (long)m_remainingCraftingTime.TotalMilliseconds);
                m_remainingCraftingTime = new TimeSpan(0);
                m_scheduleUpdateAfterDeserialize = false;
            }

            // Power events are subscribed only when the definition asks for power.
            // RecalculatePowerRequirements still runs either way, so m_isPowered is always set.
            if (m_definition.PowerRequired != MyObjectBuilder_CraftingComponentBaseDefinition.MyPowerProviderRequired.None)
            {
                var providers = Entity.Components.GetComponents<IMyPowerProvider>();
                if (providers != null)
                {
                    m_powerProviders = providers.ToList();
                    foreach (var provider in m_powerProviders)
                    {
                        provider.PowerStateChanged += Power_OnPowerStateChanged;
                        provider.ReadyStateChanged += Power_OnReadyStateChanged;
                    }
                }
            }

            RecalculatePowerRequirements();

            // Resolves the inventories now so their change events and constraints are in place
            // before any craft starts.
            CheckInventoryExistence();
        }

        public override void OnBeforeRemovedFromContainer()
        {
            base.OnBeforeRemovedFromContainer();

            if (m_inputInventory != null)
            {
                m_inputInventory.ContentsChanged -= OnInventoryContentsChanged;
                m_inputInventory.Constraint = null;
            }

            // When input and output are the same inventory, it was subscribed only once, so it is
            // unsubscribed only once.
            if (m_outputInventory != null && m_inputInventory != m_outputInventory)
            {
                m_outputInventory.ContentsChanged -= OnInventoryContentsChanged;
                m_outputInventory.Constraint = null;
            }

            if (m_powerProviders != null && m_powerProviders.Count > 0)
            {
                foreach (var provider in m_powerProviders)
                {
                    provider.PowerStateChanged -= Power_OnPowerStateChanged;
                    provider.ReadyStateChanged -= Power_OnReadyStateChanged;
                }
                m_powerProviders.Clear();
            }

            m_inputInventory = null;
            m_craftingInventory = null;
            m_outputInventory = null;

            m_craftingCategories.Clear();
        }

        public override bool IsSerialized => true;

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = (MyObjectBuilder_CraftingComponentBase)base.Serialize(copy);
            // A running craft stores its time to completion. A paused craft has a zero completion
            // time, which gives a negative difference here, so the stored remaining time is used
            // instead. For example, paused with 3 s left, it saves 3 s.
            TimeSpan remainingCraftTime = m_timeAtCraftCompletion - MySession.Static.ElapsedGameTime;
            if (remainingCraftTime.Ticks < 0)
                remainingCraftTime = m_remainingCraftingTime;

            builder.CurrentProductionDuration = m_craftingTime.Ticks;
            builder.CurrentProductionTimeRemaining = remainingCraftTime.Ticks;
            builder.CurrentProduction = null;

            if (m_currentProduction != null)
                builder.CurrentProduction = (SerializableDefinitionId)m_currentProduction.Id;

            builder.CurrentCrafterId = m_currentCrafterId;

            return builder;
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);

            var craftBuilder = (MyObjectBuilder_CraftingComponentBase)builder;
            m_currentProduction = null;
            if (craftBuilder.CurrentProduction.HasValue)
                m_currentProduction = MyDefinitionManager.Get<MyCraftingRecipeDefinition>(craftBuilder.CurrentProduction.Value);

            m_currentCrafterId = craftBuilder.CurrentCrafterId;

            m_craftingTime = new TimeSpan(craftBuilder.CurrentProductionDuration);
            m_remainingCraftingTime = new TimeSpan(craftBuilder.CurrentProductionTimeRemaining);

            // OnAddedToScene reads this flag, because the game clock used to rebuild the
            // completion time is read there.
            m_scheduleUpdateAfterDeserialize = true;
        }

        /// <summary>
        /// Used as a one-shot scheduled callback. It unschedules itself before finishing, so each
        /// AddScheduledCallback yields a single finish attempt.
        /// </summary>
        [Update(20, false)]
        public void Update(long deltaTime)
        {
            if (!Sync.IsServer)
                return;

            RemoveScheduledUpdate(Update);

            FinishCraft_Server();
        }

        private void Power_OnReadyStateChanged(IMyPowerProvider provider, bool state)
        {
            // Only a provider that became ready matters. It is recorded as a change in the same
            // way as an inventory change.
            if (!state) return;
            if (m_inventoryChangedTime < MySession.Static.ElapsedGameTime.Ticks)
                m_inventoryChangedTime = MySession.Static.ElapsedGameTime.Ticks;

            if (WantsToCraft)
                TryStartPowerProviders();
        }

        protected virtual void Power_OnPowerStateChanged(IMyPowerProvider provider, bool state)
        {
            if (!Sync.IsServer)
                return;

            // Power changes are ignored unless a craft is running, paused or wanted.
            if (!IsCrafting && !WantsToCraft)
                return;

            CheckPower();

            if (WantsToCraft)
                TryStartPowerProviders();
        }

        /// <summary>
        /// Checks if the conditions for powering this crafting component are met
        /// </summary>
        protected void CheckPower()
        {
            RecalculatePowerRequirements();
            // Powered resumes a paused craft, and unpowered pauses a running one. Both return
            // early when there is nothing to change.
            if (m_isPowered)
                PowerOn();
            else
                PowerOff();
        }

        private void PowerOn()
        {
            // Only a paused craft has a remaining time, so calling this while running or idle does
            // nothing.
            if (m_remainingCraftingTime.Ticks == 0) return;

            m_timeAtCraftCompletion = MySession.Static.ElapsedGameTime + m_remainingCraftingTime;

            CraftingStarted?.Invoke(this);
            m_eventBus?.Invoke(CRAFTING_STARTED_EVENT_NAME, false);

            // Reschedules the finish for the time that was left when the craft paused, for example
            // 3000 ms after a pause with 3 s remaining.
            AddScheduledCallback(Update, (long)m_remainingCraftingTime.TotalMilliseconds);
            m_remainingCraftingTime = new TimeSpan(0);

            // Clients receive the resume and rebuild their own completion time from their own copy
            // of the remaining time.
            this.RaiseEvent(x => x.ResumeCurrentCraft_Notify);
        }

        private void PowerOff()
        {
            // Nothing is paused once the completion time has passed or when no craft is running,
            // because the completion time is then zero.
            if (m_timeAtCraftCompletion < MySession.Static.ElapsedGameTime)
                return;

            // Freezes the time left so that PowerOn or Serialize can pick it up later.
            m_remainingCraftingTime = m_timeAtCraftCompletion - MySession.Static.ElapsedGameTime;
            m_timeAtCraftCompletion = new TimeSpan(0);

            CraftingStopped?.Invoke(this);
            m_eventBus?.Invoke(CRAFTING_STOPPED_EVENT_NAME, false);

            RemoveScheduledUpdate(Update);

            // Receivers run FinishCraft_Internal with Pause, which keeps the recipe and stores the
            // remaining time against their own clocks.
            this.RaiseEvent(x => x.FinishCraft_Notify, FinishReason.Pause);
        }

        private void RecalculatePowerRequirements()
        {
            // For Any and All, an empty or missing provider list counts as powered, so a
            // definition that needs power still works on entities without providers.
            switch (m_definition.PowerRequired)
            {
                case MyObjectBuilder_CraftingComponentBaseDefinition.MyPowerProviderRequired.None:
                    m_isPowered = true;
                    break;
                case MyObjectBuilder_CraftingComponentBaseDefinition.MyPowerProviderRequired.Any:
                    m_isPowered = (m_powerProviders == null || m_powerProviders.Count == 0 || m_powerProviders.Any(e => e.IsPowered == true));
                    break;
                case MyObjectBuilder_CraftingComponentBaseDefinition.MyPowerProviderRequired.All:
                    m_isPowered = (m_powerProviders == null || m_powerProviders.Count == 0 || m_powerProviders.All(e => e.IsPowered == true));
                    break;
                default:
                    m_isPowered = true; break;
            }
        }

        /// <summary>
        /// Asks every provider to start, then reports whether the power rule is now met. Callers
        /// that begin or resume a craft depend on this result.
        /// </summary>
        protected bool TryStartPowerProviders()
        {
            if (m_powerProviders != null && m_powerProviders.Count > 0)
                foreach (var provider in m_powerProviders)
                    provider.TryStart();

            RecalculatePowerRequirements();

            return IsPowered;
        }

        public bool HasResources(MyCraftingRecipeDefinition recipe, int amount = 1)
        {
            if (m_inputInventory == null) return false;

            return MyInventoryCraftingExtensions.CanCraft(m_inputInventory, recipe, amount);
        }

        #region Crafting Starting

        /// <summary>
        /// Clients pass the request to the server, which checks the recipe's category before it
        /// comes back through this method on the server.
        /// </summary>
        public virtual void AddToProduction(MyCraftingRecipeDefinition recipe, long crafterId, int amount)
        {
            if (recipe == null) return;
            if (!Sync.IsServer)
                this.RaiseEvent(x => x.AddToProduction_Server, (SerializableDefinitionId)recipe.Id, crafterId, amount);
            else
                AddToProduction_Internal(recipe, crafterId, amount);
        }

        /// <summary>
        /// On the server, this only broadcasts the request. Each receiver runs it again, and on
        /// clients the server check makes that repeat call return at once.
        /// </summary>
        protected virtual void AddToProduction_Internal(MyCraftingRecipeDefinition recipe, long crafterId, int amount)
        {
            if (!Sync.IsServer)
                return;

            this.RaiseEvent(x => x.AddToProduction_Notify, (SerializableDefinitionId)recipe.Id, crafterId, amount);
        }

        [Event, Reliable, Broadcast]
        void AddToProduction_Notify(SerializableDefinitionId id, long crafterId, int amount)
        {
            var recipe = MyDefinitionManager.Get<MyCraftingRecipeDefinition>(id);
            if (recipe == null) return;

            AddToProduction_Internal(recipe, crafterId, amount);
        }

        /// <summary>
        /// Ignored while another craft is running or paused. The order matters: power is checked
        /// before any items are removed, so a craft that cannot run takes nothing from the
        /// inventory.
        /// </summary>
        protected virtual void StartCraft_Server(MyCraftingRecipeDefinition recipe, long crafterId)
        {
            if (!Sync.IsServer || m_currentProduction != null) return;

            if (!TryStartPowerProviders())
                return;

            if (!RemovePrerequisitesFromInventory(recipe, 1))
                return;
            StartCraft_Internal(recipe, crafterId);

            if (m_currentProduction == null)
                return;

            // Waits the same multiplied duration as m_craftingTime. For example, a 5000 ms recipe
            // with a multiplier of 0.5 finishes after 2500 ms.
            AddScheduledCallback(Update, (long)(m_currentProduction.CraftingTime.TotalMilliseconds * CraftingSpeedMultiplier));

            // Clients run StartCraft_Internal themselves, so their progress is measured against
            // their own game clocks.
            this.RaiseEvent(x => x.StartCraft_Notify, (SerializableDefinitionId)recipe.Id, crafterId);
        }

        protected virtual void StartCraft_Internal(MyCraftingRecipeDefinition recipe, long crafterId)
        {
            if (recipe == null) return;

            m_currentProduction = recipe;
            m_currentCrafterId = crafterId;
            // The speed multiplier scales the duration directly, so values below 1 make crafting
            // faster. For example, 10 s times 0.8 gives 8 s.
            m_craftingTime = new TimeSpan((long)(recipe.CraftingTime.Ticks * CraftingSpeedMultiplier));
            m_timeAtCraftCompletion = MySession.Static.ElapsedGameTime + m_craftingTime;

            CraftingStarted?.Invoke(this);
            m_eventBus?.Invoke(CRAFTING_STARTED_EVENT_NAME, false);
        }

        [Event, Reliable, Broadcast]
        void StartCraft_Notify(SerializableDefinitionId recipeId, long crafterId)
        {
            var recipe = MyDefinitionManager.Get<MyCraftingRecipeDefinition>(recipeId);
            if (recipe == null) return;

            StartCraft_Internal(recipe, crafterId);
        }
        #endregion Crafting Starting

        #region Crafting Canceling

        public virtual void CancelCurrentCraft()
        {
            if (!Sync.IsServer)
            {
                this.RaiseEvent(x => x.CancelCurrentCraft_Server);
                return;
            }

            if (!IsCrafting) return;

            // A missing definition is treated the same as one that returns prerequisites.
            if (m_definition == null || m_definition.ReturnPrerequisitesOnCancel)
            {
                // Items parked in the crafting inventory are moved back as they are. Without that
                // inventory, the recipe's prerequisites are re-added by id.
                if (m_craftingInventory != null)
                {
                    foreach (var item in m_craftingInventory.Items)
                        m_inputInventory.Add(item);
                    m_craftingInventory.Clear(true);
                }
                else
                    AddPrerequisitesToInventory(m_currentProduction, 1);
            }

            // Clears the craft locally, removes the pending finish, and then tells the clients.
            FinishCraft_Notify(FinishReason.Cancel);
            RemoveScheduledUpdate(Update);

            this.RaiseEvent(x => x.FinishCraft_Notify, FinishReason.Cancel);
        }

        [Event, Reliable, Server]
        void CancelCurrentCraft_Server()
        {
            CancelCurrentCraft();
        }

        #endregion Crafting Canceling

        #region Crafting End

        protected virtual void FinishCraft_Server()
        {
            // Also guards against a scheduled Update arriving after a cancel.
            if (m_currentProduction == null) return;

            // Cleared first, so the craft is no longer seen as running while the results are
            // added.
            m_timeAtCraftCompletion = new TimeSpan(0);

            m_itemsAdded = AddResultsToInventory(m_currentProduction, m_currentCrafterId, 1);
            // When the output cannot take the results, the recipe stays current, nothing is
            // broadcast, and the completion time is set to now.
            if (!m_itemsAdded)
            {
                m_timeAtCraftCompletion = MySession.Static.ElapsedGameTime;
                return;
            }

            if (m_craftingInventory != null)
                m_craftingInventory.Clear(true);

            this.RaiseEvent(x => x.FinishCraft_Notify, FinishReason.Success);

            OnCraftCompleted?.Invoke(this, m_currentProduction, m_currentCrafterId);
            OnGlobalCraftCompleted?.Invoke(this, m_currentProduction, m_currentCrafterId);

            // Clears the craft on the server after the events, so handlers still see the finished
            // recipe in the event arguments.
            FinishCraft_Notify(FinishReason.Success);
        }

        protected virtual void FinishCraft_Internal(FinishReason reason)
        {
            // Pause keeps the recipe and crafter and stores the time left. Success and Cancel
            // clear all three.
            if (reason == FinishReason.Pause)
                m_remainingCraftingTime = m_timeAtCraftCompletion - MySession.Static.ElapsedGameTime;
            else
            {
                m_currentProduction = null;
                m_currentCrafterId = -1;
                m_remainingCraftingTime = new TimeSpan(0);
            }

            m_timeAtCraftCompletion = new TimeSpan(0);

            CraftingStopped?.Invoke(this);
            m_eventBus?.Invoke(CRAFTING_STOPPED_EVENT_NAME, false);
        }

        [Event, Reliable, Broadcast]
        void FinishCraft_Notify(FinishReason reason)
        {
            FinishCraft_Internal(reason);
        }
        #endregion Crafting End

        [Event, Reliable, Server]
        private void AddToProduction_Server(SerializableDefinitionId id, long crafterId, int amount)
        {
            var recipe = MyDefinitionManager.Get<MyCraftingRecipeDefinition>(id);
            if (recipe == null) return;

            // The recipe must belong to one of this component's crafting categories.
            if (!CanCraft(recipe)) return;

            AddToProduction(recipe, crafterId, amount);
        }

        [Event, Reliable, Broadcast]
        private void ResumeCurrentCraft_Notify()
        {
            m_timeAtCraftCompletion = MySession.Static.ElapsedGameTime + m_remainingCraftingTime;

            CraftingStarted?.Invoke(this);
            m_eventBus?.Invoke(CRAFTING_STARTED_EVENT_NAME, false);

            m_remainingCraftingTime = new TimeSpan(0);
        }

        /// <summary>
        /// Returns early once both inventories are known, so the change subscriptions and
        /// constraints are set up only once after success.
        /// </summary>
        protected bool CheckInventoryExistence()
        {
            if (m_inputInventory != null && m_outputInventory != null)
                return true;

            if (Entity == null || Entity.MarkedForClose || m_definition == null) return false;

            var eInv = Entity.GetInventory();
            var isInv = Entity.GetInventory(m_definition.InputInventory) as MyInventory;
            var osInv = Entity.GetInventory(m_definition.OutputInventory) as MyInventory;
            var csInv = Entity.GetInventory(m_definition.CraftingInventory) as MyInventory;

            // With a crafting inventory, m_craftingInventory is used only when separate input and
            // output inventories also exist. Otherwise, the crafting inventory fills in whichever
            // side is missing, and m_craftingInventory stays null.
            if (csInv != null)
            {
                if (isInv != null && osInv != null)
                {
                    m_craftingInventory = csInv;
                    m_inputInventory = isInv;
                    m_outputInventory = osInv;
                }
                else
                {
                    m_inputInventory = isInv != null ? isInv : csInv;
                    m_outputInventory = osInv != null ? osInv : csInv;
                }
            }
            else
            {
                // Without a crafting inventory, the entity's default inventory fills in any side
                // that is not found.
                m_inputInventory = isInv != null ? isInv : eInv;
                m_outputInventory = osInv != null ? osInv : eInv;
            }

            if (m_inputInventory == null)
                this.GetLogger(m_definition).Error($"No input inventory found for crafting component {m_definition}");

            if (m_outputInventory == null)
                this.GetLogger(m_definition).Error($"No output inventory found for crafting component {m_definition}");

            // Only a warning, because crafting works without this inventory by removing
            // prerequisites directly.
            if (m_craftingInventory == null)
                this.GetLogger(m_definition).Warning($"No crafting inventory found for crafting component {m_definition}");

            if (m_inputInventory != null)
                m_inputInventory.ContentsChanged += OnInventoryContentsChanged;

            if (m_outputInventory != null && m_outputInventory != m_inputInventory)
                m_outputInventory.ContentsChanged += OnInventoryContentsChanged;

            CreateConstraints();

            return m_inputInventory != null && m_outputInventory != null;
        }

        protected virtual void CreateConstraints()
        {
            // Constraints are applied only when the definition asks for them and an input
            // inventory exists.
            if (!m_definition.ConstrainInventory)
                return;

            if (m_inputInventory == null)
                return;

            // Separate inventories get inputs-only and outputs-only rules. A shared inventory gets
            // one rule that allows both.
            if (m_inputInventory != m_outputInventory)
            {
                CreateConstraint(m_inputInventory, true, false, m_craftingCategories);
                CreateConstraint(m_outputInventory, false, true, m_craftingCategories);
            }
            else
            {
                CreateConstraint(m_outputInventory, true, true, m_craftingCategories);
            }
        }

        protected static void CreateConstraint(MyInventory inventory, bool input, bool output, IEnumerable<MyCraftingCategoryDefinition> categories)
        {
            if (inventory == null || categories == null)
                return;

            var typeConstraint = new MyItemTypeConstraint();
            var tagConstraint = new MyItemTagConstraint();
            // An item passes through the type constraint for exact ids and through the tag
            // constraint for tag-based entries.
            var compositeConstraint = new MyCompositeInventoryConstraint();
            compositeConstraint.Add(typeConstraint);
            compositeConstraint.Add(tagConstraint);

            foreach (var category in categories)
            {
                if (category == null) continue;
                foreach (var recipe in category.Recipes)
                {
                    if (recipe == null) continue;

                    if (input)
                    {
                        foreach (var item in recipe.Prerequisites)
                        {
                            var prerequisite = item;

                            // Entries whose type is an item tag definition refer to a tag by its
                            // subtype id. Every other entry is added as an exact item id.
                            if (prerequisite.Id.TypeId == typeof(MyObjectBuilder_ItemTagDefinition))
                                tagConstraint.Add(prerequisite.Id.SubtypeId);
                            else
                                typeConstraint.Add(prerequisite.Id);
                        }
                    }

                    if (output)
                    {
                        foreach (var item in recipe.Results)
                        {
                            var result = item;

                            if (result.Id.TypeId == typeof(MyObjectBuilder_ItemTagDefinition))
                                tagConstraint.Add(result.Id.SubtypeId);
                            else
                                typeConstraint.Add(result.Id);
                        }
                    }
                }
            }

            inventory.Constraint = compositeConstraint;
        }

        protected bool RemovePrerequisitesFromInventory(MyCraftingRecipeDefinition recipe, int amount)
        {
            if (!Sync.IsServer)
                return false;

            if (!CheckInventoryExistence())
                return false;

            if (!HasResources(recipe, amount))
                return false;

            // Unsubscribed during the transfers so that these moves are not recorded as inventory
            // changes. The subscription is restored on every exit path below.
            m_inputInventory.ContentsChanged -= OnInventoryContentsChanged;

            var success = false;
            if (m_craftingInventory == null)
            {
                success = MyInventoryCraftingExtensions.TryRemovePrerequisites(m_inputInventory, recipe, amount);
            }
            else
            {
                foreach (var item in recipe.Prerequisites)
                {
                    // Moves stacks one at a time. For example, needing 5 with a first stack of 3
                    // moves 3, and the next pass moves the remaining 2 from another matching
                    // stack.
                    var amountToTransfer = item.Amount;

                    // Transfer required amount
                    while (amountToTransfer > 0)
                    {
                        var invItem = m_inputInventory.FindItemFuzzy(item.Id);

                        var transferAmount = Math.Min(invItem.Amount, amountToTransfer);

                        if (MyInventory.Transfer(m_inputInventory, m_craftingInventory, invItem, -1, transferAmount))
                        {
                            amountToTransfer -= transferAmount;
                        }
                        else
                        {
                            // Return items to their proper inv
                            foreach (var tempItem in m_craftingInventory.Items)
                                m_inputInventory.Add(tempItem);
                            m_craftingInventory.Clear(true);
                            m_inputInventory.ContentsChanged += OnInventoryContentsChanged;
                            return false;
                        }
                    }
                }
                success = true;
            }
            m_inputInventory.ContentsChanged += OnInventoryContentsChanged;

            return success;
        }

        protected bool AddPrerequisitesToInventory(MyCraftingRecipeDefinition recipe, int amount)
        {
            if (!Sync.IsServer)
                return false;

            if (!CheckInventoryExistence())
                return false;

            var success = true;
            foreach (var item in recipe.Prerequisites)
            {
                // Every prerequisite is attempted even if an earlier one fails. The result is true
                // only when all of them were added.
                success &= m_inputInventory.AddItemsFuzzy(item.Id, (item.Amount * amount));
            }

            return success;
        }

        protected bool AddResultsToInventory(MyCraftingRecipeDefinition recipe, long crafterId, int amount)
        {
            if (!Sync.IsServer)
                return false;

            if (!CheckInventoryExistence())
                return false;

            return m_outputInventory.TryAddResults(recipe, amount);
        }

        protected bool CanCraft(MyCraftingRecipeDefinition recipe)
        {
            // A recipe qualifies when any of its category names matches the subtype id of one of
            // this component's categories.
            return m_craftingCategories.Any(category => recipe.Categories.Contains(category.Id.SubtypeId));
        }

        protected virtual void OnInventoryContentsChanged(MyInventoryBase inventory)
        {
            // Records the latest change time without ever moving it backwards.
            if (m_inventoryChangedTime < MySession.Static.ElapsedGameTime.Ticks)
                m_inventoryChangedTime = MySession.Static.ElapsedGameTime.Ticks;
        }

        public bool HasEvent(string eventName)
        {
            return ComponentEvents.Contains(eventName);
        }
    }
}
