/*
 * Loads the crafting data file into the definition manager and checks the Planks recipe read from
 * it, while catching the error lines logged for the entries that were dropped. Parallel runs are
 * turned off for the whole test assembly because these tests share static state such as the
 * definition manager, the log and the current session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Medieval.Definitions.Crafting;
using Medieval.ObjectBuilders.Definitions.Crafting;
using VRage.Game;
using VRage.Logging;
using VRage.ObjectBuilders.Definitions.Inventory;
using VRage.Utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Medieval.Game.Tests
{
    public class DefinitionsTests
    {
        [Fact]
        public void CraftingRecipeIsLoadedFromDataFileAndBadEntriesAreDroppedWithErrors()
        {
            var errors = new List<string>();
            // Only Error and worse are kept; lower severities rely on the enum's order to fall
            // below and are ignored.
            Action<MyLogSeverity, string> onLine = (severity, message) => { if (severity >= MyLogSeverity.Error) errors.Add(message); };
            // Subscribed before loading so errors raised while reading the file are caught; the
            // finally block removes the handler so later tests' lines never reach this list.
            MyLog.Default.LineWritten += onLine;
            try
            {
                MyDefinitionManager.LoadFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Crafting.xml"));

                var recipe = MyDefinitionManager.Get<MyCraftingRecipeDefinition>(
                    new MyDefinitionId(typeof(MyObjectBuilder_CraftingRecipeDefinition), "Planks"));
                var log = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItemDefinition), "Log");
                var plank = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItemDefinition), "Plank");

                // Sequences are compared, so any extra prerequisite, such as a dropped bad entry,
                // fails the test; exactly one entry of 2 logs is allowed.
                Assert.Equal(new[] { (log, 2) }, recipe.Prerequisites.Select(i => (i.Id, i.Amount)));
                Assert.Equal(new[] { (plank, 4) }, recipe.Results.Select(i => (i.Id, i.Amount)));
                Assert.Equal(TimeSpan.FromSeconds(5), recipe.CraftingTime);
                Assert.Contains(MyStringHash.GetOrCompute("Carpentry"), recipe.Categories);
                // The link is checked both ways: the recipe names Carpentry and the Carpentry
                // category lists the recipe.
                Assert.Contains(recipe, MyDefinitionManager.Get<MyCraftingCategoryDefinition>("Carpentry").Recipes);
                Assert.Contains(errors, e => e.Contains("requires less than 1 item"));
                // The dropped entries leave these errors: one asking for less than 1 item and one
                // invalid prerequisite naming Stone.
                Assert.Contains(errors, e => e.Contains("Invalid prerequisite") && e.Contains("Stone"));
            }
            finally
            {
                MyLog.Default.LineWritten -= onLine;
                // Unloaded even when an assert fails, so these definitions never reach the next
                // test.
                MyDefinitionManager.Unload();
            }
        }
    }
}
