/*
 * Loads a crafting recipe: the prerequisite items it consumes, the result items it produces, a
 * crafting time, display flags and category membership. Each prerequisite and result entry must
 * have a valid id, an amount of at least 1, and an existing item or tag definition. Entries that
 * fail are logged and skipped, so a recipe can end up with fewer items than its builder lists. The
 * class declares a dependency on category definitions, and Init adds the recipe to the Recipes
 * list of each category it finds.
 */
using Medieval.ObjectBuilders.Definitions.Crafting;
using Sandbox.Definitions.Inventory;
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Definitions.Block;
using VRage.Components;
using VRage.Definitions.Inventory;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;
using VRageMath;

namespace Medieval.Definitions.Crafting
{
  [MyDefinitionType(typeof(MyObjectBuilder_CraftingRecipeDefinition), null, IsMain = true)]
  [MyDependency(typeof(MyCraftingCategoryDefinition))]
  [MyDependency(typeof(MyInventoryItemDefinition), Recursive = true)]
  [MyDependency(typeof(MyBlockDefinition), Recursive = true)]
  public class MyCraftingRecipeDefinition : MyVisualDefinitionBase
  {
    public HashSet<MyStringHash> Categories = new HashSet<MyStringHash>();

    //  Items which this recipe will take from the player's inventory when its crafted.
    public List<Item> Prerequisites = new List<Item>();

    //  Items which this recipe will give to the player's inventory when its crafted.
    public List<Item> Results = new List<Item>();

    public TimeSpan CraftingTime;

    public Boolean HiddenWithoutPrereqs { get; private set; }
    public Boolean ShowFirstOutputAsDescription { get; private set; }

    protected override void Init(MyObjectBuilder_DefinitionBase builder)
    {
      base.Init(builder);

      var recipeTarget = (MyObjectBuilder_CraftingRecipeDefinition)builder;

      if (recipeTarget.Prerequisites != null)
      {
        foreach (var prereq in recipeTarget.Prerequisites)
        {
          // Checks run cheapest first: id validity, then amount, then a definition lookup. The
          // first failure logs an error and moves on to the next entry.
          if (!prereq.Id.IsValid())
          {
            Log.Error($"Error with crafting recipe prereq for recipe '{recipeTarget.Id.ToString()}', definition id or tag is invalid for one of the prerequisites: '{prereq.Id.ToString()}'");
            continue;
          }

          if (prereq.Amount < 1)
          {
            Log.Error($"Error with crafting recipe prereq for recipe '{recipeTarget.Id.ToString()}', prereq '{prereq.Id.ToString()}' requires less than 1 item!");
            continue;
          }

          // GetItemOrTagDefinition accepts either a concrete item or a tag, so an id naming a tag
          // passes as well as one naming an item.
          if (MyInventoryItemDefinition.GetItemOrTagDefinition(prereq.Id) == null)
          {
            Log.Error(string.Format("Invalid prerequisite for {0}: {1}", recipeTarget.Id, prereq.Id));
            continue;
          }

          this.Prerequisites.Add(new Item()
          {
            Id = prereq.Id,
            Amount = prereq.Amount
          });
        }
      }

      if (recipeTarget.Results != null)
      {
        foreach (var result in recipeTarget.Results)
        {
          if (!result.Id.IsValid())
          {
            Log.Error($"Error with crafting recipe result for recipe '{recipeTarget.Id.ToString()}', definition id or tag is invalid for one of the prerequisites: '{result.Id.ToString()}'");
            continue;
          }

          if (result.Amount < 1)
          {
            Log.Error($"Error with crafting recipe prereq for recipe '{recipeTarget.Id.ToString()}', result '{result.Id.ToString()}' cannot produce less than 1 item!");
            continue;
          }

          if (MyInventoryItemDefinition.GetItemOrTagDefinition(result.Id) == null)
          {
            Log.Error(string.Format("Invalid result for {0}: {1}", recipeTarget.Id, result.Id));
            continue;
          }

          this.Results.Add(new Item()
          {
            Id = result.Id,
            Amount = result.Amount
          });
        }

      }

      // The crafting time is one second unless the builder sets one.
      CraftingTime = new TimeSpan(0, 0, 1);
      if (recipeTarget.CraftingTime.HasValue)
        CraftingTime = recipeTarget.CraftingTime.Value;
      
      HiddenWithoutPrereqs = false;
      if (recipeTarget.HiddenWithoutPrereqs.HasValue)
        HiddenWithoutPrereqs = recipeTarget.HiddenWithoutPrereqs.Value;

      this.ShowFirstOutputAsDescription = false;
      if (recipeTarget.ShowFirstOutputAsDescription.HasValue)
        this.ShowFirstOutputAsDescription = recipeTarget.ShowFirstOutputAsDescription.Value;

      if (recipeTarget.Categories != null)
      {
        foreach (var category in recipeTarget.Categories)
        {
          var categoryId = MyStringHash.GetOrCompute(category);
          // A null result is logged and the category is skipped, which leaves it out of both the
          // category's list and this recipe's Categories.
          var definition = MyDefinitionManager.Get<MyCraftingCategoryDefinition>(categoryId, false);
          if (definition == null)
          {
            Log.Error($"Error with crafting recipe prereq for recipe '{recipeTarget.Id.ToString()}', category '{category}' was not found!");
            continue;
          }

          // The link is registered both ways: the category lists this recipe, and the recipe
          // records the category hash.
          definition.Recipes.Add(this);
          this.Categories.Add(categoryId);
        }
      }

    }

    public override string ToString()
    {
      // Describes the recipe by its results only, so two results give "2x A, 1x B". A recipe with
      // no results gives an empty string.
      return string.Join(", ", Results.Select(item => string.Format("{0}x {1}", item.Amount, item.Id)));
    }

    /// <summary>
    /// One entry of a recipe: a definition id, which may name an item or a tag, and a count that is
    /// at least 1 once Init accepts it.
    /// </summary>
    public struct Item
    {
      public MyDefinitionId Id;
      public int Amount;

      public override string ToString()
      {
        return String.Format("{0}x {1}", Amount, Id);
      }
    }
  }
}
