using System;
using System.Collections.Generic;
using Medieval.Definitions.Crafting;
using VRage.Game;
using VRage.Game.Entity;

namespace Medieval.Entities.Components.Crafting.Recipes;

/// <summary>
/// Supplies the active recipe list and rebuilds prerequisite chains for crafting UI and logic.
/// </summary>
public interface IRecipeProvider
{
    /// <summary>
    /// The number of recipes that are active.
    /// </summary>
    int NumberOfRecipes { get; }

    /// <summary>
    /// The active recipes that can be selected.
    /// </summary>
    IEnumerable<MyCraftingRecipeDefinition> Recipes { get; }

    /// <summary>
    /// Event for when the recipes have changed.
    /// This is used to update the UI.
    /// </summary>
    event Action<IRecipeProvider> OnRecipesChanged;

    /// <summary>
    /// Collects the possible recipe outputs at the given constraint level.
    /// It will cascade down all constraints to determine all possible recipe outputs.
    /// </summary>
    /// <param name="prereqSet">Prereq set to search through.</param>
    /// <param name="outputSet">Output set to fill up with output recipe ids.</param>
    void CollectRecipesForConstraint(HashSet<MyDefinitionId> prereqSet,
        HashSet<MyDefinitionId> outputSet);

    /// <summary>
    /// Extra inventories tied to the recipe source. It may be empty.
    /// </summary>
    IEnumerable<MyInventoryBase> AdditionalInventories { get; }
}
