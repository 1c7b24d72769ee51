using System;
using System.IO;
using Medieval.Definitions.Crafting;
using Medieval.Entities.Components.Crafting;
using Medieval.ObjectBuilders.Definitions.Crafting;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Inventory;
using Xunit;

namespace Medieval.Game.Tests
{
    public class CraftingStationTests : IDisposable
    {
        private readonly string m_userData = Path.Combine(Path.GetTempPath(), "crafting-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            VRage.Session.MySession.Static?.Unload();
            MyDefinitionManager.Unload();
            if (Directory.Exists(m_userData))
                Directory.Delete(m_userData, true);
        }

        private static MyDefinitionId Item(string subtype) => new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), subtype);

        private static MyCraftingRecipeDefinition Recipe(string subtype) =>
            MyDefinitionManager.Get<MyCraftingRecipeDefinition>(new MyDefinitionId(typeof(MyObjectBuilder_CraftingRecipeDefinition), subtype));

        [Fact]
        public void StationCraftsFromInputToOutputOnTheSessionClock()
        {
            MyFileSystem.Init(AppDomain.CurrentDomain.BaseDirectory, m_userData);
            MyDefinitionManager.LoadFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "CraftingStation.xml"));
            VRage.Session.MySession.Start("Workshop", "", "", new MyObjectBuilder_SessionSettings(), null, null, default);
            var session = VRage.Session.MySession.Static;

            var station = session.Scene.CreateEntity(new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), "Bench"));
            session.Scene.ActivateEntity(station);
            var crafting = station.Components.Get<MyCraftingComponent>();
            crafting.InputInventory.AddItems(Item("Log"), 3);

            Assert.False(crafting.StartCrafting(Recipe("Beam")));
            Assert.True(crafting.StartCrafting(Recipe("Planks")));
            Assert.Equal(1, crafting.InputInventory.GetItemAmount(Item("Log")));
            Assert.Equal(0, crafting.OutputInventory.GetItemAmount(Item("Plank")));

            session.Update(TimeSpan.FromSeconds(4));
            Assert.Equal(0, crafting.OutputInventory.GetItemAmount(Item("Plank")));
            session.Update(TimeSpan.FromSeconds(2));
            Assert.Equal(4, crafting.OutputInventory.GetItemAmount(Item("Plank")));
            Assert.Null(crafting.ActiveRecipe);
        }
    }
}
