/*
 * Runs one crafting job at a time for an entity: starting a recipe moves its prerequisites from an
 * input inventory into a crafting inventory and puts its results into a product inventory, and
 * when the recipe's duration has passed the products move to the output inventory. The job's state
 * lives in m_activeRecipe, m_startTime and m_progressedTime, which together encode idle, running
 * and paused. Power providers decide whether time may run: TryConsumePower gates starting and
 * resuming, and OnPowerChanged drives HandlePause. The server schedules HandleCompletedCraft and
 * broadcasts start, pause, completion and cancel so clients mirror the same fields. When the
 * output cannot take the products, m_needsOutput defers completion until the output inventory
 * changes. SimulatePassageOfTime replays a span of game time in one go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Definitions.Crafting;
using Medieval.Entities.Components.Crafting.Power;
using Medieval.ObjectBuilders.Definitions;
using Medieval.ObjectBuilders.Components.Crafting;
using Sandbox.Definitions;
using Sandbox.Engine.Physics;
using Sandbox.Engine.Voxels;
using Sandbox.Game;
using Sandbox.Game.Components;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.Entities.Inventory.Constraints;
using Sandbox.Game.GameSystems;
using Sandbox.Game.GameSystems.Chat;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Audio;
using VRage.Components;
using VRage.Definitions.Inventory;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Serialization;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Import;

namespace Medieval.Entities.Components.Crafting
{
    /// <summary>
    /// Needs inventories, an event bus and power providers on the same container, and is marked for
    /// replication because several methods below are networked events that keep client copies in
    /// step with the server.
    /// </summary>
    [MyComponent(typeof(MyObjectBuilder_CraftingComponent))]
    [MyDependency(typeof(MyInventoryBase), Recursive = true)]
    [MyDependency(typeof(MyComponentEventBus))]
    [MyDependency(typeof(IPowerProvider))]
    [ReplicatedComponent]
    public class MyCraftingComponent : MyMultiComponent, IMyComponentEventProvider
    {
        #region Delegates

        /// <summary>
        /// Signature of OnCraftingStarted, raised on the server from StartCrafting and on clients
        /// from StartCrafting_Client.
        /// </summary>
        public delegate void CraftingRecipeDelegate(MyCraftingComponent craftingComponent, MyCraftingRecipeDefinition recipe);

        /// <summary>
        /// Event will fire when a crafting recipe has been completed or canceled
        /// </summary>
        /// <param name="craftingComponent"></param>
        /// <param name="recipe">Finished recipe</param>
        /// <param name="author">Author of finished craft</param>
        /// <param name="completed">True if the item has been crafted, false if it has been canceled</param>
        public delegate void CraftingRecipeCompletedDelegate(MyCraftingComponent craftingComponent, MyCraftingRecipeDefinition recipe, CraftingAuthor? author, bool completed);

        /// <summary>
        /// Event will be fired when a recipe has been paused
        /// </summary>
        /// <param name="craftingComponent"></param>
        /// <param name="recipe">Paused recipe</param>
        /// <param name="isPaused">True when paused, false when resumed</param>
        public delegate void CraftingRecipePausedDelegate(MyCraftingComponent craftingComponent, MyCraftingRecipeDefinition recipe, bool isPaused);

        /// <summary>
        /// Fires when output queue is updated - item added by crafting or one taken
        /// </summary>
        /// <param name="craftingComponent"></param>
        public delegate void QueueUpdatedDelegate(MyCraftingComponent craftingComponent);

        /// <summary>
        /// Fires when crafting is finished and all items are in output and postcraft has been processed
        /// </summary>
        /// <param name="craftingComponent"></param>
        /// <param name="recipe">Finished recipe</param>
        /// <param name="author">Author of finished craft</param>
        public delegate void GlobalCraftingFinishedDelegate(MyCraftingComponent craftingComponent, MyCraftingRecipeDefinition recipe, CraftingAuthor? author);

        #endregion

        /// <summary>
        /// Names passed to the event bus. HasEvent reports exactly these two, so any name added
        /// here must also be added there.
        /// </summary>
        private static readonly string EventCraftingStarted = "CraftingStart";
        private static readonly string EventCraftingStopped = "CraftingStop";

        /// <summary>
        /// Stands in for a missing m_progressedTime in the duration arithmetic, so a job with no
        /// saved progress counts as having zero progress.
        /// </summary>
        private static readonly TimeSpan ZeroTime = new TimeSpan(0);
        private MyCraftingComponentDefinition m_definition;

        /// <summary>
        /// Filled in OnAddedToContainer and emptied in OnBeforeRemovedFromContainer.
        /// TryConsumePower and SimulatePassageOfTime walk it in list order.
        /// </summary>
        private readonly List<IPowerProvider> m_powerProviders = new List<IPowerProvider>();

        private MyInventoryBase m_inputInventory;
        private MyInventoryBase m_outputInventory;
        /// <summary>
        /// Holds the prerequisites taken by the running job. It is cleared when the job completes,
        /// and on cancel its items may first be handed back.
        /// </summary>
        private MyInventoryBase m_craftingInventory;
        /// <summary>
        /// Holds the results, which are generated when the job starts rather than when it ends;
        /// completion moves them to m_outputInventory.
        /// </summary>
        private MyInventoryBase m_productInventory;
        /// <summary>
        /// Despite its name, holds the session's elapsed game time as it was when the component was
        /// saved (Serialize writes ElapsedGameTime.Ticks). OnAddedToScene compares it with the
        /// current time.
        /// </summary>
        private TimeSpan m_timeSinceLastLoad;

        /// <summary>
        /// Null means idle. With a recipe, m_startTime set and m_progressedTime null means running;
        /// m_startTime null and m_progressedTime set means paused, with m_progressedTime holding
        /// the time already crafted.
        /// </summary>
        private MyCraftingRecipeDefinition m_activeRecipe;
        private CraftingAuthor? m_craftingAuthor;
        /// <summary>
        /// Game time at which the running job began, shifted back by any earlier progress so that
        /// now minus this value is always the total time crafted.
        /// </summary>
        private TimeSpan? m_startTime;

        private TimeSpan? m_progressedTime;

        /// <summary>
        /// Set when a finished job's products did not fit in the output. OnOutputContentsChanged
        /// keeps retrying the move while this is set.
        /// </summary>
        private bool m_needsOutput;

        /// <summary>
        /// One minute. If less than this has passed since the save, OnAddedToScene resumes the job
        /// directly; otherwise MyCraftingBatcher is handed the elapsed span.
        /// </summary>
        private static readonly TimeSpan StepTreshold = new TimeSpan(0, 1, 0);

        /// <summary>
        /// Never assigned in this class, so every use goes through the null-conditional operator.
        /// </summary>
        [Automatic]
        private readonly MyComponentEventBus m_eventBus;

        public MyInventoryBase InputInventory { get { return m_inputInventory; } }
        public MyInventoryBase OutputInventory { get { return m_outputInventory; } }
        public IReadOnlyList<IPowerProvider> PowerProviders { get { return m_powerProviders; } }

        public MyCraftingRecipeDefinition ActiveRecipe { get { return m_activeRecipe; } }

        public TimeSpan? StartTime { get { return m_startTime; } }
        public TimeSpan? ProgressedTime { get { return m_progressedTime; } }

        public MyStringId CraftString { get { return m_definition.CraftString; } }
        public MyStringId CraftingString { get { return m_definition.CraftingString; } }

        public float CraftingSpeedMultiplier
        {
            get
            {
                // Starts from the definition's multiplier. Only the ContinuousIntegrated style
                // scales it by the weakest provider's efficiency: base 2 with efficiencies 0.5 and
                // 0.8 gives 2 × 0.5 = 1. The minimum starts at 1, so efficiencies above 1 never
                // speed crafting up, and with no providers the base value is returned unchanged.
                float cSoeedMult = m_definition.CraftingSpeedMultiplier;

                // Handle integrated consumption speed.
                if (m_definition.PowerConsumptionStyle == MyCraftingComponentDefinition.PowerConsumptionStyles.ContinuousIntegrated)
                {
                    float lowestPowerEfficiency = 1f;

                    foreach (IPowerProvider powerProvider in PowerProviders)
                        lowestPowerEfficiency = Math.Min(lowestPowerEfficiency, powerProvider.PowerEfficiency);

                    cSoeedMult *= lowestPowerEfficiency;
                }

                return cSoeedMult;
            }
        }


        /// <summary>
        /// Ignores: paused state
        /// </summary>
        public bool IsWorking { get { return m_activeRecipe != null && m_startTime != null && m_progressedTime == null; } }

        #region Events

        /// <summary>
        /// Instance events, raised on the server and, through the broadcast handlers, on clients.
        /// OnCraftingFinished below is static and raised only where products actually reached the
        /// output.
        /// </summary>
        public event CraftingRecipeDelegate OnCraftingStarted;
        public event CraftingRecipeCompletedDelegate OnCraftingCompleted;
        public event CraftingRecipePausedDelegate OnCraftingPaused;
        public event QueueUpdatedDelegate OnOutputUpdated;

        /// <summary>
        /// Event will fire when crafting has finished and all the items are transported to output and postcraft processed
        /// </summary>
        public static event GlobalCraftingFinishedDelegate OnCraftingFinished;
        #endregion

        /// <summary>
        /// The cast throws if this component is given a definition of any other type; every later
        /// member reads m_definition.
        /// </summary>
        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            m_definition = (MyCraftingComponentDefinition)definition;
        }

        /// <summary>
        /// Resolves providers and inventories by the ids in the definition. It must run before any
        /// crafting call, since all of them read these fields.
        /// </summary>
        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            // Grab references to components

            m_powerProviders.Clear();
            // With PowerRequired set to None the list stays empty. Otherwise an empty
            // PowerProviders list in the definition means every IPowerProvider on the container is
            // used.
            if (m_definition.PowerRequired != MyCraftingComponentDefinition.MyPowerProviderRequired.None)
            {
                // If we don't have any power providers defined,
                // get all the power providers we can find.
                if (m_definition.PowerProviders.Count == 0)
                {
                    var powerProviders = Container.GetComponents<IPowerProvider>();
                    foreach (var powerProvider in powerProviders)
                        m_powerProviders.Add(powerProvider);
                }
                // Otherwise, get the power providers we need.
                else
                {
                    foreach (var powerProviderId in m_definition.PowerProviders)
                    {
                        // Looks the component up by subtype. A component that exists but does not
                        // implement IPowerProvider is skipped without any message.
                        IPowerProvider powerProvider = Container.Get<MyMultiComponent>(powerProviderId.SubtypeId) as IPowerProvider;
                        if (powerProvider != null)
                            m_powerProviders.Add(powerProvider);
                    }
                }
            }

            // Each subscription is removed in OnBeforeRemovedFromContainer, so the two methods
            // must stay in step.
            foreach (IPowerProvider powerProvider in m_powerProviders)
                powerProvider.OnPowerChanged += OnProvidedPowerChanged;

            if (m_powerProviders.Count == 0 && m_definition.PowerRequired != MyCraftingComponentDefinition.MyPowerProviderRequired.None)
                this.GetLogger(m_definition).Error($"PowerRequired not set to None, but no power providers specified for block: {m_definition}");

            // Get inventory
            if (m_definition.InputInventory != MyStringHash.NullOrEmpty)
            {
                // A named inventory that is missing yields null and is logged further down.
                m_inputInventory = Container.Get<MyInventoryBase>(m_definition.InputInventory);
            }
            else
            {
                // Without a name, the first MyInventoryBase on the container is used, so input and
                // output may end up being the same inventory. CreateConstraints handles that case
                // separately.
                m_inputInventory = Container.Get<MyInventoryBase>();
                this.GetLogger(m_definition).Error($"No input inventory specified for block: {m_definition}");
            }

            if (m_definition.OutputInventory != MyStringHash.NullOrEmpty)
            {
                m_outputInventory = Container.Get<MyInventoryBase>(m_definition.OutputInventory);
            }
            else
            {
                m_outputInventory = Container.Get<MyInventoryBase>();
                this.GetLogger(m_definition).Error($"No output inventory specified for block: {m_definition}");
            }

            // This subscription is how a job that is waiting on m_needsOutput finishes once a
            // player takes items from the output.
            if (m_outputInventory != null)
                m_outputInventory.ContentsChanged += OnOutputContentsChanged;

            if (m_definition.CraftingInventory != MyStringHash.NullOrEmpty)
                m_craftingInventory = Container.Get<MyInventoryBase>(m_definition.CraftingInventory);
            // Cancel hands back prerequisites only from the crafting inventory, so that option has
            // nothing to return without one.
            if (m_craftingInventory == null && m_definition.ReturnPrerequisitesOnCancel)
                this.GetLogger(m_definition).Error($"ReturnPrerequisitesOnCancel set to true, but no crafting inventory specified for block: {m_definition}");

            if (m_definition.ProductInventory != MyStringHash.NullOrEmpty)
                m_productInventory = Container.Get<MyInventoryBase>(m_definition.ProductInventory);

            // Missing inventories are only logged. The component still attaches with the fields
            // left null.
            if (m_inputInventory == null)
                this.GetLogger(m_definition).Error($"Crafting component {m_definition.Id} is missing input inventory!");
            if (m_outputInventory == null)
                this.GetLogger(m_definition).Error($"Crafting component {m_definition.Id} is missing output inventory!");
            if (m_craftingInventory == null)
                this.GetLogger(m_definition).Error($"Crafting component {m_definition.Id} is missing crafting inventory!");
            if (m_productInventory == null)
                this.GetLogger(m_definition).Error($"Crafting component {m_definition.Id} is missing product inventory!");
        }

        /// <summary>
        /// Undoes OnAddedToContainer: it unsubscribes from providers and the output before dropping
        /// the references, so no handler stays attached to the old container.
        /// </summary>
        public override void OnBeforeRemovedFromContainer()
        {
            foreach (IPowerProvider powerProvider in m_powerProviders)
                powerProvider.OnPowerChanged -= OnProvidedPowerChanged;
            m_powerProviders.Clear();

            if (m_inputInventory != null)
                m_inputInventory = null;

            if (m_outputInventory != null)
            {
                m_outputInventory.ContentsChanged -= OnOutputContentsChanged;
                m_outputInventory = null;
            }

            if (m_craftingInventory != null)
                m_craftingInventory = null;

            if (m_productInventory != null)
                m_productInventory = null;

            base.OnBeforeRemovedFromContainer();
        }

        public override bool IsSerialized { get { return true; } }

        /// <summary>
        /// Always clears m_startTime. A loaded job is therefore either paused with saved progress
        /// or has no timing at all, and OnAddedToScene or the batcher decides how to resume it.
        /// </summary>
        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);

            var craftBuilder = builder as MyObjectBuilder_CraftingComponent;
            // This is the save-time game clock, used later to measure how long the entity was
            // unloaded.
            m_timeSinceLastLoad = TimeSpan.FromTicks(craftBuilder.TimeSinceLastLoad);

            m_activeRecipe = null;
            if (craftBuilder.ActiveRecipeId != null)
                m_activeRecipe = MyDefinitionManager.Get<MyCraftingRecipeDefinition>(craftBuilder.ActiveRecipeId.Value);
            m_craftingAuthor = craftBuilder.CraftingAuthor;

            m_startTime = null;
            m_progressedTime = null;
            if (craftBuilder.ProgressedTime != null)
                m_progressedTime = TimeSpan.FromTicks(craftBuilder.ProgressedTime.Value);
            // An older save without the field loads as not waiting for output.
            m_needsOutput = craftBuilder.NeedsOutput ?? false;
        }

        /// <summary>
        /// A running job is saved as paused progress: started at 100 s with the clock now at 130 s,
        /// it writes ProgressedTime = 30 s in ticks. A paused job writes its stored progress
        /// unchanged.
        /// </summary>
        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = (MyObjectBuilder_CraftingComponent)base.Serialize(copy);
            builder.TimeSinceLastLoad = MySession.Static.ElapsedGameTime.Ticks;

            if (m_activeRecipe != null)
                builder.ActiveRecipeId = m_activeRecipe.Id;
            builder.CraftingAuthor = m_craftingAuthor;

            builder.ProgressedTime = null;
            if (m_startTime != null || m_progressedTime != null)
            {
                if (m_startTime != null)
                    builder.ProgressedTime = (MySession.Static.ElapsedGameTime - m_startTime.Value).Ticks;
                else
                    builder.ProgressedTime = m_progressedTime.Value.Ticks;
            }

            if (m_needsOutput)
                builder.NeedsOutput = true;

            return builder;
        }

        /// <summary>
        /// Only the server resumes timing. Clients learn the state from the broadcast events.
        /// </summary>
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            if (!Sync.IsServer)
                return;

            if (m_activeRecipe == null)
                return;

            // If we just loaded, try to resume where we left off. Otherwise, let the batcher simulate the elapsed time.
            if ((MySession.Static.ElapsedGameTime - m_timeSinceLastLoad) < StepTreshold)
            {
                // With a 60 s duration and 20 s saved progress, timeLeft = 40 s and completion is
                // scheduled 40 s from now.
                var recipeDuration = m_activeRecipe.CraftDuration(CraftingSpeedMultiplier);
                TimeSpan timeLeft = recipeDuration - (m_progressedTime ?? ZeroTime);

                // Resumes only when progress was saved, the style is not AtStart, and the
                // providers accept a charge for the time left. Otherwise the job stays in its
                // loaded state.
                if (m_progressedTime != null && m_definition.PowerConsumptionStyle != MyCraftingComponentDefinition.PowerConsumptionStyles.AtStart
                    && TryConsumePower(timeLeft))
                {
                    AddScheduledCallback(HandleCompletedCraft, timeLeft);
                    m_startTime = MySession.Static.ElapsedGameTime;
                    m_progressedTime = null;
                }
            }
            else
            {
                // A longer gap is handed to the batcher together with the save-time clock, so the
                // missed span can be simulated rather than skipped.
                MyCraftingBatcher.Instance.RegisterComponent(this, m_timeSinceLastLoad);
            }
        }

        /// <summary>
        /// Turns a running job into a paused one so no completion callback fires while the entity
        /// is out of the scene: started at 50 s and removed at 80 s leaves 30 s of progress.
        /// </summary>
        public override void OnRemovedFromScene()
        {
            base.OnRemovedFromScene();

            if (m_startTime != null)
            {
                RemoveScheduledUpdate(HandleCompletedCraft);
                m_progressedTime = MySession.Static.ElapsedGameTime - m_startTime.Value;
                m_startTime = null;
            }
        }

        /// <summary>
        /// Reacts to a provider toggling. It probes with a zero-length charge to learn whether
        /// power is available now, then pauses or resumes through HandlePause.
        /// </summary>
        private void OnProvidedPowerChanged(IPowerProvider powerProvider, bool enabled)
        {
            if (!Sync.IsServer)
                return;

            if (m_definition.PowerRequired == MyCraftingComponentDefinition.MyPowerProviderRequired.None)
                return;

            // Under AtStart the whole job's power was paid when it started, so later power changes
            // do not pause it.
            if (m_definition.PowerConsumptionStyle == MyCraftingComponentDefinition.PowerConsumptionStyles.AtStart)
                return;

            if (m_activeRecipe == null)
                return;

            bool canConsume = TryConsumePower(ZeroTime);
            HandlePause(canConsume);
        }

        /// <summary>
        /// Runs on the server and again on every client through the broadcast. Only the server
        /// touches the completion schedule and re-raises the event.
        /// </summary>
        [Event, Reliable, Broadcast]
        private void HandlePause(bool hasPower)
        {
            if (!hasPower && IsWorking)
            {
                if (Sync.IsServer)
                    RemoveScheduledUpdate(HandleCompletedCraft);
                // Started at 100 s and paused at 130 s gives 30 s of progress. Clients compute
                // this from their own copy of the start time.
                m_progressedTime = MySession.Static.ElapsedGameTime - m_startTime.Value;
                m_startTime = null;
                OnCraftingPaused?.Invoke(this, m_activeRecipe, true);
                // Delayed by one frame, and HandleStoppedEffect fires the stop event only if the
                // job is still not working, so a pause quickly followed by a resume sends no stop.
                AddScheduledCallback(HandleStoppedEffect, 1L);

                if (Sync.IsServer)
                    MyMultiplayer.RaiseEvent(this, x => x.HandlePause, hasPower);
                return;
            }

            // Unpause crafting if we have power now.
            if (hasPower && !IsWorking && m_activeRecipe != null)
            {
                if (Sync.IsServer)
                {
                    TimeSpan recipeDuration = m_activeRecipe.CraftDuration(CraftingSpeedMultiplier);
                    // The completion is scheduled for the time left: a 60 s duration with 30 s of
                    // progress fires in 30 s.
                    AddScheduledCallback(HandleCompletedCraft, recipeDuration - m_progressedTime.Value);
                }
                // Backdating the start by the progress keeps now minus m_startTime equal to the
                // total time crafted: resumed at 200 s with 30 s of progress gives a start of 170
                // s.
                m_startTime = MySession.Static.ElapsedGameTime - m_progressedTime.Value;
                m_progressedTime = null;
                OnCraftingPaused?.Invoke(this, m_activeRecipe, false);
                m_eventBus?.Invoke(EventCraftingStarted);

                if (Sync.IsServer)
                    MyMultiplayer.RaiseEvent(this, x => x.HandlePause, hasPower);
                return;
            }
        }

        /// <summary>
        /// Does nothing for crafting unless a finished job is waiting on m_needsOutput. The
        /// queue-update event is raised on every change of the output inventory.
        /// </summary>
        private void OnOutputContentsChanged(MyInventoryBase obj)
        {
            if (m_needsOutput)
            {
                bool transferWasSuccessful = true;

                // This won't take into account constraints when calculating amount of space,
                // but because we only have one item not sure it's even worth it.
                var allItems = PoolManager.Get<List<MyInventoryItem>>();
                // Works on a pooled copy because RemoveItems changes m_productInventory.Items
                // while the loop runs.
                allItems.AddRange(m_productInventory.Items);
                foreach (MyInventoryItem item in allItems)
                {
                    var flags = m_definition.MergeStacks ? MyInventoryBase.NewItemParams.TryMerge : MyInventoryBase.NewItemParams.None;
                    // A null output inventory yields null and leaves the flag unchanged. Once any
                    // add returns false the flag stays false, and from then on no item is removed
                    // from the product inventory.
                    bool? maxTransfer = m_outputInventory?.AddItems(item.DefinitionId, item.Amount, flags);

                    if (maxTransfer != null)
                        transferWasSuccessful &= maxTransfer.Value;

                    if (transferWasSuccessful)
                        m_productInventory.RemoveItems(item.DefinitionId, item.Amount);
                }
                PoolManager.Return(ref allItems);

                // Let update queue know that we're done
                if (transferWasSuccessful)
                {
                    // This completion sequence mirrors the tail of HandleCompletedCraft(long): it
                    // clears the job, broadcasts, raises both completion events and schedules the
                    // stop effect.
                    m_productInventory?.ClearItems();
                    m_productInventory?.RaiseContentsChanged();

                    var recipe = m_activeRecipe;
                    var author = m_craftingAuthor;
                    m_activeRecipe = null;
                    m_craftingAuthor = null;
                    m_startTime = null;
                    m_progressedTime = null;
                    if (Sync.IsServer)
                        MyMultiplayer.RaiseEvent(this, x => x.HandleCompletedCraft, true);
                    OnCraftingCompleted?.Invoke(this, recipe, author, true);
                    OnCraftingFinished?.Invoke(this, recipe, author);
                    AddScheduledCallback(HandleStoppedEffect, 1L);

                    m_needsOutput = false;
                }

            }
            OnOutputUpdated?.Invoke(this);
        }

        //Applies constraint to all non client inventories of the entity
        internal void CreateConstraints(HashSet<MyDefinitionId> prereqSet, HashSet<MyDefinitionId> outputSet)
        {
            // Without an input inventory there is nothing to constrain.
            if (m_inputInventory == null)  //lost control of entity
                return;

            // Separate inventories get separate whitelists: the input accepts only prerequisites
            // and the output only results.
            if (m_inputInventory != m_outputInventory)
            {
                CreateConstraint(m_inputInventory as MyInventory, prereqSet, null);
                CreateConstraint(m_outputInventory as MyInventory, null, outputSet);
            }
            else
            {
                //assume the inputInventory is already covered by other inventories
                CreateConstraint(m_outputInventory as MyInventory, prereqSet, outputSet);
            }
        }

        /// <summary>
        /// Builds one composite whitelist from two parts: concrete item ids and item tags. It
        /// returns early when both sets are null, leaving the existing constraint in place.
        /// </summary>
        private void CreateConstraint(MyInventory inventory, HashSet<MyDefinitionId> prereqSet, HashSet<MyDefinitionId> outputSet)
        {
            if (inventory == null || (prereqSet == null && outputSet == null))
                return;

            MyItemTypeConstraint itemTypeConstraint = new MyItemTypeConstraint { IsWhitelist = true };
            MyItemTagConstraint itemTagConstraint = new MyItemTagConstraint { IsWhitelist = true };

            MyCompositeInventoryConstraint constraint = new MyCompositeInventoryConstraint();
            constraint.Add(itemTypeConstraint);
            constraint.Add(itemTagConstraint);

            if (prereqSet != null)
            {
                foreach (var prereq in prereqSet)
                {
                    // Ids whose type is an item tag definition go into the tag constraint by
                    // subtype. All other ids are whitelisted as concrete items.
                    if (prereq.TypeId == typeof(MyObjectBuilder_ItemTagDefinition))
                        itemTagConstraint.Add(prereq.SubtypeId);
                    else
                        itemTypeConstraint.Add(prereq);
                }
            }
            if (outputSet != null)
            {
                foreach (var output in outputSet)
                {
                    if (output.TypeId == typeof(MyObjectBuilder_ItemTagDefinition))
                        itemTagConstraint.Add(output.SubtypeId);
                    else
                        itemTypeConstraint.Add(output);
                }
            }

            inventory.Constraint = constraint;
        }
        /// <summary>
        /// Moves items required for crafting to the input inventory,
        /// from the block's output or from the requester's inventory.
        /// </summary>
        internal bool MoveItemsToInput(MyEntity requester, MyCraftingRecipeDefinition recipe, List<MyInventoryItem> items = null)
        {
            // All-or-nothing pre-check. Each prerequisite's total across the requester's inventory
            // and the block's output must cover the amount, and the input needs one free slot per
            // prerequisite; only then does anything move.
            var invRequester = requester.GetInventory();
            if (invRequester == null)
                return false;

            foreach (var prereq in recipe.Prerequisites)
            {
                int available = invRequester.GetItemAmountFuzzy(prereq.Id) + m_outputInventory.GetItemAmountFuzzy(prereq.Id);
                if (available < prereq.Amount)
                    return false;
            }

            if (m_inputInventory.MaxItemCount - m_inputInventory.ItemCount < recipe.Prerequisites.Count)
                return false;

            int movedAmount = 0;
            MyInventoryItem invItem = null;

            foreach (var prereq in recipe.Prerequisites)
            {
                int missingItems = prereq.Amount;
                while (missingItems > 0)
                {   
                    // Move from ouput.
                    MyInventoryItem item = m_outputInventory.FindItemFuzzy(prereq.Id);
                    // The block's own output is drained before the requester's inventory.
                    if (item != null)
                    {
                        // With a stack of 8 and 5 still needed, 5 move and missingItems reaches 0.
                        // A stack of 3 moves whole and the loop searches again for the remaining
                        // 2.
                        movedAmount = Math.Min(item.Amount, missingItems);
                        missingItems = missingItems - movedAmount;

                        invItem = item.Clone(movedAmount);
                        // Only a whole stack keeps its item id. A partial clone gets id 0, so the
                        // id is not carried into the input while the source stack still exists.
                        invItem.ItemId = (uint)(movedAmount == item.Amount ? item.ItemId : 0);

                        m_inputInventory.Add(invItem, MyInventoryBase.NewItemParams.TryMerge | MyInventoryBase.NewItemParams.TransferItemIds);
                        m_outputInventory.RemoveItems(item.DefinitionId, movedAmount);

                        // Records each moved clone in the caller's list when one is passed.
                        items?.Add(invItem);
                        continue;
                    }

                    // Move from inventory.
                    item = requester.GetInventory().FindItemFuzzy(prereq.Id);
                    // The amounts checked earlier mean the requester's inventory is expected to
                    // hold the rest once the output has no more of this prerequisite.
                    movedAmount = Math.Min(item.Amount, missingItems);
                    missingItems -= movedAmount;

                    invItem = item.Clone(movedAmount);
                    invItem.ItemId = (uint)(movedAmount == item.Amount ? item.ItemId : 0);

                    m_inputInventory.Add(invItem, MyInventoryBase.NewItemParams.TryMerge | MyInventoryBase.NewItemParams.TransferItemIds);
                    requester.GetInventory().RemoveItems(item.DefinitionId, movedAmount);

                    items?.Add(invItem);
                }
            }
            return true;
        }

        /// <summary>
        /// Note: This is an update event, but it's actually just a scheduled event.
        /// </summary>
        [Update(false)]
        private void HandleStoppedEffect(long deltaFrames)
        {
            // Fires the stop event only if nothing restarted in the frame since it was scheduled.
            if (!IsWorking)
                m_eventBus?.Invoke(EventCraftingStopped);
        }

        /// <summary>
        /// Initiate crafting process. This is the only supported way to start manufacturing something.
        /// </summary>
        /// <param name="recipe">Recipe to craft.</param>
        /// <returns>True if process started successfully</returns>
        public bool StartCrafting(MyCraftingRecipeDefinition recipe, CraftingAuthor? author = null, List<MyInventoryItem> specificItems = null)
        {
            // Clients cannot start crafting. The server broadcasts the start through
            // StartCrafting_Client.
            if (!Sync.IsServer)
                return false;

            // Already crafting this item
            if (m_activeRecipe != null)
                return false;

            // Check if input has requested prerequisites
            if (!HasItems(recipe)) return false;

            // Prerequisites move from input to crafting before the power check, so a job that
            // lacks power still holds its items and waits paused.
            TimeSpan duration;

            // Explicit items, such as those a caller collected with MoveItemsToInput, replace the
            // recipe's list as the amounts to move.
            if (specificItems != null && specificItems.Count > 0)
            {
                foreach (var item in specificItems)
                    m_craftingInventory.TransferItemsFuzzy(m_inputInventory, item.DefinitionId, item.Amount);
            }
            else
            {
                foreach (var prereq in recipe.Prerequisites)
                    m_craftingInventory.TransferItemsFuzzy(m_inputInventory, prereq.Id, prereq.Amount);
            }

            foreach (var output in recipe.Results)
            {
                // A result whose id names a loot table is rolled once per unit: an amount of 3
                // calls GenerateContent three times. Other results are added as plain items.
                var lootTable = MyDefinitionManager.Get<MyLootTableDefinition>(output.Id);
                if (lootTable != null)
                {
                    for (int n = 0; n < output.Amount; n++)
                        m_productInventory?.GenerateContent(lootTable);
                }
                else
                {
                    m_productInventory.AddItems(output.Id, output.Amount);
                }
            }

            // Calculate real crafting time and schedule task
            duration = recipe.CraftDuration(CraftingSpeedMultiplier);

            // When power is granted for the full duration the job runs now. Otherwise it is stored
            // as paused with zero progress, and a later power change resumes it through
            // HandlePause.
            if (TryConsumePower(duration))
            {
                m_activeRecipe = recipe;
                m_craftingAuthor = author;
                m_startTime = MySession.Static.ElapsedGameTime;
                AddScheduledCallback(HandleCompletedCraft, duration);
                m_eventBus?.Invoke(EventCraftingStarted);
            }
            else
            {
                m_activeRecipe = recipe;
                m_craftingAuthor = author;
                m_progressedTime = ZeroTime;
            }

            OnCraftingStarted?.Invoke(this, recipe);
            // A start time of 0 ticks tells clients the job is paused rather than running.
            MyMultiplayer.RaiseEvent(this, x => x.StartCrafting_Client, (SerializableDefinitionId)m_activeRecipe.Id, m_craftingAuthor, m_startTime.HasValue ? m_startTime.Value.Ticks : 0L);
            return true;
        }

        /// <summary>
        /// None always succeeds. All starts true and stops at the first provider that refuses; Any
        /// starts false and stops at the first that accepts. With no providers, All returns true
        /// and Any returns false.
        /// </summary>
        private bool TryConsumePower(TimeSpan amount)
        {
            if (m_definition.PowerRequired == MyCraftingComponentDefinition.MyPowerProviderRequired.None)
                return true;

            bool powerConsumptionFinished = m_definition.PowerRequired == MyCraftingComponentDefinition.MyPowerProviderRequired.All;
            foreach (IPowerProvider powerProvider in m_powerProviders)
            {
                // Providers are charged in list order, and a charge already made is not undone
                // when a later provider refuses.
                bool powerConsumptionStatus = powerProvider.TryConsumePower(amount);

                if (powerConsumptionStatus && m_definition.PowerRequired == MyCraftingComponentDefinition.MyPowerProviderRequired.Any)
                {
                    powerConsumptionFinished = true;
                    break;
                }

                if (!powerConsumptionStatus && m_definition.PowerRequired == MyCraftingComponentDefinition.MyPowerProviderRequired.All)
                {
                    powerConsumptionFinished = false;
                    break;
                }
            }
            return powerConsumptionFinished;
        }

        [Event, Reliable, Broadcast]
        private void StartCrafting_Client(SerializableDefinitionId recipeId, [Nullable] CraftingAuthor? author, long completionTimeTicks)
        {
            // The tick value is the server's start time, and 0 marks a paused job, so clients
            // compute progress from the same origin as the server.
            m_activeRecipe = MyDefinitionManager.Get<MyCraftingRecipeDefinition>(recipeId);
            m_craftingAuthor = author;
            if (completionTimeTicks != 0L)
            {
                m_startTime = new TimeSpan(completionTimeTicks);
                m_progressedTime = null;
                m_eventBus?.Invoke(EventCraftingStarted);
            }
            else
            {
                m_startTime = null;
                m_progressedTime = ZeroTime;
            }

            OnCraftingStarted?.Invoke(this, m_activeRecipe);
        }

        /// <summary>
        /// Replays the span from startTime to endTime. Finished jobs complete, and the job left
        /// over ends up either running with a callback for its remainder or paused with added
        /// progress. The time that was powered is then charged to the providers.
        /// </summary>
        internal void SimulatePassageOfTime(TimeSpan startTime, TimeSpan endTime)
        {
            // Any pending callback is dropped first, so completion comes only from this replay or
            // from the callback it schedules.
            RemoveScheduledUpdate(HandleCompletedCraft);
            var spentTime = endTime - startTime;

            // An empty span or an idle component only tries to restart a stored job. The start is
            // backdated by its progress and the remainder is scheduled.
            if (spentTime.Ticks == 0 || m_activeRecipe == null)
            {
                // Handle power stuff - only resume if power can be consumed.
                if (m_activeRecipe != null)
                {
                    var recipeDuration = m_activeRecipe.CraftDuration(CraftingSpeedMultiplier);
                    if (TryConsumePower(recipeDuration))
                    {
                        var timeLeft = recipeDuration - (m_progressedTime ?? ZeroTime);
                        m_startTime = MySession.Static.ElapsedGameTime - (m_progressedTime ?? ZeroTime);
                        m_progressedTime = null;
                        AddScheduledCallback(HandleCompletedCraft, timeLeft);
                    }
                }
                return;
            }

            // Check each power provider
            // Get numbers for how long they can sustain crafting.

            // Required: Any         - Accumulate times.
            // Required: All         - Find minimum.
            // Required: None        - This should never happen.
            long maxGameTicksPowerCanSustain = (m_definition.PowerRequired == MyCraftingComponentDefinition.MyPowerProviderRequired.Any) ? 0 : long.MaxValue;
            // Under All the shortest provider time limits the job; under Any the provider times
            // are added up. The comment above gives the rule for each setting.
            foreach (IPowerProvider powerProvider in m_powerProviders)
            {
                TimeSpan realTimePowerCanSustain = powerProvider.ComputePotentialPower(startTime, endTime);
                var powerConsumptionMultiplier = m_definition.PowerConsumptionMultiplier;
                // Converts a provider's time into crafting time: 600 s at a consumption multiplier
                // of 2 sustains 300 s.
                long gameTimePowerCanSustain = (long)(realTimePowerCanSustain.Ticks / powerConsumptionMultiplier);

                if (m_definition.PowerRequired == MyCraftingComponentDefinition.MyPowerProviderRequired.All)
                {
                    if (gameTimePowerCanSustain < maxGameTicksPowerCanSustain)
                        maxGameTicksPowerCanSustain = gameTimePowerCanSustain;
                }
                else if (m_definition.PowerRequired == MyCraftingComponentDefinition.MyPowerProviderRequired.Any)
                {
                    maxGameTicksPowerCanSustain += gameTimePowerCanSustain;
                }
            }

            var powerCanSustain = TimeSpan.FromTicks(maxGameTicksPowerCanSustain);
            TimeSpan totalTimePowered = ZeroTime;

            // Now go through each recipe, waiting for the appropriate times.
            while (m_activeRecipe != null && startTime + totalTimePowered < endTime && totalTimePowered < powerCanSustain)
            {
                // Time still needed is the duration less any stored progress, and it is measured
                // from the point reached in the replay.
                var recipeDuration = m_activeRecipe.CraftDuration(CraftingSpeedMultiplier);
                var timeNeeded = recipeDuration - (m_progressedTime ?? ZeroTime);

                // ms is the time at which the active craft would finish.
                TimeSpan ms = startTime + totalTimePowered + timeNeeded;

                // t is the game time the craft can be powered in this step.
                var t = CraftingExtensions.Min(powerCanSustain, timeNeeded);

                // Completes the job when it both ends before endTime and is fully powered. Window
                // 0–100 s, power 100 s, a 30 s recipe with no progress: it finishes at 30 s, 30 s
                // is powered and 70 s of power remains. HandleCompletedCraft clears m_activeRecipe
                // once the products reach the output, which ends the loop.
                if (ms < endTime && powerCanSustain >= timeNeeded)
                {
                    HandleCompletedCraft(0);
                    totalTimePowered += t;
                    powerCanSustain -= t;
                    continue;
                }

                // Leaves the job running, starting where the replay stopped, with a callback for
                // its remainder. Duration 30 s, start 80 s, endTime 100 s gives a wait of 30 − 20
                // = 10 s.
                if (powerCanSustain >= endTime)
                {
                    m_startTime = startTime + totalTimePowered;
                    m_progressedTime = null;

                    TimeSpan waitTime = recipeDuration - (endTime - m_startTime.Value);
                    AddScheduledCallback(HandleCompletedCraft, waitTime);
                }
                else
                {
                    // Otherwise the job is stored as paused, with the powered slice t added to its
                    // progress.
                    m_startTime = null;
                    if (m_progressedTime == null)
                        m_progressedTime = t;
                    else
                        m_progressedTime += t;
                }

                totalTimePowered += t;
                break;
            }

            // Consume the power used during the powered time.
            foreach (IPowerProvider powerProvider in m_powerProviders)
            {
                // Nothing is charged when no time was powered. Otherwise each provider is charged
                // the same total, whatever the required mode.
                if (totalTimePowered.Ticks <= 0)
                    return;

                powerProvider.ConsumePotentialPower(totalTimePowered);
            }
        }

        /// <summary>
        /// False when there is no input inventory. Amounts are matched fuzzily per prerequisite, so
        /// a tag id counts every item that carries the tag.
        /// </summary>
        public bool HasItems(MyCraftingRecipeDefinition recipe)
        {
            if (m_inputInventory == null)
                return false;

            foreach (var prereq in recipe.Prerequisites)
            {
                if (m_inputInventory.GetItemAmountFuzzy(prereq.Id) < prereq.Amount)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Scheduled on the server at the end of the duration, and also called directly by
        /// SimulatePassageOfTime.
        /// </summary>
        [Update(false)]
        private void HandleCompletedCraft(long deltaFrames)
        {
            // Move items to output
            bool transferWasSuccessful = true;

            // Iterates over a pooled copy because RemoveItems changes the product inventory during
            // the loop.
            var allItems = PoolManager.Get<List<MyInventoryItem>>();
            allItems.AddRange(m_productInventory.Items);
            foreach (var item in allItems)
            {
                var flags = m_definition.MergeStacks ? MyInventoryBase.NewItemParams.TryMerge : MyInventoryBase.NewItemParams.None;
                bool? maxTransfer = m_outputInventory?.AddItems(item.DefinitionId, item.Amount, flags);
                if (maxTransfer != null)
                    transferWasSuccessful &= maxTransfer.Value;
                if (transferWasSuccessful)
                    m_productInventory.RemoveItems(item.DefinitionId, item.Amount);
            }
            PoolManager.Return(ref allItems);

            // Clear local inventories
            m_craftingInventory?.ClearItems();
            // The prerequisites are used up whether or not the products fit, so the crafting
            // inventory is always emptied here.
            m_craftingInventory?.RaiseContentsChanged();

            // Let update queue know that we're done
            if (!transferWasSuccessful)
            {
                // The recipe and start time are kept while the products wait, so IsWorking still
                // reports true until OnOutputContentsChanged moves them.
                m_needsOutput = true;
            }
            else
            {
                m_productInventory?.ClearItems();
                m_productInventory?.RaiseContentsChanged();

                var recipe = m_activeRecipe;
                var author = m_craftingAuthor;
                m_activeRecipe = null;
                m_craftingAuthor = null;
                m_startTime = null;
                m_progressedTime = null;

                // Clients then clear their copy through the bool overload below.
                if (Sync.IsServer)
                    MyMultiplayer.RaiseEvent(this, x => x.HandleCompletedCraft, true);
                OnCraftingCompleted?.Invoke(this, recipe, author, true);
                OnCraftingFinished?.Invoke(this, recipe, author);
                AddScheduledCallback(HandleStoppedEffect, 1L);

                m_needsOutput = false;
            }

        }

        /// <summary>
        /// Notifies clients that the active craft has finished.
        /// </summary>
        [Event, Reliable, Broadcast]
        private void HandleCompletedCraft(bool completed)
        {
            // Client-side mirror of completion. It clears the same fields and raises
            // OnCraftingCompleted, but not the static OnCraftingFinished.
            var recipe = m_activeRecipe;
            var author = m_craftingAuthor;
            m_activeRecipe = null;
            m_craftingAuthor = null;
            m_startTime = null;
            m_progressedTime = null;
            OnCraftingCompleted?.Invoke(this, recipe, author, completed);
            AddScheduledCallback(HandleStoppedEffect, 1L);
        }

        /// <summary>
        /// Remove all finished items from queue
        /// </summary>
        [Event, Reliable, Server]
        public void TakeAllCompletedItems()
        {
            // A client forwards the request to the server, which runs this same method.
            if (!Sync.IsServer)
            {
                MyMultiplayer.RaiseEvent(this, x => x.TakeAllCompletedItems);
                return;
            }

            // Starts from the local player entity, which applies when the server itself invoked
            // the call. A remote call is redirected to the sender's controlled entity.
            MyEntity receiver = MySession.Static.PlayerEntity;
            if (!MyEventContext.Current.IsLocallyInvoked)
            {
                MyPlayer.PlayerId playerId = new MyPlayer.PlayerId(MyEventContext.Current.Sender.Value);
                MyPlayer player = MyPlayers.Static.GetPlayer(playerId);
                if (player != null)
                    receiver = player.ControlledEntity;
            }

            if (receiver == null)
                return;

            var inventory = receiver.GetInventory();
            if (inventory == null)
                return;

            // Iterates over a copy because each transfer removes items from the output.
            var outputItems = new List<MyInventoryItem>(m_outputInventory.Items);
            foreach (MyInventoryItem item in outputItems)
            {
                inventory.TransferItemsFrom(m_outputInventory, item, item.Amount);
            }
        }
        [Event, Reliable, Server]
        public void TakeItem(int index)
        {
            // The index is checked on the calling side before forwarding and again on the server,
            // since the server runs this same method.
            if (index < 0 || index >= m_outputInventory.ItemCount)
                return;

            if (!Sync.IsServer)
            {
                MyMultiplayer.RaiseEvent(this, x => x.TakeItem, index);
                return;
            }

            MyEntity receiver = MySession.Static.PlayerEntity;
            if (!MyEventContext.Current.IsLocallyInvoked)
            {
                MyPlayer.PlayerId playerId = new MyPlayer.PlayerId(MyEventContext.Current.Sender.Value);
                MyPlayer player = MyPlayers.Static.GetPlayer(playerId);
                if (player != null)
                    receiver = player.ControlledEntity;
            }

            if (receiver == null)
                return;

            var inventory = receiver.GetInventory();
            if (inventory == null)
                return;

            // The whole stack at that index is handed to the receiver's inventory.
            var item = m_outputInventory.Items[index];
            inventory.TransferItemsFrom(m_outputInventory, item, item.Amount);
        }
        public void CancelCraft(MyEntity requester)
        {
            // A client sends only the request. The server resolves the requester itself in
            // CancelCraft_Server.
            if (!Sync.IsServer)
            {
                MyMultiplayer.RaiseEvent(this, x => x.CancelCraft_Server);
                return;
            }

            if (m_activeRecipe == null)
                return;

            MyInventoryBase requesterInventory = null;
            // Returned items go back to the input only when it is a MyInventory shown in the GUI.
            bool enableProduction = m_inputInventory != null && m_inputInventory is MyInventory && (m_inputInventory as MyInventory).ShownInGUI;
            // The requester's inventory is used only when the requester is another entity or the
            // input is not shown. A requester that is this entity and has a visible input receives
            // nothing directly.
            if (requester != base.Entity || !enableProduction)
            {
                requesterInventory = requester?.GetInventory();
            }

            if (m_definition.ReturnPrerequisitesOnCancel)
            {
                var items = PoolManager.Get<List<MyInventoryItem>>();
                items.AddRange(m_craftingInventory.Items);

                foreach (MyInventoryItem item in items)
                {
                    int remaining = item.Amount;

                    // An item of 10 where 6 fit in the input sends 6 there and leaves 4 for the
                    // requester, limited by what fits there. A failed transfer to the input leaves
                    // the full amount for the requester.
                    if (enableProduction)
                    {
                        int status = m_inputInventory.ComputeAmountThatFits(item.DefinitionId);
                        status = Math.Min(status, item.Amount);
                        remaining -= status;

                        bool success = m_inputInventory.TransferItemsFrom(m_craftingInventory, item, status);
                        if (!success)
                            remaining = item.Amount;
                    }

                    if (remaining > 0 && requesterInventory != null)
                    {
                        int status = requesterInventory.ComputeAmountThatFits(item.DefinitionId);
                        status = Math.Min(status, remaining);
                        requesterInventory.TransferItemsFrom(m_craftingInventory, item, status);
                    }
                }
                // The pooled list is returned only after every transfer, since the crafting
                // inventory changes while the loop runs.
                PoolManager.Return(ref items); // place after TransferItemsFrom - cannot be chanched durring enumeration
            }

            // Both inventories are emptied regardless, so any prerequisite that was not handed
            // back above is discarded along with the pre-generated products.
            m_craftingInventory?.ClearItems();
            m_productInventory?.ClearItems();

            // If the power consumption style is set to Duration, return the power to the PowerProviders
            if (m_definition.PowerConsumptionStyle == MyCraftingComponentDefinition.PowerConsumptionStyles.AtStart)
            {
                // Refunds the unfinished share of power paid up front. Duration 60 s while running
                // since 100 s with the clock at 120 s refunds 40 s; a paused job uses its stored
                // progress; a job with neither time refunds the full duration.
                TimeSpan remainingDuration = m_activeRecipe.CraftDuration(CraftingSpeedMultiplier) - (m_progressedTime ?? (MySession.Static.ElapsedGameTime - (m_startTime ?? MySession.Static.ElapsedGameTime)));
                foreach (var p in PowerProviders)
                    if (p.PowerEfficiency > 0)
                        p.ReturnPower(remainingDuration);
            }

            var recipe = m_activeRecipe;
            var author = m_craftingAuthor;
            m_activeRecipe = null;
            m_craftingAuthor = null;
            m_startTime = null;
            m_progressedTime = null;
            // Drops the pending completion so a cancelled job cannot complete later.
            RemoveScheduledUpdate(HandleCompletedCraft);

            // Clients clear their mirror through CancelCraft_Client.
            MyMultiplayer.RaiseEvent(this, x => x.CancelCraft_Client, (SerializableDefinitionId)recipe.Id);
            OnCraftingCompleted?.Invoke(this, recipe, author, false);
            if (m_activeRecipe == null)
                AddScheduledCallback(HandleStoppedEffect, 1L);
        }
        [Event, Reliable, Server]
        private void CancelCraft_Server()
        {
            // Resolves the sender to its controlled entity. An unknown player gives a null
            // requester, so items go only to the input.
            MyPlayer.PlayerId playerId = new MyPlayer.PlayerId(MyEventContext.Current.Sender.Value);
            MyPlayer player = MyPlayers.Static?.GetPlayer(playerId);
            CancelCraft(player?.ControlledEntity);
        }
        [Event, Reliable, Broadcast]
        private void CancelCraft_Client(SerializableDefinitionId recipeId)
        {
            // Client-side mirror of a cancel. It clears the job fields and reports the job as not
            // completed.
            var recipe = m_activeRecipe;
            var author = m_craftingAuthor;
            m_activeRecipe = null;
            m_craftingAuthor = null;
            m_startTime = null;
            m_progressedTime = null;
            OnCraftingCompleted?.Invoke(this, recipe, author, false);
            AddScheduledCallback(HandleStoppedEffect, 1L);
        }

        /// <summary>
        /// Counts output stacks when the definition shows output, plus one for the active job: 3
        /// stacks and a running recipe give 4.
        /// </summary>
        public int NumberOfItems
        {
            get
            {
                int itemCount = 0;
                if (m_outputInventory != null && m_definition.ShowOutput)
                    itemCount += m_outputInventory.ItemCount;
                if (m_activeRecipe != null)
                    ++itemCount;
                return itemCount;
            }
        }

        /// <summary>
        /// Built lazily, so it reflects the state at the moment of enumeration. Finished output
        /// comes first, then the active job.
        /// </summary>
        public IEnumerable<MyCraftingQueueItem> Items
        {
            get
            {
                // Yield items that are done.
                if (m_definition.ShowOutput)
                {
                    foreach (MyInventoryItem item in m_outputInventory.Items)
                    {
                        yield return new MyCraftingQueueItem(item);
                    }
                }

                // Return things that we're currently crafting.
                if (m_activeRecipe != null)
                {
                    if (m_startTime != null)
                    {
                        // The TimeSpan means different things by flag: a running job passes its
                        // start time with false, while a paused job passes its remaining time with
                        // true.
                        yield return new MyCraftingQueueItem(m_activeRecipe, m_startTime.Value, false);
                    }
                    else if (m_progressedTime != null)
                    {
                        var duration = m_activeRecipe.CraftDuration(CraftingSpeedMultiplier);
                        yield return new MyCraftingQueueItem(m_activeRecipe, duration - m_progressedTime.Value, true);
                    }
                    else
                    {
                        // A job with neither time set is shown as running from now.
                        yield return new MyCraftingQueueItem(m_activeRecipe, MySession.Static.ElapsedGameTime, false);
                    }
                }
            }
        }

        /// <summary>
        /// Reports support only for the two names defined above.
        /// </summary>
        public bool HasEvent(string eventName)
        {
            return eventName == EventCraftingStarted || eventName == EventCraftingStopped;
        }
    }
}
