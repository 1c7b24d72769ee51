using System;
using System.Linq;
using Medieval.GUI.Ingame.Inventory;
using Medieval.ObjectBuilders.Definitions.Inventory;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Planet;
using Sandbox.Graphics.GUI;
using VRage.Components.Entity.CubeGrid;
using VRage.Game;
using VRage.Game.Models;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.Input.Devices.Mouse;
using VRage.ObjectBuilders.Inventory;
using VRage.Session;
using VRageMath;
using VRageRender.Import;
using Xunit;

namespace Medieval.Game.Tests
{
    public class CartTests
    {
        // A small-grid cart (Cart.xml: a plow before it, a seeder behind it, a harvester; it stands on the ground, not in it) placed from
        // the toolbar is a dynamic grid. Seeds dragged into it, a right click ties the rope to it and the player walks off along the cart's
        // forward: the cart follows, plowing and sowing its track (the ground 3 m aside stays as it was). The crops ripe, the player walks
        // back past the start: pulled backwards, the cart gathers them into its inventory and its plow turns nothing.
        [Fact]
        public void ACartPulledByARopePlowsSowsAndHarvests()
        {
            MyModels.GetModel(@"Models\Cart.mwm").Dummies["inventory"] = new MyModelDummy { Name = "inventory", Matrix = Matrix.Identity };
            using var run = GameRun.Start(new[] { "Building.xml", "SeedBag.xml", "Cart.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = MySession.Static.LocalCharacter;
            var seeds = new MyDefinitionId(typeof(MyObjectBuilder_SeedBagHandItem), "WheatSeeds");
            character.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Timber"), 1);
            character.GetInventory().AddItems(seeds, 1);
            var grid = ToolsTests.PlaceFromToolbar(run, "cart");
            Assert.False(grid.Entity.Physics.IsStatic);
            var cart = grid.Entity.Get<MyGridHierarchyComponent>().GetBlockEntity(grid.GetFirstBlock().Id);
            void Walk(int frames)
            {
                MyInput.Static.SetKey(MyKeys.W, true);
                run.Frames(frames);
                MyInput.Static.SetKey(MyKeys.W, false);
            }
            Gui.InGameScreensTests.Tap(run, MyKeys.D1);
            ToolsTests.WalkUpTo(run, character, cart.GetPosition());
            Walk(12); // within the rope's reach
            ToolsTests.LookAt(character, cart.GetPosition());
            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            var controls = Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<MyInventoryScreen>()).OfType<MyInventoryControl>().ToArray();
            Gui.InGameScreensTests.DragSlot(controls.Single(c => c.Inventory == character.GetInventory()).InventoryGrid, character.GetInventory().Items.ToList().FindIndex(i => i.DefinitionId == seeds),
                controls.Single(c => c.Inventory == cart.GetInventory()).InventoryGrid);
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape);
            ToolsTests.Click(run, MyMouseButtons.Right);

            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(cart.GetPosition());
            string Ground(Vector3D at) => TerrainTests.MaterialAt(planet, at);
            var start = cart.GetPosition();
            var forward = cart.WorldMatrix.Forward;
            ToolsTests.LookAt(character, character.GetPosition() + forward * 10);
            Walk(120);
            var end = cart.GetPosition();
            Assert.True(Vector3D.Dot(end - start, forward) > 3);
            Assert.Equal("Soil", Ground((start + end) / 2 + cart.WorldMatrix.Right * 3));
            var crops = new[] { start, end }.Select(planet.Components.Get<MyPlanetEnvironmentComponent>().GetSectorForPosition).Distinct() // the track may cross sectors
                .SelectMany(sector => sector.DataView.Items.Select(i => sector.SectorCenter + i.Position)).ToList();
            Assert.True(crops.Count > 2);
            Assert.All(crops, crop => Assert.InRange(Vector3D.Cross(crop - start, forward).Length(), 0, 0.5)); // on the track, plowed and sown

            run.Game.Update(TimeSpan.FromSeconds(61));
            ToolsTests.Turn(character, Math.PI, 0);
            Walk(180);
            Assert.True(Vector3D.Dot(cart.GetPosition() - start, forward) < -2.5);
            Assert.All(new[] { 1, 1.5, 2 }, back => Assert.Equal("Soil", Ground(start - forward * back)));
            Assert.True(cart.GetInventory().GetItemAmount(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Wheat")) > 2);
        }
    }
}
