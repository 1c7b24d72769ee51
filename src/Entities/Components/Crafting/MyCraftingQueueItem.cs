using VRage.Session;
using System;
using Medieval.Definitions.Crafting;
using VRage.Game.Definitions;
using VRage.Game.Entity;

namespace Medieval.Entities.Components.Crafting
{
  /// <summary>
  /// A snapshot of a MyCraftingProductionItem that doesn't rely on inventory item IDs
  /// </summary>
  public class MyCraftingQueueItem
  {
    internal MyCraftingRecipeDefinition Recipe { get; private set; }

    internal MyInventoryItem Item { get; private set; }

    internal MyInventoryBase Inventory { get; private set; }

    /// <summary>
    /// The definition of the production item
    /// </summary>
    public MyVisualDefinitionBase ItemDefinition => Recipe != null ? (MyVisualDefinitionBase)Recipe : Item?.GetDefinition();

    /// <summary>
    /// The time it actually started being crafted at
    /// </summary>
    public TimeSpan? StartTime { get; private set; }

    /// <summary>
    /// The time remaining after a save
    /// </summary>
    public TimeSpan? RemainingTime { get; private set; }

    /// <summary>
    /// Exactly one of StartTime or RemainingTime is set: isRemaining picks RemainingTime (time left
    /// after a save), otherwise StartTime.
    /// </summary>
    public MyCraftingQueueItem(MyCraftingRecipeDefinition recipe, TimeSpan time, bool isRemaining)
    {
      this.Recipe = recipe;
      this.Item = (MyInventoryItem) null;
      if (!isRemaining)
      {
        this.StartTime = new TimeSpan?(time);
      }
      else
      {
        this.RemainingTime = new TimeSpan?(time);
      }
    }

    /// <summary>
    /// An item entry has neither StartTime nor RemainingTime until Start is called.
    /// </summary>
    public MyCraftingQueueItem(MyInventoryItem item)
    {
      this.Recipe = (MyCraftingRecipeDefinition) null;
      this.Item = item;
    }

    internal void Start(TimeSpan? startOverride)
    {
      // With no override the start is the current session game time, so a restored entry can keep
      // its saved start.
      this.StartTime = new TimeSpan?(startOverride ?? MySession.Static.ElapsedGameTime);
    }

    /// <summary>
    /// Swaps the recipe for the produced item, so ItemDefinition now comes from the item rather
    /// than the recipe.
    /// </summary>
    internal void Finish(MyInventoryItem item, MyInventoryBase inventory)
    {
      this.Recipe = (MyCraftingRecipeDefinition) null;
      this.Item = item;
      this.Inventory = inventory;
    }
  }
}
