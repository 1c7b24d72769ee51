/*
 * Adapts one of two crafting back ends to a single interface that a crafting screen can read and
 * drive: a scheduler with its crafting component, or an older crafting component. Each constructor
 * builds a recipe list sorted by name and filtered by research, by empty recipes and by hidden
 * prerequisites. It also wraps the entity's power providers and subscribes to the back end's
 * events, and Close removes those subscriptions. Read members check the scheduler or new component
 * first and fall back to the older one. Queue positions are flat indices: first the component's
 * items or output stacks, then the running craft and pending entries. Back-end events are
 * forwarded as OnRecipesChanged and OnCraftingQueueUpdated, while Craft and the scheduler's reply
 * report failures as localized text through OnCraftError.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.Crafting;
using Medieval.Entities.Components.Crafting.Power;
using Medieval.Entities.Components.Crafting.Recipes;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.World;
using VRage;
using VRage.Game.Entity;
using VRage.Utils;

namespace Medieval.Entities.Components.Crafting
{
    /// <summary>
    /// Each instance has one back end. The scheduler constructor sets m_scheduler and
    /// m_craftingComponent, and the other constructor sets only m_legacyCraftingComponent, so most
    /// members branch on which of these is non-null.
    /// </summary>
    public class MyCraftingController
    {
        /// <summary>
        /// Picks the first usable label: the new component's crafting string, then the older
        /// component's, then a fixed internal inventory text when the operated entity is the local
        /// character. After that comes the entity's display name if it has visible characters, and
        /// a generic panel name otherwise.
        /// </summary>
        public string Title
        {
            get
            {
                if (m_craftingComponent != null && m_craftingComponent.CraftingString != MyStringId.NullOrEmpty)
                {
                    return MyTexts.GetString(m_craftingComponent.CraftingString);
                }
                if (m_legacyCraftingComponent != null && m_legacyCraftingComponent.CraftingString != MyStringId.NullOrEmpty)
                {
                    return MyTexts.GetString(m_legacyCraftingComponent.CraftingString);
                }
                if (m_operatedEntity == MySession.Static.LocalCharacter)
                {
                    return MyTexts.GetString("DisplayName_InventoryName_Internal");
                }
                if (!string.IsNullOrWhiteSpace(m_operatedEntity?.DisplayNameText))
                {
                    return m_operatedEntity.DisplayNameText;
                }
                return MyTexts.GetString(MyMedievalTexts.ControlName_CraftingPanel);
            }
        }

        /// <summary>
        /// Uses the same fallback as Title without the entity cases: a non-empty craft string from
        /// either component, else the default craft button text.
        /// </summary>
        public string CraftButtonString
        {
            get
            {
                if (m_craftingComponent != null && m_craftingComponent.CraftString != MyStringId.NullOrEmpty)
                {
                    return MyTexts.GetString(m_craftingComponent.CraftString);
                }
                if (m_legacyCraftingComponent != null && m_legacyCraftingComponent.CraftString != MyStringId.NullOrEmpty)
                {
                    return MyTexts.GetString(m_legacyCraftingComponent.CraftString);
                }
                return MyTexts.GetString(MyMedievalTexts.ControlName_CraftButton);
            }
        }

        /// <summary>
        /// The null-conditional chain gives null when there is no session or no local character.
        /// HasResources, Craft, CancelCraft and the TakeItem paths need it to be non-null when they
        /// run.
        /// </summary>
        public MyInventoryBase LocalInventory => MySession.Static?.LocalCharacter?.GetInventory();

        /// <summary>
        /// Counts each prerequisite across the local inventory plus the output inventory, when
        /// there is one, and stops at the first prerequisite that falls short. Example: a
        /// prerequisite of 5 with 3 held locally and 2 in the output totals 5, which is not below
        /// 5, so it passes. With only 1 in the output it fails and the loop ends. A recipe with no
        /// prerequisites returns true.
        /// </summary>
        public bool HasResources(MyCraftingRecipeDefinition recipe)
        {
            bool result = true;
            foreach (MyCraftingRecipeDefinition.Item prerequisite in recipe.Prerequisites)
            {
                if (LocalInventory.GetItemAmountFuzzy(prerequisite.Id) + (OutputInventory?.GetItemAmountFuzzy(prerequisite.Id) ?? 0) <
                    prerequisite.Amount)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the scheduler's own flag when there is a scheduler. It gives false for an
        /// autonomous older component, and true for any other older component or when neither back
        /// end is set.
        /// </summary>
        public bool ManualActivated
        {
            get
            {
                if (m_scheduler != null)
                {
                    return m_scheduler.ManuallyActivated;
                }
                if (m_legacyCraftingComponent != null && m_legacyCraftingComponent is MyCraftingComponentAutonomous)
                {
                    return false;
                }
                return true;
            }
        }

        private VRage.Game.Entity.MyEntity m_operatedEntity;

        /// <summary>
        /// Filled by both constructors and rebuilt by HandleLegacyRecipesChanged. Recipes,
        /// NumberOfRecipes and GetRecipeAtIndex read it only when no scheduler is set; with a
        /// scheduler they read the scheduler's list directly. The capacity of 100 only presizes the
        /// list.
        /// </summary>
        private List<MyCraftingRecipeDefinition> m_recipes = new List<MyCraftingRecipeDefinition>(100);

        private MyCraftingComponentBase m_legacyCraftingComponent;

        /// <summary>
        /// Set only by the scheduler constructor, so wherever it is non-null m_scheduler is
        /// non-null too. NumberOfQueueItems, GetItemAtIndex, Craft and CancelCraft rely on that
        /// pairing.
        /// </summary>
        private MyCraftingComponent m_craftingComponent;

        private MyCraftingScheduler m_scheduler;

        /// <summary>
        /// An older component exposes its input inventory here only if it is autonomous. Other
        /// older components give null here, although Craft and CancelCraft use their InputInventory
        /// directly.
        /// </summary>
        public VRage.Game.Entity.MyInventoryBase InputInventory
        {
            get
            {
                if (m_craftingComponent != null)
                {
                    return m_craftingComponent.InputInventory;
                }
                if (m_legacyCraftingComponent != null && m_legacyCraftingComponent is MyCraftingComponentAutonomous)
                {
                    return m_legacyCraftingComponent.InputInventory;
                }
                return null;
            }
        }

        /// <summary>
        /// Unlike InputInventory, this returns the output inventory of any older component.
        /// HasResources adds its contents to the local stock.
        /// </summary>
        public VRage.Game.Entity.MyInventoryBase OutputInventory
        {
            get
            {
                if (m_craftingComponent != null)
                {
                    return m_craftingComponent.OutputInventory;
                }
                if (m_legacyCraftingComponent != null)
                {
                    return m_legacyCraftingComponent.OutputInventory;
                }
                return null;
            }
        }

        /// <summary>
        /// Gives the same answer as ManualActivated for every combination the constructors allow.
        /// It is false for a scheduler that is not manually activated and for an autonomous older
        /// component, and true otherwise.
        /// </summary>
        public bool OpenCraftingScreen
        {
            get
            {
                if (m_scheduler != null && !m_scheduler.ManuallyActivated)
                {
                    return false;
                }
                if (m_legacyCraftingComponent != null && m_legacyCraftingComponent is MyCraftingComponentAutonomous)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Prefers the new component's multiplier, then the older one's, and falls back to 1 when
        /// neither component is set.
        /// </summary>
        public float CraftingSpeedMultiplier
        {
            get
            {
                if (m_craftingComponent != null)
                {
                    return m_craftingComponent.CraftingSpeedMultiplier;
                }
                if (m_legacyCraftingComponent != null)
                {
                    return m_legacyCraftingComponent.CraftingSpeedMultiplier;
                }
                return 1f;
            }
        }

        /// <summary>
        /// Takes the operated entity and crafting component from the scheduler, and the event
        /// subscriptions below use that component directly, so the scheduler must supply it.
        /// MySession.Static.LocalCharacter must also be set, since its research component is
        /// fetched through it.
        /// </summary>
        public MyCraftingController(MyCraftingScheduler craftingScheduler)
        {
            m_operatedEntity = craftingScheduler.Entity;
            m_craftingComponent = craftingScheduler.CraftingComponent;
            m_scheduler = craftingScheduler;
            MyResearchComponent myResearchComponent =
                MySession.Static.LocalCharacter.Get<MyResearchComponent>();
            MyInventoryBase localInventory = LocalInventory;
            foreach (MyCraftingRecipeDefinition recipe in m_scheduler.Recipes)
            {
                // A recipe is dropped here only when show-available-only is on, the session
                // requires research, and a research component exists and refuses the recipe id.
                // With no research component, nothing is dropped by this test.
                if ((MyMedievalGame.InterfaceSettings.Search.ShowAvailableOnly &&
                     MySession.Static.Settings.PlayersNeedResearch) &&
                    (myResearchComponent != null && !myResearchComponent.CanUse(recipe.Id)))
                {
                    continue;
                }
                // Recipes that produce nothing or cost nothing are never listed.
                if (recipe.Results.Count == 0 || recipe.Prerequisites.Count == 0)
                {
                    continue;
                }
                // A hidden-without-prerequisites recipe is kept when at least one of its
                // prerequisites is held locally, in any amount. When there is no local inventory,
                // the check is skipped and the recipe is kept.
                if (recipe.HiddenWithoutPrereqs && localInventory != null)
                {
                    bool holdsAnyPrerequisite = false;
                    foreach (MyCraftingRecipeDefinition.Item prerequisite in recipe.Prerequisites)
                    {
                        if (localInventory.FindItemFuzzy(prerequisite.Id) != null)
                        {
                            holdsAnyPrerequisite = true;
                            break;
                        }
                    }
                    if (!holdsAnyPrerequisite)
                    {
                        continue;
                    }
                }
                m_recipes.Add(recipe);
            }
            // Sorts by display name with string.CompareTo, which compares by the current culture,
            // so the order follows the culture in effect.
            m_recipes.Sort((MyCraftingRecipeDefinition defA, MyCraftingRecipeDefinition defB) =>
                defA.DisplayNameText.CompareTo(defB.DisplayNameText));
            // Component start, completion, pause and output events all end in
            // OnCraftingQueueUpdated. The scheduler's recipe changes end in OnRecipesChanged, and
            // its queue changes end in OnCraftingQueueUpdated.
            m_craftingComponent.OnCraftingStarted += HandleCraftingStarted;
            m_craftingComponent.OnCraftingCompleted += HandleCraftingCompleted;
            m_craftingComponent.OnCraftingPaused += HandleCraftingPaused;
            m_craftingComponent.OnOutputUpdated += HandleCraftingQueueUpdated;
            m_scheduler.OnRecipesChanged += HandleRecipesChanged;
            m_scheduler.OnCraftingQueueChanged += HandleCraftingQueueChanged;
            // Each IPowerProvider found on the operated entity gets its own PowerProvider wrapper
            // in m_powerProviders.
            foreach (IPowerProvider powerProvider in m_operatedEntity.Components
                .GetComponents<IPowerProvider>())
            {
                m_powerProviders.Add(new PowerProvider(powerProvider));
            }
        }

        /// <summary>
        /// On the older path, recipes come from every crafting category of the component and pass
        /// through the same filters as in the scheduler constructor.
        /// </summary>
        public MyCraftingController(MyCraftingComponentBase legacyCraftingComponent)
        {
            m_operatedEntity = legacyCraftingComponent.Entity;
            m_legacyCraftingComponent = legacyCraftingComponent;
            MyCraftingComponentAutonomous myCraftingComponentAutonomous = m_legacyCraftingComponent as MyCraftingComponentAutonomous;
            // Only an autonomous component with a toolhead inventory is watched. Any change in
            // that inventory rebuilds the recipe list through HandleLegacyRecipesChanged.
            if (myCraftingComponentAutonomous != null && myCraftingComponentAutonomous.ToolheadInventory != null)
            {
                myCraftingComponentAutonomous.ToolheadInventory.ContentsChanged += HandleLegacyRecipesChanged;
            }
            MyResearchComponent myResearchComponent =
                MySession.Static.LocalCharacter.Get<MyResearchComponent>();
            MyInventoryBase localInventory = LocalInventory;
            // A recipe that appears in several categories is added once per category, because
            // nothing here removes duplicates.
            foreach (MyCraftingCategoryDefinition craftingCategory in m_legacyCraftingComponent.CraftingCategories)
            {
                foreach (MyCraftingRecipeDefinition recipe in craftingCategory.Recipes)
                {
                    if ((MyMedievalGame.InterfaceSettings.Search.ShowAvailableOnly &&
                         MySession.Static.Settings.PlayersNeedResearch) &&
                        (myResearchComponent != null && !myResearchComponent.CanUse(recipe.Id)))
                    {
                        continue;
                    }
                    if (recipe.Results.Count == 0 || recipe.Prerequisites.Count == 0)
                    {
                        continue;
                    }
                    if (recipe.HiddenWithoutPrereqs && localInventory != null)
                    {
                        bool holdsAnyLegacyPrerequisite = false;
                        foreach (MyCraftingRecipeDefinition.Item prerequisite in recipe.Prerequisites)
                        {
                            if (localInventory.FindItemFuzzy(prerequisite.Id) != null)
                            {
                                holdsAnyLegacyPrerequisite = true;
                                break;
                            }
                        }
                        if (!holdsAnyLegacyPrerequisite)
                        {
                            continue;
                        }
                    }
                    m_recipes.Add(recipe);
                }
            }
            m_recipes.Sort((MyCraftingRecipeDefinition defA, MyCraftingRecipeDefinition defB) =>
                defA.DisplayNameText.CompareTo(defB.DisplayNameText));
            // Older entities are searched for IMyPowerProvider instead of IPowerProvider. Both
            // kinds end up as PowerProvider wrappers.
            foreach (IMyPowerProvider powerProvider in m_operatedEntity.Components
                .GetComponents<IMyPowerProvider>())
            {
                m_powerProviders.Add(new PowerProvider(powerProvider));
            }
            m_legacyCraftingComponent.CraftingStarted += OnLegacyCraftingStarted;
            m_legacyCraftingComponent.CraftingStopped += OnLegacyCraftingStopped;
            m_legacyCraftingComponent.OnCraftCompleted += OnLegacyCraftingCompleted;
            // The output inventory and the queued subtype's production queue are subscribed only
            // when present. Close repeats the same checks to remove the same handlers.
            if (m_legacyCraftingComponent.OutputInventory != null)
            {
                m_legacyCraftingComponent.OutputInventory.ContentsChanged += OnLegacyOutputChanged;
            }
            if (m_legacyCraftingComponent is MyCraftingComponentQueued myCraftingComponentQueued)
            {
                myCraftingComponentQueued.ProductionQueueChanged += OnLegacyQueueChanged;
            }
        }

        /// <summary>
        /// Removes the handlers the constructors added on the crafting component, the scheduler and
        /// the older component, including the toolhead watch. Each block checks its own back end,
        /// so the same Close fits both constructors.
        /// </summary>
        public void Close()
        {
            if (m_craftingComponent != null)
            {
                m_craftingComponent.OnCraftingStarted -= HandleCraftingStarted;
                m_craftingComponent.OnCraftingCompleted -= HandleCraftingCompleted;
                m_craftingComponent.OnCraftingPaused -= HandleCraftingPaused;
                m_craftingComponent.OnOutputUpdated -= HandleCraftingQueueUpdated;
            }
            if (m_scheduler != null)
            {
                m_scheduler.OnRecipesChanged -= HandleRecipesChanged;
                m_scheduler.OnCraftingQueueChanged -= HandleCraftingQueueChanged;
            }
            if (m_legacyCraftingComponent != null)
            {
                if (m_legacyCraftingComponent.OutputInventory != null)
                {
                    m_legacyCraftingComponent.OutputInventory.ContentsChanged -= OnLegacyOutputChanged;
                }
                if (m_legacyCraftingComponent is MyCraftingComponentQueued myCraftingComponentQueued)
                {
                    myCraftingComponentQueued.ProductionQueueChanged -= OnLegacyQueueChanged;
                }
                MyCraftingComponentAutonomous myCraftingComponentAutonomous = m_legacyCraftingComponent as MyCraftingComponentAutonomous;
                if (myCraftingComponentAutonomous != null && myCraftingComponentAutonomous.ToolheadInventory != null)
                {
                    myCraftingComponentAutonomous.ToolheadInventory.ContentsChanged -= HandleLegacyRecipesChanged;
                }
                m_legacyCraftingComponent.CraftingStarted -= OnLegacyCraftingStarted;
                m_legacyCraftingComponent.CraftingStopped -= OnLegacyCraftingStopped;
                m_legacyCraftingComponent.OnCraftCompleted -= OnLegacyCraftingCompleted;
            }
        }

        /// <summary>
        /// The finalizer calls Close too, so Close may run both explicitly and again at
        /// finalization.
        /// </summary>
        ~MyCraftingController()
        {
            Close();
        }

        /// <summary>
        /// With a scheduler, the count comes from the scheduler rather than from the filtered
        /// m_recipes, so it matches what Recipes and GetRecipeAtIndex read.
        /// </summary>
        public int NumberOfRecipes
        {
            get
            {
                if (m_scheduler != null)
                {
                    return m_scheduler.NumberOfRecipes;
                }
                if (m_legacyCraftingComponent != null)
                {
                    return m_recipes.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Streams from the same source that NumberOfRecipes counts. With neither back end set, it
        /// yields a single null element rather than nothing.
        /// </summary>
        public IEnumerable<MyCraftingRecipeDefinition> Recipes
        {
            get
            {
                if (m_scheduler != null)
                {
                    foreach (MyCraftingRecipeDefinition recipe in m_scheduler.Recipes)
                    {
                        yield return recipe;
                    }
                }
                else if (m_legacyCraftingComponent != null)
                {
                    foreach (MyCraftingRecipeDefinition item in m_recipes)
                    {
                        yield return item;
                    }
                }
                else
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// On the older path, indices outside the list return null. On the scheduler path, range
        /// handling is left to the scheduler.
        /// </summary>
        public MyCraftingRecipeDefinition GetRecipeAtIndex(int index)
        {
            if (m_scheduler != null)
            {
                return m_scheduler.GetRecipeAtIndex(index);
            }
            if (m_legacyCraftingComponent != null)
            {
                if (index < 0 || index >= m_recipes.Count)
                {
                    return null;
                }
                return m_recipes[index];
            }
            return null;
        }

        public event Action OnRecipesChanged;

        /// <summary>
        /// Forwards a scheduler recipe change without touching m_recipes, since the scheduler path
        /// reads recipes from the scheduler itself.
        /// </summary>
        private void HandleRecipesChanged(IRecipeProvider obj)
        {
            OnRecipesChanged?.Invoke();
        }

        /// <summary>
        /// These handlers ignore their arguments and only raise OnCraftingQueueUpdated. Listeners
        /// must re-read the queue through NumberOfQueueItems and GetItemAtIndex.
        /// </summary>
        private void HandleCraftingStarted(MyCraftingComponent craftingComponent,
            MyCraftingRecipeDefinition recipe)
        {
            OnCraftingQueueUpdated?.Invoke();
        }

        private void HandleCraftingCompleted(MyCraftingComponent craftingComponent,
            MyCraftingRecipeDefinition recipe, CraftingAuthor? author,
            bool completed)
        {
            OnCraftingQueueUpdated?.Invoke();
        }

        private void HandleCraftingPaused(MyCraftingComponent craftingComponent,
            MyCraftingRecipeDefinition recipe, bool isPaused)
        {
            OnCraftingQueueUpdated?.Invoke();
        }

        private void HandleCraftingQueueUpdated(MyCraftingComponent craftingComponent)
        {
            OnCraftingQueueUpdated?.Invoke();
        }

        private void HandleCraftingQueueChanged()
        {
            OnCraftingQueueUpdated?.Invoke();
        }

        /// <summary>
        /// Runs when an autonomous component's toolhead inventory changes. It clears and refills
        /// m_recipes, sorted as in the constructor, before raising OnRecipesChanged, so listeners
        /// read the new list. Here the research component is fetched through a null-conditional
        /// call.
        /// </summary>
        private void HandleLegacyRecipesChanged(VRage.Game.Entity.MyInventoryBase obj)
        {
            m_recipes.Clear();
            // The list is rebuilt with the constructor's filters, so a changed toolhead lists no
            // recipe that opening the station leaves out.
            MyResearchComponent myResearchComponent =
                MySession.Static.LocalCharacter?.Get<MyResearchComponent>();
            MyInventoryBase localInventory = LocalInventory;
            foreach (MyCraftingCategoryDefinition craftingCategory in m_legacyCraftingComponent.CraftingCategories)
            {
                foreach (MyCraftingRecipeDefinition recipe in craftingCategory.Recipes)
                {
                    if ((MyMedievalGame.InterfaceSettings.Search.ShowAvailableOnly &&
                         MySession.Static.Settings.PlayersNeedResearch) &&
                        (myResearchComponent != null && !myResearchComponent.CanUse(recipe.Id)))
                    {
                        continue;
                    }
                    if (recipe.Results.Count == 0 || recipe.Prerequisites.Count == 0)
                    {
                        continue;
                    }
                    if (recipe.HiddenWithoutPrereqs && localInventory != null)
                    {
                        bool holdsAnyLegacyPrerequisite = false;
                        foreach (MyCraftingRecipeDefinition.Item prerequisite in recipe.Prerequisites)
                        {
                            if (localInventory.FindItemFuzzy(prerequisite.Id) != null)
                            {
                                holdsAnyLegacyPrerequisite = true;
                                break;
                            }
                        }
                        if (!holdsAnyLegacyPrerequisite)
                        {
                            continue;
                        }
                    }
                    m_recipes.Add(recipe);
                }
            }
            m_recipes.Sort((MyCraftingRecipeDefinition defA, MyCraftingRecipeDefinition defB) =>
                defA.DisplayNameText.CompareTo(defB.DisplayNameText));
            OnRecipesChanged?.Invoke();
        }

        public event Action OnCraftingQueueUpdated;

        /// <summary>
        /// Gives the flat length of the queue that GetItemAtIndex indexes. On the new path it is
        /// the component items plus the scheduler entries, for example 4 + 2 = 6. On the older path
        /// it is the output stacks, plus 1 while a craft runs, plus a queued component's production
        /// queue; 2 stacks, a running craft and 3 queued entries give 6.
        /// </summary>
        public int NumberOfQueueItems
        {
            get
            {
                if (m_craftingComponent != null)
                {
                    return m_craftingComponent.NumberOfItems + m_scheduler.QueueCount;
                }
                if (m_legacyCraftingComponent != null)
                {
                    int legacyItemCount = 0;
                    if (m_legacyCraftingComponent.OutputInventory != null)
                    {
                        legacyItemCount += m_legacyCraftingComponent.OutputInventory.ItemCount;
                    }
                    legacyItemCount += (m_legacyCraftingComponent.IsCrafting ? 1 : 0);
                    if (m_legacyCraftingComponent is MyCraftingComponentQueued myCraftingComponentQueued)
                    {
                        legacyItemCount += myCraftingComponentQueued.ProductionQueue.Count;
                    }
                    return legacyItemCount;
                }
                return 0;
            }
        }

        /// <summary>
        /// Maps a flat index onto the same layout that NumberOfQueueItems counts. Negative indices
        /// return null, as do indices past every section on the older path.
        /// </summary>
        public CraftingQueueItem? GetItemAtIndex(int index)
        {
            if (index < 0)
            {
                return null;
            }
            if (m_craftingComponent != null)
            {
                // The component's items are walked in enumeration order, with a counter, until the
                // counter reaches the index.
                if (index < m_craftingComponent.NumberOfItems)
                {
                    int itemIndex = 0;
                    foreach (MyCraftingQueueItem item in m_craftingComponent.Items)
                    {
                        if (itemIndex == index)
                        {
                            // A started item's remaining time is its craft duration at the current
                            // speed minus the game time elapsed since it started. For example, a
                            // duration of 10 s begun 3 s ago leaves 7 s. An unstarted item reports
                            // its stored RemainingTime, or null if it has none.
                            return new CraftingQueueItem
                            {
                                Recipe = item.Recipe,
                                IsWorking = item.StartTime.HasValue,
                                RemainingTime = (item.StartTime.HasValue ? (item.Recipe.CraftDuration(CraftingSpeedMultiplier) - (MySession.Static.ElapsedGameTime - item.StartTime.Value)) : (item.RemainingTime.HasValue ? new TimeSpan?(item.RemainingTime.Value) : null)),
                                CraftingMultiplier = m_craftingComponent.CraftingSpeedMultiplier,
                                Item = item.Item,
                                Inventory = item.Inventory
                            };
                        }
                        itemIndex++;
                    }
                }
                else
                {
                    // Indices past the component's items fall into the scheduler queue, so with 4
                    // items, index 5 reads CraftingQueue[1]. These entries carry only a recipe and
                    // a multiplier and never count as working.
                    index -= m_craftingComponent.NumberOfItems;
                    MyCraftingScheduler.QueueItem queueItem = m_scheduler.CraftingQueue[index];
                    return new CraftingQueueItem
                    {
                        Recipe = queueItem.Recipe,
                        CraftingMultiplier = m_craftingComponent.CraftingSpeedMultiplier,
                        IsWorking = false
                    };
                }
            }
            if (m_legacyCraftingComponent != null)
            {
                // The older layout is output stacks first, then the running craft if there is one,
                // then the production queue. Each section subtracts its size from the index before
                // the next section is tried.
                if (m_legacyCraftingComponent.OutputInventory != null)
                {
                    if (index < m_legacyCraftingComponent.OutputInventory.ItemCount)
                    {
                        MyInventoryItem myInventoryItem = m_legacyCraftingComponent.OutputInventory.Items[index];
                        // Output entries carry Inventory and Item but no Recipe; TakeAllItems
                        // picks entries out by their Item.
                        return new CraftingQueueItem
                        {
                            Inventory = m_legacyCraftingComponent.OutputInventory,
                            Item = myInventoryItem
                        };
                    }
                    index -= m_legacyCraftingComponent.OutputInventory.ItemCount;
                }
                if (m_legacyCraftingComponent.IsCrafting)
                {
                    // Example: with 2 output stacks and a running craft, index 2 becomes 0 here
                    // and is the running craft. Index 3 becomes 1, then 0 after the decrement, and
                    // reads ProductionQueue[0].
                    if (index == 0)
                    {
                        // The running craft counts as working only while the component is powered,
                        // and its time and multiplier come straight from the component.
                        return new CraftingQueueItem
                        {
                            Recipe = m_legacyCraftingComponent.CurrentCrafting,
                            IsWorking = m_legacyCraftingComponent.IsPowered,
                            RemainingTime = m_legacyCraftingComponent.RemainingCraftTime,
                            CraftingMultiplier = m_legacyCraftingComponent.CraftingSpeedMultiplier
                        };
                    }
                    index--;
                }
                if (m_legacyCraftingComponent is MyCraftingComponentQueued myCraftingComponentQueued)
                {
                    if (index < myCraftingComponentQueued.ProductionQueue.Count)
                    {
                        MyCraftingComponentQueued.RecipeEntry recipeEntry = myCraftingComponentQueued.ProductionQueue[index];
                        return new CraftingQueueItem
                        {
                            Recipe = recipeEntry.Recipe,
                            IsWorking = false
                        };
                    }
                }
            }
            // Reached when the index lies past every section, or when no back end is set.
            return null;
        }

        /// <summary>
        /// The older component's start, stop, completion, output and queue events are all reduced
        /// to one parameterless OnCraftingQueueUpdated.
        /// </summary>
        private void OnLegacyCraftingStarted(MyCraftingComponentBase obj)
        {
            OnCraftingQueueUpdated?.Invoke();
        }

        private void OnLegacyCraftingStopped(MyCraftingComponentBase obj)
        {
            OnCraftingQueueUpdated?.Invoke();
        }

        private void OnLegacyCraftingCompleted(MyCraftingComponentBase craftingComponent, MyCraftingRecipeDefinition recipe, long crafterId)
        {
            OnCraftingQueueUpdated?.Invoke();
        }

        private void OnLegacyOutputChanged(VRage.Game.Entity.MyInventoryBase obj)
        {
            OnCraftingQueueUpdated?.Invoke();
        }

        private void OnLegacyQueueChanged(MyCraftingComponentBase obj)
        {
            OnCraftingQueueUpdated?.Invoke();
        }

        /// <summary>
        /// Filled only by the constructors. Each wrapper raises its own PowerStateChanged event, so
        /// listeners subscribe per wrapper.
        /// </summary>
        private List<PowerProvider> m_powerProviders =
            new List<PowerProvider>();

        public int NumberOfPowerProviders => m_powerProviders.Count;

        public IEnumerable<PowerProvider> PowerProviders
        {
            get
            {
                foreach (PowerProvider powerProvider in m_powerProviders)
                {
                    yield return powerProvider;
                }
            }
        }

        /// <summary>
        /// Must match what AdditionalInventories yields. On the scheduler path, it counts one by
        /// one every extra inventory of every recipe provider and of every power provider on the
        /// crafting component. An autonomous older component counts its toolhead inventory as 1.
        /// </summary>
        public int NumberOfAdditionalInventories
        {
            get
            {
                if (m_scheduler != null)
                {
                    int additionalInventoryCount = 0;
                    foreach (IRecipeProvider recipeProvider in m_scheduler.RecipeProviders)
                    {
                        foreach (VRage.Game.Entity.MyInventoryBase additionalInventory in recipeProvider.AdditionalInventories)
                        {
                            additionalInventoryCount++;
                        }
                    }
                    foreach (Medieval.Entities.Components.Crafting.Power.IPowerProvider powerProvider in m_craftingComponent.PowerProviders)
                    {
                        foreach (VRage.Game.Entity.MyInventoryBase providerInventory in powerProvider.AdditionalInventories)
                        {
                            additionalInventoryCount++;
                        }
                    }
                    return additionalInventoryCount;
                }
                if (m_legacyCraftingComponent != null && m_legacyCraftingComponent is MyCraftingComponentAutonomous)
                {
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Yields in the order it counts: recipe-provider inventories, then power-provider
        /// inventories, then the toolhead inventory of an autonomous older component. The toolhead
        /// inventory is yielded even when it is null.
        /// </summary>
        public IEnumerable<VRage.Game.Entity.MyInventoryBase> AdditionalInventories
        {
            get
            {
                if (m_scheduler != null)
                {
                    foreach (IRecipeProvider recipeProvider in m_scheduler.RecipeProviders)
                    {
                        foreach (VRage.Game.Entity.MyInventoryBase additionalInventory in recipeProvider.AdditionalInventories)
                        {
                            yield return additionalInventory;
                        }
                    }
                    foreach (Medieval.Entities.Components.Crafting.Power.IPowerProvider powerProvider in m_craftingComponent.PowerProviders)
                    {
                        foreach (VRage.Game.Entity.MyInventoryBase additionalInventory2 in powerProvider.AdditionalInventories)
                        {
                            yield return additionalInventory2;
                        }
                    }
                }
                if (m_legacyCraftingComponent != null && m_legacyCraftingComponent is MyCraftingComponentAutonomous myCraftingComponentAutonomous)
                {
                    yield return myCraftingComponentAutonomous.ToolheadInventory;
                }
            }
        }

        public event Action<string> OnCraftError;

        /// <summary>
        /// A null recipe only raises an error. Otherwise the scheduler path checks the flat queue
        /// length against MaxQueueSize; 4 items plus 2 queued with a limit of 6 is refused. It then
        /// hands the request to TryScheduleCraft, whose answer arrives in HandleCraftingResponse.
        /// </summary>
        public void Craft(MyCraftingRecipeDefinition craftingRecipeDefinition)
        {
            if (craftingRecipeDefinition == null)
            {
                if (OnCraftError != null)
                {
                    OnCraftError.Invoke(MyTexts.GetString(MyMedievalTexts.Crafting_Errors_NoRecipeSelected));
                }
            }
            else
            {
                if (m_scheduler != null && NumberOfQueueItems >= m_scheduler.MaxQueueSize)
                {
                    if (OnCraftError != null)
                    {
                        OnCraftError.Invoke(MyTexts.GetString(MyMedievalTexts.Crafting_Errors_QueueIsFull));
                    }
                    return;
                }
                if (m_scheduler != null)
                {
                    m_scheduler.TryScheduleCraft(MySession.Static.LocalCharacter,
                        craftingRecipeDefinition, HandleCraftingResponse);
                    return;
                }
                if (m_legacyCraftingComponent != null)
                {
                    // Prerequisites are checked against the local inventory alone, unlike
                    // HasResources, which also counts the output inventory. An older component
                    // without an input inventory skips the check and the transfer and is queued
                    // directly.
                    if (m_legacyCraftingComponent.InputInventory != null)
                    {
                        bool hasAllPrerequisites = true;
                        foreach (MyCraftingRecipeDefinition.Item prerequisite in craftingRecipeDefinition.Prerequisites)
                        {
                            if (LocalInventory.GetItemAmountFuzzy(prerequisite.Id) < prerequisite.Amount)
                            {
                                hasAllPrerequisites = false;
                                break;
                            }
                        }
                        if (!hasAllPrerequisites)
                        {
                            if (OnCraftError != null)
                            {
                                OnCraftError.Invoke(MyTexts.GetString(MyMedievalTexts.Crafting_Errors_NotEnoughResources));
                            }
                            return;
                        }
                        // Each prerequisite is moved from the local inventory into the input
                        // inventory, in recipe order. A transfer that reports failure ends the
                        // call before AddToProduction, with no error or queue event.
                        foreach (MyCraftingRecipeDefinition.Item prerequisite in craftingRecipeDefinition.Prerequisites)
                        {
                            if (!m_legacyCraftingComponent.InputInventory.TransferItemsFuzzy(
                                LocalInventory, prerequisite.Id, prerequisite.Amount))
                            {
                                return;
                            }
                        }
                    }
                    // Queues one unit of the recipe, attributed to the local identity.
                    m_legacyCraftingComponent.AddToProduction(
                        craftingRecipeDefinition,
                        MySession.Static.LocalIdentityId, 1);
                    // When nothing is crafting and the component has no power, the no-fuel error
                    // replaces the success events. If nobody listens to OnCraftError, the call
                    // falls through to the success events instead.
                    if (!m_legacyCraftingComponent.IsCrafting &&
                        !m_legacyCraftingComponent.IsPowered && OnCraftError != null)
                    {
                        OnCraftError.Invoke(
                            MyTexts.GetString(MyMedievalTexts.Crafting_Errors_NoFuel));
                        return;
                    }
                    // Success also raises OnCraftError, with an empty message, and then the queue
                    // update.
                    OnCraftError?.Invoke("");
                    OnCraftingQueueUpdated?.Invoke();
                    return;
                }
                // Reached only when neither back end is set.
                OnCraftError?.Invoke(MyTexts.GetString(MyMedievalTexts.Crafting_Errors_UnhandledCraft));
            }
        }

        /// <summary>
        /// Called back by TryScheduleCraft. None and RecipeQueued both refresh the queue, and each
        /// failure maps to its localized error. An unlisted value is reported with its enum name in
        /// an unlocalized message.
        /// </summary>
        private void HandleCraftingResponse(MyCraftingScheduler scheduler, MyCraftingScheduler.ScheduleCraftResponses response)
        {
            switch (response)
            {
                case MyCraftingScheduler.ScheduleCraftResponses.None:
                    OnCraftingQueueUpdated?.Invoke();
                    break;
                case MyCraftingScheduler.ScheduleCraftResponses.RecipeQueued:
                    OnCraftingQueueUpdated?.Invoke();
                    break;
                case MyCraftingScheduler.ScheduleCraftResponses.RecipeUnavailable:
                    OnCraftError?.Invoke(MyTexts.GetString(MyMedievalTexts.Crafting_Errors_RecipeUnavailable));
                    break;
                case MyCraftingScheduler.ScheduleCraftResponses.RecipeLocked:
                    OnCraftError?.Invoke(MyTexts.GetString(MyMedievalTexts.Crafting_Errors_RecipeLocked));
                    break;
                case MyCraftingScheduler.ScheduleCraftResponses.QueueFull:
                    OnCraftError?.Invoke(MyTexts.GetString(MyMedievalTexts.Crafting_Errors_QueueIsFull));
                    break;
                case MyCraftingScheduler.ScheduleCraftResponses.PrerequisitesUnavailable:
                    OnCraftError?.Invoke(MyTexts.GetString(MyMedievalTexts.Crafting_Errors_NotEnoughResources));
                    break;
                default:
                    OnCraftError?.Invoke($"Unhandled response by controller: {response}");
                    break;
            }
        }

        /// <summary>
        /// The new path delegates to the component and then raises the queue update. The older path
        /// first gathers every entry that has an Item, which are the output stacks, and only then
        /// transfers them. This way, removals do not shift the indices that GetItemAtIndex still
        /// has to read.
        /// </summary>
        public void TakeAllItems()
        {
            if (m_craftingComponent != null)
            {
                m_craftingComponent.TakeAllCompletedItems();
                OnCraftingQueueUpdated?.Invoke();
            }
            else if (m_legacyCraftingComponent != null)
            {
                List<CraftingQueueItem> outputStacks = new List<CraftingQueueItem>();
                int numberOfQueueItems = NumberOfQueueItems;
                for (int i = 0; i < numberOfQueueItems; i++)
                {
                    CraftingQueueItem? itemAtIndex = GetItemAtIndex(i);
                    if (itemAtIndex.HasValue && itemAtIndex.Value.Item != null)
                    {
                        outputStacks.Add(itemAtIndex.Value);
                    }
                }
                foreach (CraftingQueueItem item in outputStacks)
                {
                    TakeItem(item.Inventory, item.Item);
                }
            }
        }

        /// <summary>
        /// On the older path the index must name an output stack. GetItemAtIndex must return a
        /// value, because reading .Value on a null result throws, and the entry's Item must be set.
        /// </summary>
        public void TakeItem(int index)
        {
            if (m_craftingComponent != null)
            {
                m_craftingComponent.TakeItem(index);
                OnCraftingQueueUpdated?.Invoke();
            }
            else if (m_legacyCraftingComponent != null)
            {
                VRage.Game.Entity.MyInventoryBase inventory = GetItemAtIndex(index).Value.Inventory;
                MyInventoryItem item = GetItemAtIndex(index).Value.Item;
                TakeItem(inventory, item);
            }
        }

        /// <summary>
        /// Moves the whole stack, item.Amount of it, from the given inventory into the local
        /// inventory.
        /// </summary>
        private void TakeItem(VRage.Game.Entity.MyInventoryBase inventory, MyInventoryItem item)
        {
            LocalInventory.TransferItemsFrom(inventory, item, item.Amount);
        }

        /// <summary>
        /// On the new path, the last component item is cancelled through the component. Indices
        /// past it are removed from the scheduler queue after subtracting the component's item
        /// count; with 4 items, index 5 unschedules entry 1. Lower indices match no branch, and
        /// nothing is cancelled.
        /// </summary>
        internal void CancelCraft(int index)
        {
            if (m_craftingComponent != null)
            {
                int lastItemIndex = m_craftingComponent.NumberOfItems - 1;
                if (index == lastItemIndex)
                {
                    m_craftingComponent.CancelCraft(MySession.Static.LocalCharacter);
                }
                else if (index > lastItemIndex)
                {
                    m_scheduler.Unschedule(MySession.Static.LocalCharacter, index -
                        m_craftingComponent.NumberOfItems);
                }
            }
            else
            {
                if (m_legacyCraftingComponent == null)
                {
                    return;
                }

                // Output stacks cannot be cancelled here, so after their count is subtracted, a
                // negative index returns without effect.
                if (m_legacyCraftingComponent.OutputInventory != null)
                {
                    index -= m_legacyCraftingComponent.OutputInventory.ItemCount;
                }
                if (index < 0)
                {
                    return;
                }
                // While a craft runs, adjusted index 0 is that craft and the production queue
                // starts at 1. Cancelled recipes have their prerequisites moved from the input
                // inventory back into the local inventory, the reverse of the transfer in Craft.
                if (m_legacyCraftingComponent.IsCrafting)
                {
                    if (index == 0)
                    {
                        // The recipe is read before CancelCurrentCraft, so the refund does not
                        // depend on CurrentCrafting after the cancel.
                        MyCraftingRecipeDefinition currentCrafting = m_legacyCraftingComponent.CurrentCrafting;
                        m_legacyCraftingComponent.CancelCurrentCraft();
                        foreach (MyCraftingRecipeDefinition.Item prerequisite in currentCrafting.Prerequisites)
                        {
                            LocalInventory.TransferItemsFuzzy(m_legacyCraftingComponent.InputInventory,
                                prerequisite.Id, prerequisite.Amount);
                        }
                    }
                    else
                    {
                        if (m_legacyCraftingComponent is MyCraftingComponentQueued myCraftingComponentQueued)
                        {
                            // Example: with a running craft, adjusted index 2 removes
                            // ProductionQueue[1]. The recipe is read before removal so its
                            // prerequisites can still be refunded.
                            MyCraftingRecipeDefinition recipe = myCraftingComponentQueued.ProductionQueue[index - 1].Recipe;
                            myCraftingComponentQueued.RemoveFromProduction(index - 1, 1);
                            foreach (MyCraftingRecipeDefinition.Item prerequisite in recipe.Prerequisites)
                            {
                                LocalInventory.TransferItemsFuzzy(
                                    myCraftingComponentQueued.InputInventory, prerequisite.Id, prerequisite.Amount);
                            }
                        }
                    }
                }
                else
                {
                    // With no running craft, the adjusted index maps onto the production queue
                    // unshifted. A non-queued component has no queue to cancel from.
                    if (m_legacyCraftingComponent is MyCraftingComponentQueued myCraftingComponentQueued)
                    {
                        MyCraftingRecipeDefinition recipe = myCraftingComponentQueued.ProductionQueue[index].Recipe;
                        myCraftingComponentQueued.RemoveFromProduction(index, 1);
                        foreach (MyCraftingRecipeDefinition.Item prerequisite in recipe.Prerequisites)
                        {
                            LocalInventory.TransferItemsFuzzy(
                                m_legacyCraftingComponent.InputInventory, prerequisite.Id, prerequisite.Amount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One flat queue entry, as GetItemAtIndex builds it. Fields that a source does not supply
        /// stay at their defaults, so Item is null for recipe entries and Recipe is null for output
        /// stacks.
        /// </summary>
        public struct CraftingQueueItem
        {
            public VRage.Game.Entity.MyInventoryBase Inventory;

            public MyInventoryItem Item;

            public MyCraftingRecipeDefinition Recipe;

            public bool IsWorking;

            /// <summary>
            /// Null when the source gives no time, as for scheduler entries and older output
            /// stacks.
            /// </summary>
            public TimeSpan? RemainingTime;

            public float CraftingMultiplier;
        }

        /// <summary>
        /// Wraps either an older IMyPowerProvider or a new IPowerProvider, whichever the chosen
        /// constructor receives. Both kinds of power change become one parameterless
        /// PowerStateChanged event.
        /// </summary>
        public class PowerProvider
        {
            /// <summary>
            /// Exactly one of these two fields is set, by the constructor used. The getters below
            /// test them in the order older first, then new.
            /// </summary>
            private IMyPowerProvider m_legacyPowerProvider;

            private Medieval.Entities.Components.Crafting.Power.IPowerProvider m_powerProvider;

            public PowerProvider(IMyPowerProvider powerProvider)
            {
                m_legacyPowerProvider = powerProvider;
                m_legacyPowerProvider.PowerStateChanged += HandleLegacyPowerStateChanged;
            }

            public PowerProvider(Medieval.Entities.Components.Crafting.Power.IPowerProvider powerProvider)
            {
                m_powerProvider = powerProvider;
                m_powerProvider.OnPowerChanged += HandlePowerStateChanged;
            }

            private void HandlePowerStateChanged(Medieval.Entities.Components.Crafting.Power.IPowerProvider powerProvider,
                bool enabled)
            {
                PowerStateChanged?.Invoke();
            }

            private void HandleLegacyPowerStateChanged(IMyPowerProvider arg1, bool arg2)
            {
                PowerStateChanged?.Invoke();
            }

            /// <summary>
            /// Reports the wrapped provider's runtime type, or this wrapper's own type when nothing
            /// is wrapped.
            /// </summary>
            public Type ProviderType
            {
                get
                {
                    if (m_legacyPowerProvider != null)
                    {
                        return m_legacyPowerProvider.GetType();
                    }
                    if (m_powerProvider != null)
                    {
                        return m_powerProvider.GetType();
                    }
                    return GetType();
                }
            }

            /// <summary>
            /// An older provider only has on or off, shown as 1 or null. A new provider reports its
            /// PowerEfficiency unchanged.
            /// </summary>
            public float? AvailablePower
            {
                get
                {
                    if (m_legacyPowerProvider != null)
                    {
                        if (!m_legacyPowerProvider.IsPowered) return null;
                        return 1.0f;
                    }
                    if (m_powerProvider != null)
                    {
                        return m_powerProvider.PowerEfficiency;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Falls back to the literal text Power when the provider gives no name or nothing is
            /// wrapped.
            /// </summary>
            public string ProviderName
            {
                get
                {
                    if (m_legacyPowerProvider != null)
                    {
                        return m_legacyPowerProvider.ProviderName ?? "Power";
                    }
                    if (m_powerProvider != null)
                    {
                        return m_powerProvider.PowerProviderName ?? "Power";
                    }
                    return "Power";
                }
            }

            public event Action PowerStateChanged;

            /// <summary>
            /// Casts the new provider first, then the older one, and returns null when neither is a
            /// T.
            /// </summary>
            internal T GetComponent<T>() where T : class
            {
                T val = m_powerProvider as T;
                if (val == null)
                {
                    val = (m_legacyPowerProvider as T);
                }
                return val;
            }
        }
    }
}
