using System;
using System.Linq;
using Medieval.Definitions.Crafting;
using Medieval.Entities.Components.Crafting;
using Medieval.Entities.Components.Crafting.Power;
using Medieval.GUI.Controls;
using Medieval.GUI.Ingame.Crafting;
using Medieval.GUI.Ingame.Inventory;
using Medieval.ObjectBuilders.Definitions.Inventory;
using Sandbox.Engine.Utils;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Graphics.GUI;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.ObjectBuilders.Inventory;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender.Import;
using Xunit;

namespace Medieval.Game.Tests
{
    public class CraftingStationTests
    {
        private static MyDefinitionId Item(string subtype) => new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), subtype);
        private static readonly MyDefinitionId Blade = new MyDefinitionId(typeof(MyObjectBuilder_ToolheadItem), "SawBlade");
        private static MyInventoryBase Inventory(MyEntity entity, string name) => entity.GetInventory(MyStringHash.GetOrCompute(name));

        // An entity made from its container, whose model is a box 1 m wide (and 1 m or this tall) with one use dummy filling
        // its lowest metre (or scaled down about its middle), set 1.5 m (or that far) before the character, which looks at it.
        internal static MyEntity InSight(string container, string model, string dummy, float height = 1, double distance = 1.5, float scale = 1)
        {
            MyModels.GetModel(model).BoundingBox = new BoundingBox(new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, height, 0.5f));
            MyModels.GetModel(model).Dummies[dummy] = new MyModelDummy { Name = dummy, Matrix = Matrix.CreateScale(scale) * Matrix.CreateTranslation(0, 0.5f, 0) };
            var character = MySession.Static.LocalCharacter;
            var head = MyCameraHeadHelper.GetHeadMatrix(character);
            var entity = GameRun.Spawn(container);
            entity.PositionComp.SetWorldMatrix(MatrixD.CreateWorld(head.Translation + head.Forward * distance - head.Up, head.Backward, head.Up));
            ToolsTests.LookAt(character, entity.PositionComp.GetPosition() + head.Up * 0.5);
            return entity;
        }

        // The character looks at a workbench and taps the Use key: the bench's crafting screen shows; a double click on a recipe
        // starts nothing while the character lacks its input, then takes that input from the character into the bench, which
        // crafts it into the output on the session's clock. Escape closes the screen.
        [Fact]
        public void UsingAStationOpensItsScreenWhoseRecipeCraftsFromInputToOutputOnTheClock()
        {
            using var run = GameRun.Start(new[] { "CraftingStation.xml" }, "-quicklaunch");
            run.Frames(3);
            var bench = InSight("Workbench", @"Models\Workbench.mwm", "inventory");
            var character = MySession.Static.LocalCharacter;
            var crafting = bench.Components.Get<MyCraftingComponent>();

            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            var screen = MyScreenManager.GetFirstScreenOfType<MyCraftingScreen>();
            Assert.NotNull(screen);
            run.Frames(1);
            var recipes = Gui.InGameScreensTests.Descendants(screen).OfType<MyList>().First(list => list.Items.Count > 0);
            Assert.Equal("Planks", ((MyCraftingRecipeDefinition)recipes.Items[0].UserData).Id.SubtypeName);
            Gui.InGameScreensTests.DoubleClick(recipes.Items[0]);
            Assert.Null(crafting.ActiveRecipe);
            character.GetInventory().AddItems(Item("Log"), 3);
            run.Frames(1);
            Gui.InGameScreensTests.DoubleClick(recipes.Items[0]);
            Assert.Equal(1, character.GetInventory().GetItemAmount(Item("Log")));
            run.Frames(4 * 60);
            Assert.Equal(0, crafting.OutputInventory.GetItemAmount(Item("Plank")));
            run.Frames(2 * 60);
            Assert.Equal(4, crafting.OutputInventory.GetItemAmount(Item("Plank")));
            Assert.Null(crafting.ActiveRecipe);
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyCraftingScreen>());
        }

        // A spinning wheel 3 m away, given its recipe at its screen (its upper use dummy), waits for power; its treadle (the lower
        // one, a small part scaled down), looked at from there and trodden once with Use, powers it for a burst in which the yarn is spun.
        [Fact]
        public void ASpinningWheelTroddenOnceSpinsDuringTheBurst()
        {
            using var run = GameRun.Start(new[] { "CraftingStation.xml" }, "-quicklaunch");
            run.Frames(3);
            MyModels.GetModel(@"Models\SpinningWheel.mwm").Dummies["inventory"] = new MyModelDummy { Name = "inventory", Matrix = Matrix.CreateTranslation(0, 1.5f, 0) };
            var wheel = InSight("SpinningWheel", @"Models\SpinningWheel.mwm", "generic_treadle", 2, 3, 0.35f);
            var character = MySession.Static.LocalCharacter;
            var crafting = wheel.Components.Get<MyCraftingComponent>();
            void LookAt(double height)
            {
                ToolsTests.LookAt(character, wheel.WorldMatrix.Translation + wheel.WorldMatrix.Up * height);
                run.Frames(1);
            }

            character.GetInventory().AddItems(Item("Wool"), 1);
            LookAt(1.5);
            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            var screen = MyScreenManager.GetFirstScreenOfType<MyCraftingScreen>();
            run.Frames(1);
            Gui.InGameScreensTests.DoubleClick(Gui.InGameScreensTests.Descendants(screen).OfType<MyList>().First(list => list.Items.Count > 0).Items[0]);
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape);
            run.Frames(6 * 60);
            Assert.Equal("Yarn", crafting.ActiveRecipe.Id.SubtypeName);
            Assert.False(crafting.IsWorking);

            LookAt(0.5);
            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            run.Frames(6 * 60);
            Assert.Equal(1, crafting.OutputInventory.GetItemAmount(Item("Yarn")));
        }

        // A furnace whose fuel component names no fuel inventory (it burns what is in the furnace's first one): its recipe, started
        // at its screen without fuel, waits; a plank dragged from the character's inventory onto its fuel slot there powers it, and
        // the yarn is spun.
        [Fact]
        public void AFurnaceWaitingForFuelCraftsOnceAPlankIsDraggedOntoItsFuelSlot()
        {
            using var run = GameRun.Start(new[] { "CraftingStation.xml" }, "-quicklaunch");
            run.Frames(3);
            var furnace = InSight("Furnace", @"Models\Furnace.mwm", "inventory");
            var crafting = furnace.Components.Get<MyCraftingComponent>();
            var inventory = MySession.Static.LocalCharacter.GetInventory();
            inventory.Clear();
            inventory.AddItems(Item("Wool"), 1);
            inventory.AddItems(Item("Plank"), 1);

            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            var screen = MyScreenManager.GetFirstScreenOfType<MyCraftingScreen>();
            run.Frames(1);
            Gui.InGameScreensTests.DoubleClick(Gui.InGameScreensTests.Descendants(screen).OfType<MyList>().First(list => list.Items.Count > 0).Items[0]);
            run.Frames(6 * 60);
            Assert.Equal("Yarn", crafting.ActiveRecipe.Id.SubtypeName);
            Assert.Equal(Item("Plank"), Assert.Single(inventory.Items).DefinitionId);

            var fuel = furnace.Components.Get<MyFuelComponent>().Inventory;
            var grids = Gui.InGameScreensTests.Descendants(screen).OfType<MyInventoryControl>().ToArray();
            Gui.InGameScreensTests.DragSlot(grids.Single(c => c.Inventory == inventory).InventoryGrid, 0, grids.First(c => c.Inventory == fuel).InventoryGrid);
            run.Frames(6 * 60);
            Assert.Equal(1, crafting.OutputInventory.GetItemAmount(Item("Yarn")));
        }

        // A saw bench's screen open, a saw blade dragged from the character's inventory onto the bench's toolhead slot: the
        // bench offers the blade's recipe, and the open screen lists it.
        [Fact]
        public void ABladeDraggedOntoTheOpenSawBenchsToolheadSlotListsItsRecipe()
        {
            using var run = GameRun.Start(new[] { "CraftingStation.xml" }, "-quicklaunch");
            run.Frames(3);
            InSight("SawBench", @"Models\SawBench.mwm", "inventory");
            var inventory = MySession.Static.LocalCharacter.GetInventory();
            inventory.Clear();
            inventory.AddItems(Blade, 1);

            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            var screen = MyScreenManager.GetFirstScreenOfType<MyCraftingScreen>();
            run.Frames(1);
            var recipes = Gui.InGameScreensTests.Descendants(screen).OfType<MyList>().First();
            Assert.Empty(recipes.Items);
            var grids = Gui.InGameScreensTests.Descendants(screen).OfType<MyInventoryControl>().ToArray();
            Gui.InGameScreensTests.DragSlot(grids.Single(c => c.Inventory == inventory).InventoryGrid, 0, grids.Single(c => c.Inventory != inventory).InventoryGrid);
            run.Frames(1);
            Assert.Equal(0, inventory.ItemCount);
            Assert.Equal("Boards", ((MyCraftingRecipeDefinition)recipes.Items.Single().UserData).Id.SubtypeName);
        }

        // A legacy queued station: Use opens its crafting screen with its categories' recipes; Planks, then Boards double-clicked
        // take their logs and are crafted one after the other, in that order.
        [Fact]
        public void ALegacyQueuedStationCraftsTheRecipesQueuedInOrder()
        {
            using var run = GameRun.Start(new[] { "CraftingStation.xml" }, "-quicklaunch");
            run.Frames(3);
            var output = Inventory(InSight("OldBench", @"Models\OldStation.mwm", "inventory"), "Output");
            MySession.Static.LocalCharacter.GetInventory().AddItems(Item("Log"), 3);

            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            var screen = MyScreenManager.GetFirstScreenOfType<MyCraftingScreen>();
            run.Frames(1);
            var recipes = Gui.InGameScreensTests.Descendants(screen).OfType<MyList>().First().Items;
            Assert.Equal(new[] { "Boards", "Planks" }, recipes.Select(r => ((MyCraftingRecipeDefinition)r.UserData).Id.SubtypeName));
            Gui.InGameScreensTests.DoubleClick(recipes[1]);
            Gui.InGameScreensTests.DoubleClick(recipes[0]);
            Assert.Equal(0, MySession.Static.LocalCharacter.GetInventory().GetItemAmount(Item("Log")));
            run.Frames(5 * 60 + 10);
            Assert.Equal(new[] { 4, 0 }, new[] { output.GetItemAmount(Item("Plank")), output.GetItemAmount(Item("Board")) });
            run.Frames(2 * 60);
            Assert.Equal(2, output.GetItemAmount(Item("Board")));
        }

        // A legacy splitter whose output bin holds one stack: its recipe, double-clicked, takes the log, but its plank and board
        // (each of which would fit alone) do not both fit, so nothing is put into the bin.
        [Fact]
        public void ALegacyStationPutsNoPartOfResultsThatDoNotFitTogether()
        {
            using var run = GameRun.Start(new[] { "CraftingStation.xml" }, "-quicklaunch");
            run.Frames(3);
            var bin = Inventory(InSight("OldSplitter", @"Models\OldStation.mwm", "inventory"), "Bin");
            MySession.Static.LocalCharacter.GetInventory().AddItems(Item("Log"), 1);

            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            var screen = MyScreenManager.GetFirstScreenOfType<MyCraftingScreen>();
            run.Frames(1);
            Gui.InGameScreensTests.DoubleClick(Gui.InGameScreensTests.Descendants(screen).OfType<MyList>().First().Items.Single());
            Assert.Equal(0, MySession.Static.LocalCharacter.GetInventory().GetItemAmount(Item("Log")));
            run.Frames(3 * 60);
            Assert.Equal(0, bin.ItemCount);
        }

        // A legacy autonomous saw holding its blade: Use opens the inventory screen with its inventories, and a log dragged into
        // its input is sawn into boards by itself.
        [Fact]
        public void ALegacyAutonomousStationCraftsByItself()
        {
            using var run = GameRun.Start(new[] { "CraftingStation.xml" }, "-quicklaunch");
            run.Frames(3);
            var saw = InSight("OldSaw", @"Models\OldStation.mwm", "inventory");
            Inventory(saw, "Toolhead").AddItems(Blade, 1);
            var inventory = MySession.Static.LocalCharacter.GetInventory();
            inventory.Clear();
            inventory.AddItems(Item("Log"), 1);

            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            var grids = Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<MyInventoryScreen>()).OfType<MyInventoryControl>().ToArray();
            Gui.InGameScreensTests.DragSlot(grids.Single(c => c.Inventory == inventory).InventoryGrid, 0, grids.Single(c => c.Inventory == Inventory(saw, "Input")).InventoryGrid);
            run.Frames(2 * 60 + 10);
            Assert.Equal(2, Inventory(saw, "Output").GetItemAmount(Item("Board")));
        }

        // A legacy autonomous hewer: an adze dragged from the character's inventory onto its toolhead slot at its inventory screen,
        // the crafting screen opened by the panel's gear button lists the adze's recipe, but not its recipe that makes nothing.
        [Fact]
        public void AnAdzeGivenToALegacyHewerListsOnlyItsRecipesThatMakeSomething()
        {
            using var run = GameRun.Start(new[] { "CraftingStation.xml" }, "-quicklaunch");
            run.Frames(3);
            var hewer = InSight("OldHewer", @"Models\OldStation.mwm", "inventory");
            var inventory = MySession.Static.LocalCharacter.GetInventory();
            inventory.Clear();
            inventory.AddItems(new MyDefinitionId(typeof(MyObjectBuilder_ToolheadItem), "Adze"), 1);

            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            var inventoryScreen = MyScreenManager.GetFirstScreenOfType<MyInventoryScreen>();
            var grids = Gui.InGameScreensTests.Descendants(inventoryScreen).OfType<MyInventoryControl>().ToArray();
            Gui.InGameScreensTests.DragSlot(grids.Single(c => c.Inventory == inventory).InventoryGrid, 0, grids.Single(c => c.Inventory == Inventory(hewer, "Toolhead")).InventoryGrid);
            Gui.InGameScreensTests.Click(Gui.InGameScreensTests.Descendants(inventoryScreen).OfType<MyGuiControlImageButton>()
                .Single(b => b.Visible && b.ToolTip?.ToolTips[0].Text == VRage.MyTexts.GetString(MyMedievalTexts.InventoryScreen_OpenCrafting)));
            run.Frames(1);
            var recipes = Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<MyCraftingScreen>()).OfType<MyList>().First();
            Assert.Equal(new[] { "Hew" }, recipes.Items.Select(r => ((MyCraftingRecipeDefinition)r.UserData).Id.SubtypeName));
        }

        // On the planet's ground (its blocks not along the world's axes, so their world-aligned boxes swell), the spinning wheel 3 m
        // away stands behind the corner of a workbench on its left: its treadle, looked at past that corner and Use held, is trodden.
        [Fact]
        public void ATreadleBehindABlocksCornerIsTroddenByAHeldUse()
        {
            using var run = GameRun.Start(new[] { "CraftingStation.xml" }, "-quicklaunch");
            run.Frames(3);
            var wheel = InSight("SpinningWheel", @"Models\SpinningWheel.mwm", "generic_treadle", 2, 3, 0.35f);
            var at = wheel.WorldMatrix;
            var eye = MyCameraHeadHelper.GetHeadMatrix(MySession.Static.LocalCharacter).Translation;
            MyModels.GetModel(@"Models\Workbench.mwm").BoundingBox = new BoundingBox(new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 1, 0.5f));
            GameRun.Spawn("Workbench").PositionComp.SetWorldMatrix(MatrixD.CreateWorld((eye + at.Translation) / 2 - at.Up * 0.5 + at.Right * 0.75, at.Forward, at.Up));
            run.Frames(1);

            // Held for 300 ms with frames at the game's pace: unpaced, a fast run's frames pass the 10 s burst and the
            // next use lands it in a later burst's wind-down.
            MyInput.Static.SetKey(MyKeys.E, true);
            for (var held = System.Diagnostics.Stopwatch.StartNew(); held.ElapsedMilliseconds < 300;)
            {
                run.Frames(1);
                System.Threading.Thread.Sleep(Sandbox.MySandboxGame.FrameTime);
            }
            MyInput.Static.SetKey(MyKeys.E, false);
            run.Frames(1);
            Assert.Equal(1, wheel.Components.Get<MyUsePowerProviderComponent>().PowerEfficiency);
        }
    }
}
