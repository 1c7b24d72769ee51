using Medieval.Definitions.Crafting;
using Medieval.Entities.Components.Crafting;
using Medieval.ObjectBuilders.Definitions.Crafting;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Inventory;
using Xunit;
using Responses = Medieval.Entities.Components.Crafting.MyCraftingScheduler.ScheduleCraftResponses;

namespace Medieval.Game.Tests
{
    public class ResearchTests
    {
        [Fact]
        public void RecipeLockedByResearchCraftsOnlyOnceUnlocked()
        {
            using var run = GameRun.Start(new[] { "CraftingStation.xml", "Research.xml" }, "-quicklaunch");
            var bench = GameRun.Spawn("ResearchBench");
            var crafter = GameRun.Spawn("Crafter");
            var log = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Log");
            crafter.GetInventory().AddItems(log, 2);
            var scheduler = bench.Components.Get<MyCraftingScheduler>();
            var recipe = MyDefinitionManager.Get<MyCraftingRecipeDefinition>(new MyDefinitionId(typeof(MyObjectBuilder_CraftingRecipeDefinition), "Planks"));
            var response = Responses.None;
            string unlocked = null;
            System.Action<long, string, int> onUnlocked = (identity, research, count) => unlocked = research;
            MyResearchComponent.OnResearchUnlocked += onUnlocked;

            scheduler.TryScheduleCraft(crafter, recipe, (s, r) => response = r);
            Assert.Equal(Responses.RecipeLocked, response);

            crafter.Components.Get<MyResearchComponent>().Unlock(new MyDefinitionId(typeof(MyObjectBuilder_ResearchDefinition), "Carpentry"));
            MyResearchComponent.OnResearchUnlocked -= onUnlocked;
            Assert.Equal("Carpentry", unlocked);
            scheduler.TryScheduleCraft(crafter, recipe, null);
            run.Frames(6 * 60);
            Assert.Equal(0, crafter.GetInventory().GetItemAmount(log));
            Assert.Equal(4, bench.Components.Get<MyCraftingComponent>().OutputInventory.GetItemAmount(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Plank")));

            // The research is saved with its entity and holds when it is loaded back.
            var saved = crafter.GetObjectBuilder();
            saved.EntityId = 0;
            Assert.True(VRage.Session.MySession.Static.Scene.LoadEntity(saved).Components.Get<MyResearchComponent>().CanUse(recipe.Id));
        }
    }
}
