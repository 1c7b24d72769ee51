/*
 * Crafts on its own on the server, choosing recipes from the crafting category of a toolhead item
 * kept in a toolhead inventory. Inventory changes lead to TryStartCrafting, which either
 * reschedules the running craft's update or starts the first ready recipe after starting power
 * providers and notifying clients. Each finished craft costs the toolhead one durability point,
 * and the toolhead is checked again before the next craft. OnAddedToScene needs the Definition set
 * by Init to find and constrain the toolhead inventory.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.Crafting;
using Medieval.Definitions.Inventory;
using Medieval.Inventory;
using Medieval.ObjectBuilders.Components.Crafting;
using Sandbox.Game;
using Sandbox.Game.Entities.Inventory;
using Sandbox.Game.Entities.Inventory.Constraints;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.World;
using VRage.Components;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Network;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Systems;
using VRage.Utils;

namespace Medieval.Entities.Components.Crafting
{
  /// <summary>
  /// Legacy class for components that can craft with the output specified in a MyCraftingComponentAutonomousDefinition.
  /// </summary>
  [Obsolete("Legacy crafting component, use MyCraftingComponent instead, combined with a MyCraftingScheduler set to Automatic with a MyToolBasedRecipeProviderComponent.")]
  [ReplicatedComponent]
  [MyComponent(typeof (MyObjectBuilder_CraftingComponentAutonomous))]
  public class MyCraftingComponentAutonomous : MyCraftingComponentBase
  {
    /// <summary>
    /// Set by Init through an as-cast, so it is null for a definition of another type, and
    /// OnAddedToScene then skips all toolhead setup.
    /// </summary>
    protected MyCraftingComponentAutonomousDefinition Definition;
    protected MyToolheadItem m_currentToolhead;

    public MyInventory ToolheadInventory { get; protected set; }

    public override string DebugName => "Crafting Component Autonomous";

    public override void Init(MyEntityComponentDefinition definition)
    {
      base.Init(definition);
      this.Definition = definition as MyCraftingComponentAutonomousDefinition;
    }

    public override void OnAddedToScene()
    {
      base.OnAddedToScene();
      if (this.Definition == null)
        return;
      // Falls back to the input inventory when the container has no inventory under the
      // definition's name, so one inventory can hold both the toolhead and the resources.
      this.ToolheadInventory = this.Container.Get<MyInventory>(this.Definition.ToolheadInventory) ?? this.InputInventory;
      if (this.ToolheadInventory == null)
        return;
      this.ToolheadInventory.ContentsChanged += new Action<MyInventoryBase>(this.OnToolheadInventoryChanged);
      this.CreateToolheadConstraint(this.ToolheadInventory);
    }

    public override void OnRemovedFromScene()
    {
      base.OnRemovedFromScene();
      if (this.ToolheadInventory == null)
        return;
      this.ToolheadInventory.ContentsChanged -= new Action<MyInventoryBase>(this.OnToolheadInventoryChanged);
    }

    private void TryStartCrafting()
    {
      if (!Sync.IsServer)
        return;
      if (this.m_currentProduction != null)
      {
        // A zero completion time means the running craft has no scheduled end, so nothing is
        // rescheduled.
        if (!(this.m_timeAtCraftCompletion.Ticks != 0L))
          return;
        this.RemoveScheduledUpdate(new MyTimedUpdate(this.Update));
        // Update is added again with the time still left; for example, a completion at 10,000 ms
        // with 9,200 ms elapsed runs in 800 ms, and an overdue completion is clamped to run at
        // once.
        double millisecondsLeft = (this.m_timeAtCraftCompletion - MySession.Static.ElapsedGameTime).TotalMilliseconds;
        if (millisecondsLeft < 0.0)
          millisecondsLeft = 0.0;
        this.AddScheduledUpdate(new MyTimedUpdate(this.Update), (long) millisecondsLeft);
      }
      else
      {
        MyCraftingRecipeDefinition readyRecipe = null;
        foreach (MyCraftingCategoryDefinition craftingCategory in this.m_craftingCategories)
        {
          if (craftingCategory.Recipes != null && craftingCategory.Recipes.Count != 0)
          {
            // The break leaves only this inner loop, so a ready recipe in a later category
            // replaces one found in an earlier category.
            foreach (MyCraftingRecipeDefinition recipe in craftingCategory.Recipes)
            {
              if (this.HasResources(recipe, 1))
              {
                readyRecipe = recipe;
                break;
              }
            }
          }
        }
        // Production is checked again after the power providers are started, and crafting starts
        // only if nothing is running yet.
        if (readyRecipe == null || !this.TryStartPowerProviders() || this.m_currentProduction != null)
          return;
        // Clients get a reliable broadcast event before the server starts the craft.
        MyMultiplayer.RaiseEvent<MyCraftingComponentAutonomous>(this, (Func<MyCraftingComponentAutonomous, Action>) (x => new Action(x.TryStartCrafting_Notify)));
        this.StartCraft_Server(readyRecipe, 0L);
      }
    }

    private bool TryStartCrafting_Internal()
    {
      return false;
    }

    [Event(null, 133)]
    [Reliable]
    [Broadcast]
    private void TryStartCrafting_Notify() => this.TryStartCrafting_Internal();

    protected override void FinishCraft_Server()
    {
      base.FinishCraft_Server();
      // The toolhead is checked again only when the finished craft added items; clearing the
      // categories leaves TryStartCrafting with no recipe to pick.
      if (!this.m_itemsAdded)
        return;
      if (this.CheckToolhead())
        this.TryStartCrafting();
      else
        this.m_craftingCategories.Clear();
    }

    protected override void FinishCraft_Internal(MyCraftingComponentBase.FinishReason reason)
    {
      base.FinishCraft_Internal(reason);
      // Runs whatever the finish reason, so the toolhead loses durability even when the craft ends
      // for another reason.
      this.UpdateToolheadDurability();
    }

    public override void CancelCurrentCraft()
    {
      base.CancelCurrentCraft();
      this.m_craftingCategories.Clear();
    }

    protected override void CreateConstraints()
    {
      // Collects the categories of every accepted toolhead definition that exists. Separate input
      // and output inventories get one constraint each, with the first flag for input and the
      // second for output, while a shared inventory gets both flags.
      if (!this.Definition.ConstrainInventory || this.m_inputInventory == null)
        return;
      HashSet<MyCraftingCategoryDefinition> categories = new HashSet<MyCraftingCategoryDefinition>();
      foreach (MyDefinitionId acceptedToolhead in this.Definition.AcceptedToolheads)
      {
        MyToolheadItemDefinition toolheadDefinition = MyDefinitionManager.Get<MyToolheadItemDefinition>(acceptedToolhead);
        if (toolheadDefinition != null && toolheadDefinition.CraftingCategory != null)
          categories.Add(toolheadDefinition.CraftingCategory);
      }
      if (this.m_inputInventory != this.m_outputInventory)
      {
        MyCraftingComponentBase.CreateConstraint(this.m_inputInventory, true, false, categories);
        MyCraftingComponentBase.CreateConstraint(this.m_outputInventory, false, true, categories);
      }
      else
        MyCraftingComponentBase.CreateConstraint(this.m_outputInventory, true, true, categories);
    }

    private void UpdateToolheadDurability()
    {
      if (this.m_currentToolhead == null)
        return;
      // For example, durability 3 becomes 2 and the toolhead stays; durability 1 becomes 0, and
      // the server removes the item, while in any other case it is set to 0.
      this.m_currentToolhead.Durability -= 1;
      if (this.m_currentToolhead.Durability > 0)
        return;
      if (Sync.IsServer && this.ToolheadInventory != null)
        this.ToolheadInventory.Remove((MyInventoryItem) this.m_currentToolhead, (int?) null);
      else
        this.m_currentToolhead.Durability = 0;
    }

    private bool CheckToolhead()
    {
      if (this.ToolheadInventory == null)
        return false;
      // Fast path: the cached toolhead is still present and its category is loaded. Otherwise the
      // first item passing ToolheadFilter becomes the toolhead, and the categories are replaced by
      // its single category, or left empty when it has none.
      if (this.m_currentToolhead != null && this.ToolheadInventory.Contains((MyInventoryItem) this.m_currentToolhead) && this.m_craftingCategories.Count != 0)
        return true;
      this.m_currentToolhead = this.ToolheadInventory.FindItem(new Func<MyInventoryItem, bool>(this.ToolheadFilter)) as MyToolheadItem;
      if (this.m_currentToolhead == null)
        return false;
      this.m_craftingCategories.Clear();
      MyToolheadItemDefinition definition = this.m_currentToolhead.GetDefinition();
      if (definition == null || definition.CraftingCategory == null)
        return false;
      this.m_craftingCategories.Add(definition.CraftingCategory);
      return true;
    }

    private bool ToolheadFilter(MyInventoryItem item)
    {
      MyToolheadItem myToolheadItem = item as MyToolheadItem;
      if (myToolheadItem == null)
        return false;
      if (this.Definition.AcceptedToolheads.Contains(myToolheadItem.DefinitionId))
        return true;
      foreach (MyStringHash acceptedToolheadTag in this.Definition.AcceptedToolheadTags)
      {
        if (item.HasTag(acceptedToolheadTag))
          return true;
      }
      return false;
    }

    protected void CreateToolheadConstraint(MyInventory inventory)
    {
      if (this.Definition == null || inventory == null)
        return;
      MyItemTypeConstraint constraint1 = new MyItemTypeConstraint();
      MyItemTagConstraint constraint2 = new MyItemTagConstraint();
      MyCompositeInventoryConstraint constraint3 = new MyCompositeInventoryConstraint();
      constraint3.Add((MyInventoryConstraint) constraint1);
      constraint3.Add((MyInventoryConstraint) constraint2);
      foreach (MyDefinitionId acceptedToolhead in this.Definition.AcceptedToolheads)
      {
        // Accepted ids typed as item tag definitions are matched by tag through their subtype, and
        // all others by item type, and one composite constraint holds both on the inventory.
        if (acceptedToolhead.TypeId == typeof (MyObjectBuilder_ItemTagDefinition))
          constraint2.Add(acceptedToolhead.SubtypeId);
        else
          constraint1.Add(acceptedToolhead);
      }
      inventory.Constraint = (MyInventoryConstraint) constraint3;
    }

    protected override void OnInventoryContentsChanged(MyInventoryBase inventory)
    {
      // Handles at most one change per game tick, because a second change in the same tick finds
      // the stored tick and returns. The start attempt is scheduled with zero delay and does not
      // run inside the change callback.
      if (this.m_inventoryChangedTime >= MySession.Static.ElapsedGameTime.Ticks)
        return;
      this.m_inventoryChangedTime = MySession.Static.ElapsedGameTime.Ticks;
      MyUpdateComponent.Static.Schedule(new MyTimedUpdate(_ => this.TryStartCrafting()), 0L);
    }

    private void OnToolheadInventoryChanged(MyInventoryBase inventory)
    {
      // Losing a usable toolhead cancels the current craft, which also clears the crafting
      // categories.
      if (this.CheckToolhead())
        this.TryStartCrafting();
      else
        this.CancelCurrentCraft();
    }
  }
}
