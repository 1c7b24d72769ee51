using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.Entities.Components.Grid;
using Medieval.GameSystems.Building;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Definitions.Inventory;
using Medieval.GameSystems.Tools;
using Medieval.Entities.Components.Mechanical;
using Medieval.MechanicalPower;
using Sandbox.Game.Players;
using Sandbox.Entities.Components;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.Inventory;
using VRage.Components.Entity.CubeGrid;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRageMath;
using VRage.ObjectBuilders.Inventory;
using Sandbox.Graphics.GUI;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.Input.Devices.Mouse;
using Xunit;

namespace Medieval.Game.Tests
{
    public class ToolsTests
    {
        // The player turns the (controlled) character to the point and pitches its head to look at it.
        internal static void LookAt(MyEntity character, Vector3D point)
        {
            var at = character.PositionComp.WorldMatrix;
            var look = Vector3D.Normalize(point - Sandbox.Engine.Utils.MyCameraHeadHelper.GetHeadMatrix(character).Translation);
            Turn(character, Math.Atan2(Vector3D.Dot(look, at.Right), Vector3D.Dot(look, at.Forward)), Math.Asin(Vector3D.Dot(look, at.Up)));
        }

        // The player turns the character by the yaw (right) and its head to the pitch (up): the mouse moves by what is needed, at
        // the game's 0.0025 radians per unit of the rotation indicator times the sensitivity, and a frame runs.
        internal static void Turn(MyEntity character, double yaw, double pitch)
        {
            pitch -= character.Components.Get<MyCharacterMovementComponent>().HeadPitch;
            var units = 0.0025 * MyInput.Static.GetMouseSensitivity();
            MyInput.Static.MousePosition += new Vector2((float)(yaw / units) * (MyInput.Static.GetMouseXInversion() ? -1 : 1), (float)(-pitch / units) * (MyInput.Static.GetMouseYInversion() ? -1 : 1));
            Sandbox.MySandboxGame.Static.Update(Sandbox.MySandboxGame.FrameTime);
        }

        // The character walks toward the point, the forward key (W) held until it is in reach, then looks at it.
        internal static void WalkUpTo(GameRun run, MyEntity character, Vector3D point)
        {
            MyInput.Static.SetKey(MyKeys.W, true);
            for (var i = 0; i < 600 && Vector3D.Distance(character.PositionComp.GetPosition(), point) > 2; i++)
                run.Frames(1);
            MyInput.Static.SetKey(MyKeys.W, false);
            run.Frames(1);
            LookAt(character, point);
            run.Frames(1);
        }

        private static MyDefinitionId Timber => new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Timber");

        // As a player picks a block: the search key's handbook finds it by name, its right click puts it on the toolbar, and
        // the slot's key (1) selects it: the grid placer's ghost follows the camera, looking down at the ground where the block goes (its building distance, 10 m, away).
        internal static void SelectBlock(GameRun run, string name, MyKeys slot = MyKeys.D1)
        {
            var character = Sandbox.Game.World.MySession.Static.LocalCharacter;
            LookAt(character, character.PositionComp.GetPosition() + character.WorldMatrix.Forward * 9.8);
            Gui.InGameScreensTests.Tap(run, MyKeys.G);
            var handbook = MyScreenManager.GetFirstScreenOfType<Medieval.GUI.Ingame.Common.MyHandbookScreen>();
            var search = Gui.InGameScreensTests.Descendants(handbook).OfType<Medieval.GUI.Controls.MySearchBox>().Single().TextBox;
            Gui.InGameScreensTests.Click(search, new Vector2(0.1f, 0.5f)); // its left, away from the clear button
            Gui.InGameScreensTests.Type(run, new string('\b', search.Text.Length) + name);
            Gui.InGameScreensTests.ClickSlot(Gui.InGameScreensTests.Descendants(handbook).OfType<Sandbox.Gui.Controls.MyGrid>().First(g => g.TryGetItemAt(0)?.UserData is VRage.Definitions.Block.MyBlockDefinition or VRage.Definitions.Block.MyBlockVariantsDefinition),
                0, MyMouseButtons.Right);
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape); // G would go into the search box
            Gui.InGameScreensTests.Tap(run, slot);
        }

        // A block picked as a player picks it (on the toolbar's first slot, or the slot given) and placed by a click where the character looks down ahead.
        internal static MyGridDataComponent PlaceFromToolbar(GameRun run, string name, MyKeys slot = MyKeys.D1)
        {
            SelectBlock(run, name, slot);
            run.Frames(2);
            return ClickPlace(run);
        }

        // As a player takes up an item (given to the character here): the inventory key (I) opens the inventory, the item right-clicked
        // there goes on the toolbar's next free slot, the key closes the screen again and that slot's key, returned, takes the item up
        // (tapped again, or another slot's key, puts it away).
        internal static MyKeys TakeUp(GameRun run, MyDefinitionId id)
        {
            var inventory = Sandbox.Game.World.MySession.Static.LocalCharacter.GetInventory();
            inventory.AddItems(id, 1);
            Gui.InGameScreensTests.Tap(run, MyKeys.I);
            var screen = MyScreenManager.GetFirstScreenOfType<Medieval.GUI.Ingame.Inventory.MyInventoryScreen>();
            Gui.InGameScreensTests.ClickSlot(Gui.InGameScreensTests.Descendants(screen).OfType<Medieval.GUI.Ingame.Inventory.MyInventoryControl>().Single(c => c.Inventory == inventory).InventoryGrid,
                inventory.Items.ToList().FindIndex(i => i.DefinitionId == id), MyMouseButtons.Right);
            Gui.InGameScreensTests.Tap(run, MyKeys.I);
            var toolbar = Sandbox.Game.Screens.Helpers.MyLocalToolbar.Current;
            var slot = Enumerable.Range(0, Sandbox.Game.Screens.Helpers.MyToolbar.SlotCount).Single(s => toolbar.GetSlotItem(s) is Sandbox.Game.Screens.Helpers.MyToolbarItemDefinition item && item.DefinitionId == id);
            var key = (MyKeys)Enum.Parse(typeof(MyKeys), "D" + (slot + 1));
            Gui.InGameScreensTests.Tap(run, key);
            return key;
        }

        internal static MyKeys TakeUp(GameRun run, string handItem) => TakeUp(run, new MyDefinitionId(typeof(MyObjectBuilder_HandItem), handItem));

        // A mouse button clicked as a player clicks it: pressed for a frame, let go the next.
        internal static void Click(GameRun run, MyMouseButtons button = MyMouseButtons.Left)
        {
            MyInput.Static.SetMouseButton(button, true);
            run.Frames(1);
            MyInput.Static.SetMouseButton(button, false);
            run.Frames(1);
        }

        // The primary button, clicked; the grid (not the placer's ghost) that got a block, if any.
        internal static MyGridDataComponent ClickPlace(GameRun run)
        {
            IEnumerable<MyGridDataComponent> Grids() => Sandbox.Game.World.MySession.Static.Scene.Entities.Where(e => !e.HasTag(VRage.Definitions.Grid.MyGridFamilyDefinition.GhostGridTag))
                .Select(e => e.Components.Get<MyGridDataComponent>()).Where(g => g != null);
            var before = Grids().ToDictionary(g => g, g => g.BlockCount);
            Click(run);
            return Grids().FirstOrDefault(g => !before.TryGetValue(g, out var count) || g.BlockCount > count);
        }

        [Fact]
        public void AHammerBuildsUpABlockPlacedFromTheToolbarAndTakesItDown()
        {
            using var run = GameRun.Start(new[] { "Tools.xml", "Building.xml" }, "-quicklaunch");
            run.Frames(2);
            var worker = Sandbox.Game.World.MySession.Static.LocalCharacter;
            worker.GetInventory().AddItems(Timber, 3);

            SelectBlock(run, "timber frame");
            var placer = Sandbox.Game.World.MySession.Static.Components.Get<MyGridPlacer>();
            Assert.True(placer.IsActive);
            run.Frames(2);
            var grid = ClickPlace(run);
            var block = grid.GetFirstBlock();
            // It rests on the ground where the character looks (sunk no more than its grid allows).
            var center = grid.GetBlockWorldMatrix(block).Translation;
            var planet = Sandbox.Game.Entities.MyGamePruningStructureSandbox.GetClosestPlanet(center);
            Assert.InRange(Vector3D.Distance(center, planet.WorldMatrix.Translation) - planet.AverageRadius, 1.05, 1.25);
            Assert.True(Vector3D.Dot(center - worker.PositionComp.GetPosition(), worker.WorldMatrix.Forward) > 5);
            // The hammer, put on the toolbar's next slot from the inventory, is taken up by its key instead.
            TakeUp(run, "Hammer");
            Assert.False(placer.IsActive);
            WalkUpTo(run, worker, center);

            var state = grid.Entity.Get<MyGridBuildingComponent>().GetBlockState(block.Id);
            Assert.Equal(2, worker.GetInventory().GetItemAmount(Timber));
            var integrity = state.BuildIntegrity;
            Assert.False(state.IsFullyBuilt);

            Assert.NotNull(worker.Components.Get<MyCharacterHandItemsComponent>().GetBehavior<MyBuilderToolBehavior>());
            Click(run);
            Assert.True(state.BuildIntegrity > integrity);
            Assert.Equal(2, worker.GetInventory().GetItemAmount(Timber));
            Click(run);
            var left = worker.GetInventory().GetItemAmount(Timber);
            var gridEntity = grid.Entity;
            Assert.True(left < 2);

            for (var i = 0; i < 100 && grid.BlockCount > 0; i++)
                Click(run, MyMouseButtons.Right);
            Assert.Equal(0, grid.BlockCount);
            Assert.True(gridEntity.Closed);
            Assert.True(worker.GetInventory().GetItemAmount(Timber) > left);
        }

        // Aimed at a placed block (the ghost's ray meets it), the next block goes against the face looked at and joins its grid;
        // an admin's secondary button takes the block looked at away.
        [Fact]
        public void ABlockPlacedAgainstAPlacedBlockJoinsItsGridAndAnAdminRemovesIt()
        {
            // The block's model (no art here) fills its cell.
            VRage.Game.Models.MyModels.GetModel(@"Models\TimberFrame.mwm").BoundingBox = new BoundingBox(new Vector3(-1.25f), new Vector3(1.25f));
            using var run = GameRun.Start(new[] { "Building.xml" }, "-quicklaunch");
            run.Frames(2);
            var worker = Sandbox.Game.World.MySession.Static.LocalCharacter;
            worker.GetInventory().AddItems(Timber, 6);
            SelectBlock(run, "timber frame");
            run.Frames(2);
            var grid = ClickPlace(run);
            Assert.True(grid.Entity.Physics.IsStatic);

            run.Frames(2);
            Assert.Same(grid, ClickPlace(run));
            Assert.Equal(2, grid.BlockCount);
            var cells = grid.Blocks.Select(b => grid.GetBlockWorldMatrix(b).Translation).ToArray();
            Assert.Equal(2.5, Vector3D.Distance(cells[0], cells[1]), 3);
            Assert.True(Vector3D.Distance(cells[1], worker.PositionComp.GetPosition()) < Vector3D.Distance(cells[0], worker.PositionComp.GetPosition()));
            Assert.Equal(4, worker.GetInventory().GetItemAmount(Timber));


            // The secondary button takes the block looked at away, for an admin only.
            var near = grid.Blocks.Last();
            foreach (var admin in new[] { false, true })
            {
                if (admin)
                    Gui.InGameScreensTests.ToggleAdminMode(run);
                MyInput.Static.SetMouseButton(MyMouseButtons.Right, true);
                run.Frames(1);
                MyInput.Static.SetMouseButton(MyMouseButtons.Right, false);
                run.Frames(1);
                Assert.Equal(admin ? 1 : 2, grid.BlockCount);
            }
            Assert.DoesNotContain(near, grid.Blocks);
        }

        // Looking down at the ground near by (the ghost's point at the building distance along the view is under the ground), the
        // block is placed resting on the ground, not sunk into it, in a (shipped) large grid that the planet's area counts.
        [Fact]
        public void ABlockAimedAtTheGroundNearByRestsOnIt()
        {
            using var run = GameRun.Start(new[] { "Building.xml" }, "-quicklaunch");
            run.Frames(2);
            var worker = Sandbox.Game.World.MySession.Static.LocalCharacter;
            worker.GetInventory().AddItems(Timber, 3);
            SelectBlock(run, "timber frame");
            LookAt(worker, worker.PositionComp.GetPosition() + worker.WorldMatrix.Forward * 5);
            run.Frames(2);
            var grid = ClickPlace(run);
            var center = grid.GetBlockWorldMatrix(grid.GetFirstBlock()).Translation;
            var planet = Sandbox.Game.Entities.MyGamePruningStructureSandbox.GetClosestPlanet(center);
            Assert.InRange(Vector3D.Distance(center, planet.WorldMatrix.Translation) - planet.AverageRadius, 1.05, 1.25);

            Assert.Equal("LargeGrid", grid.Entity.Definition.Id.SubtypeName);
            run.Frames(15);
            var area = planet.Components.Get<MyPlanetAreasComponent>().GetArea(center - planet.WorldMatrix.Translation);
            Assert.Contains(grid, planet.Components.Get<Medieval.Entities.Components.Planet.MyPlanetAreaContentsComponent>().GetAreaContents(area).LargeGrids);
        }

        // Two claim blocks placed on the ground a cell apart (the second snapped to the first one's cells) stand in two grids; a third
        // placed between them joins them into one grid, where each block keeps its state and its entity.
        [Fact]
        public void ABlockPlacedBetweenTwoGridsJoinsThemKeepingEachBlockWhole()
        {
            using var run = GameRun.Start(new[] { "Building.xml", "Claims.xml" }, "-quicklaunch");
            run.Frames(2);
            var worker = Sandbox.Game.World.MySession.Static.LocalCharacter;
            worker.GetInventory().AddItems(Timber, 3);
            var at = worker.PositionComp.WorldMatrix;
            SelectBlock(run, "claim block");
            run.Frames(2);
            var first = ClickPlace(run);
            LookAt(worker, at.Translation + at.Forward * 9.8 + at.Right * 5);
            run.Frames(2);
            var second = ClickPlace(run);
            Assert.NotSame(first, second);
            var entities = new[] { first, second }.Select(g => g.Entity.Get<MyGridHierarchyComponent>().GetBlockEntity(g.GetFirstBlock().Id)).ToList();

            LookAt(worker, at.Translation + at.Forward * 9.8 + at.Right * 2.5);
            run.Frames(2);
            var grid = ClickPlace(run);
            Assert.Equal(3, grid.BlockCount);
            Assert.Single(Sandbox.Game.World.MySession.Static.Scene.Entities, e => e.Components.Get<MyGridDataComponent>() != null && !e.HasTag(VRage.Definitions.Grid.MyGridFamilyDefinition.GhostGridTag));
            foreach (var block in grid.Blocks)
            {
                Assert.NotNull(grid.Entity.Get<MyGridBuildingComponent>().GetBlockState(block.Id));
                var entity = grid.Entity.Get<MyGridHierarchyComponent>().GetBlockEntity(block.Id);
                Assert.False(entity.MarkedForClose);
                Assert.Same(grid, entity.Get<VRage.Components.Block.MyBlockComponent>().GridData);
                entities.Remove(entity);
            }
            Assert.Empty(entities);
        }

        // While a block is placed, a rotate key tapped (Home) turns it a quarter turn, and the other of its pair (End) turns it back:
        // the block placed after Home stands turned 90° from the first, the one after End as the first.
        [Fact]
        public void ARotateKeyTurnsTheBlockBeingPlacedAQuarterTurn()
        {
            using var run = GameRun.Start(new[] { "Building.xml" }, "-quicklaunch");
            run.Frames(2);
            var worker = Sandbox.Game.World.MySession.Static.LocalCharacter;
            worker.GetInventory().AddItems(Timber, 6);
            var at = worker.PositionComp.WorldMatrix;
            SelectBlock(run, "timber frame");
            run.Frames(2);
            var first = ClickPlace(run);
            Gui.InGameScreensTests.Tap(run, MyKeys.Home);
            run.Frames(10);
            LookAt(worker, at.Translation + at.Forward * 9.8 + at.Right * 5);
            run.Frames(2);
            var second = ClickPlace(run);
            Gui.InGameScreensTests.Tap(run, MyKeys.End);
            run.Frames(10);
            LookAt(worker, at.Translation + at.Forward * 9.8 - at.Right * 5);
            run.Frames(2);
            var third = ClickPlace(run);
            // The trace of the turn between two blocks: 1 + 2 cos of its angle.
            double Trace(MyGridDataComponent from, MyGridDataComponent to)
            {
                var a = from.GetBlockWorldMatrix(from.GetFirstBlock());
                var b = to.GetBlockWorldMatrix(to.GetFirstBlock());
                return Vector3D.Dot(a.Right, b.Right) + Vector3D.Dot(a.Up, b.Up) + Vector3D.Dot(a.Forward, b.Forward);
            }
            Assert.Equal(1, Trace(first, second), 2);
            Assert.Equal(3, Trace(first, third), 2);
        }

        // A ghost that overlaps another entity (a crate put where it is) is refused; the crate gone, the block is placed. A block
        // placed in the air ahead rests on nothing: looked at, the ghost stands in its cell and is refused, taking no timber.
        [Fact]
        public void ABlockAimedWhereACrateLiesIsNotPlaced()
        {
            using var run = GameRun.Start(new[] { "Building.xml", "Crate.xml" }, "-quicklaunch");
            run.Frames(2);
            var worker = Sandbox.Game.World.MySession.Static.LocalCharacter;
            worker.GetInventory().AddItems(Timber, 3);
            SelectBlock(run, "timber frame");
            run.Frames(2);
            var scene = Sandbox.Game.World.MySession.Static.Scene;
            var ghost = scene.Entities.Single(e => e.HasTag(VRage.Definitions.Grid.MyGridFamilyDefinition.GhostGridTag)).Components.Get<MyGridDataComponent>();
            var crate = scene.CreateEntity(new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), "Crate"));
            crate.PositionComp.SetWorldMatrix(MatrixD.CreateWorld(ghost.WorldBoundingBox.Center, worker.WorldMatrix.Forward, worker.WorldMatrix.Up));
            scene.ActivateEntity(crate);
            run.Frames(2);
            Assert.Null(ClickPlace(run));

            crate.Close();
            run.Frames(2);
            Assert.NotNull(ClickPlace(run));

            var head = Sandbox.Engine.Utils.MyCameraHeadHelper.GetHeadMatrix(worker).Translation;
            LookAt(worker, head + worker.WorldMatrix.Forward * 10 + worker.WorldMatrix.Up * 4);
            run.Frames(2);
            var air = ClickPlace(run);
            LookAt(worker, air.GetBlockWorldMatrix(air.GetFirstBlock()).Translation);
            run.Frames(2);
            Assert.Null(ClickPlace(run));
            Assert.Equal(1, worker.GetInventory().GetItemAmount(Timber));
        }

        [Fact]
        public void WithoutTheBlocksComponentsNothingIsPlacedOrBuiltPastWhatWasGiven()
        {
            using var run = GameRun.Start(new[] { "Tools.xml", "Building.xml" }, "-quicklaunch");
            run.Frames(2);
            var worker = Sandbox.Game.World.MySession.Static.LocalCharacter;
            SelectBlock(run, "timber frame");
            run.Frames(2);
            Assert.Null(ClickPlace(run));

            worker.GetInventory().AddItems(Timber, 1);
            run.Frames(2);
            var grid = ClickPlace(run);
            var state = grid.Entity.Get<MyGridBuildingComponent>().GetBlockState(grid.GetFirstBlock().Id);
            TakeUp(run, "Hammer");
            WalkUpTo(run, worker, grid.GetBlockWorldMatrix(grid.GetFirstBlock()).Translation);
            for (var i = 0; i < 10; i++)
                Click(run);
            Assert.True(state.BuildIntegrity < state.MaxIntegrity / 3);
        }

        // A windmill placed (by an admin, whole) on the ground ahead on the left, a second on top of it and a grindstone against the
        // second's right face, where their axles meet: the higher windmill gives more power and powers the grindstone.
        [Fact]
        public void AWindmillPowersTheMachineOnItsAxleAndGivesMorePowerHigherUp()
        {
            // The blocks' models (no art here) fill their cells and have their axle dummies on their right and left faces.
            foreach (var (model, axle) in new[] { (@"Models\Windmill.mwm", 1.25f), (@"Models\Grindstone.mwm", -1.25f) })
            {
                VRage.Game.Models.MyModels.GetModel(model).BoundingBox = new BoundingBox(new Vector3(-1.25f), new Vector3(1.25f));
                VRage.Game.Models.MyModels.GetModel(model).Dummies["axle"] = new VRageRender.Import.MyModelDummy { Name = "axle", Matrix = Matrix.CreateTranslation(axle, 0, 0) };
            }
            using var run = GameRun.Start(new[] { "Building.xml", "Power.xml" }, "-quicklaunch");
            run.Frames(2);
            Gui.InGameScreensTests.ToggleAdminMode(run);
            var worker = Sandbox.Game.World.MySession.Static.LocalCharacter;
            worker.GetInventory().AddItems(Timber, 3);
            var at = worker.PositionComp.WorldMatrix;
            MyGridDataComponent mill = null;
            T Placed<T>(Vector3D target) where T : VRage.Game.Components.MyEntityComponent
            {
                LookAt(worker, target);
                run.Frames(2);
                mill = ClickPlace(run);
                return mill.Entity.Get<MyGridHierarchyComponent>().GetBlockEntity(mill.Blocks.Last().Id).Get<T>();
            }

            SelectBlock(run, "windmill");
            var low = Placed<MyBlockWindmillComponent>(at.Translation + at.Forward * 8.5 + at.Left * 4.5);
            var above = low.Entity.WorldMatrix.Translation + at.Up * 2.5; // its cell above, aimed in the air (its top is above the eyes)
            var high = Placed<MyBlockWindmillComponent>(above);
            SelectBlock(run, "grindstone", MyKeys.D2);
            var grindstone = Placed<MyMechanicalSinkComponent>(above + at.Right * 1);
            Assert.Equal(3, mill.BlockCount);
            run.Frames(30);

            Assert.True(grindstone.IsPowered);
            Assert.True(high.Power > low.Power);
            Assert.True(low.Power > 0);
        }

        // A source whose data names no rotation (a waterwheel) and a grindstone against its right face, where their axles meet: the
        // power group is worked out (the game goes on) and the grindstone is powered.
        [Fact]
        public void ASourceWithNoRotationInItsDataPowersTheMachineOnItsAxle()
        {
            foreach (var (model, axle) in new[] { (@"Models\Windmill.mwm", 1.25f), (@"Models\Grindstone.mwm", -1.25f) })
            {
                VRage.Game.Models.MyModels.GetModel(model).BoundingBox = new BoundingBox(new Vector3(-1.25f), new Vector3(1.25f));
                VRage.Game.Models.MyModels.GetModel(model).Dummies["axle"] = new VRageRender.Import.MyModelDummy { Name = "axle", Matrix = Matrix.CreateTranslation(axle, 0, 0) };
            }
            using var run = GameRun.Start(new[] { "Building.xml", "Power.xml", "Waterwheel.xml" }, "-quicklaunch");
            run.Frames(2);
            Gui.InGameScreensTests.ToggleAdminMode(run);
            var worker = Sandbox.Game.World.MySession.Static.LocalCharacter;
            worker.GetInventory().AddItems(Timber, 2);
            var at = worker.PositionComp.WorldMatrix;
            SelectBlock(run, "waterwheel");
            LookAt(worker, at.Translation + at.Forward * 8.5 + at.Left * 4.5);
            run.Frames(2);
            var grid = ClickPlace(run);
            var wheel = grid.Entity.Get<MyGridHierarchyComponent>().GetBlockEntity(grid.Blocks.Last().Id).Get<MyBlockWindmillComponent>();
            SelectBlock(run, "grindstone", MyKeys.D2);
            LookAt(worker, wheel.Entity.WorldMatrix.Translation + at.Right * 1);
            run.Frames(2);
            grid = ClickPlace(run);
            var grindstone = grid.Entity.Get<MyGridHierarchyComponent>().GetBlockEntity(grid.Blocks.Last().Id).Get<MyMechanicalSinkComponent>();
            Assert.Equal(2, grid.BlockCount);
            run.Frames(30);

            Assert.True(grindstone.IsPowered);
        }

        // A crank placed from the toolbar makes its wheel, a block on a small grid of its own, on its model's wheel dummy (1.4 m to its
        // right) and joins it to the crank by a hinge: measured at their dummies the two are joined, and past the hinge's pull time the wheel stays.
        [Fact]
        public void ACrankWheelStaysJoinedToItsCrank()
        {
            VRage.Game.Models.MyModels.GetModel(@"Models\Crank.mwm").BoundingBox = new BoundingBox(new Vector3(-1.25f), new Vector3(1.25f));
            VRage.Game.Models.MyModels.GetModel(@"Models\Crank.mwm").Dummies["wheel"] = new VRageRender.Import.MyModelDummy { Name = "wheel", Matrix = Matrix.CreateTranslation(1.4f, 0, 0) };
            using var run = GameRun.Start(new[] { "Building.xml", "Crank.xml" }, "-quicklaunch");
            run.Frames(2);
            Sandbox.Game.World.MySession.Static.LocalCharacter.GetInventory().AddItems(Timber, 1);
            PlaceFromToolbar(run, "crank");
            MyGridDataComponent Wheel() => Sandbox.Game.World.MySession.Static.Scene.Entities.Select(e => e.Components.Get<MyGridDataComponent>())
                .SingleOrDefault(g => g != null && g.BlockCount == 1 && g.GetFirstBlock().Definition.Id.SubtypeName == "CrankWheel");
            Assert.NotNull(Wheel());
            run.Frames(5 * 60);
            Assert.NotNull(Wheel());
        }

        // Two posts placed from the toolbar, ahead and to the right; the character walks up to each with the rope tool (two ropes) and ties them with one.
        [Fact]
        public void ARopeToolTiesTwoPosts()
        {
            using var run = GameRun.Start(new[] { "Building.xml", "Rope.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = Sandbox.Game.World.MySession.Static.LocalCharacter;
            character.GetInventory().AddItems(Timber, 2);
            var at = character.PositionComp.WorldMatrix;
            var first = PlaceFromToolbar(run, "post");
            LookAt(character, at.Translation + at.Right * 9.8);
            run.Frames(2);
            var second = ClickPlace(run);
            var rope = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Rope");
            character.GetInventory().AddItems(rope, 1);
            TakeUp(run, "Rope");

            foreach (var post in new[] { first, second })
            {
                var center = post.GetBlockWorldMatrix(post.GetFirstBlock()).Translation;
                LookAt(character, center);
                WalkUpTo(run, character, center);
                Click(run);
            }

            MyMechanicalRopeAttachmentComponent Attachment(MyGridDataComponent post) => post.Entity.Get<MyGridHierarchyComponent>().GetBlockEntity(post.GetFirstBlock().Id).Get<MyMechanicalRopeAttachmentComponent>();
            Assert.True(Attachment(first).IsAttachedTo(Attachment(second)));
            Assert.False(Attachment(first).CanConnectRope());
            Assert.Equal(1, character.GetInventory().GetItemAmount(rope)); // one of the two ropes tied
        }

        [Fact]
        public void ABowFiresAnArrowThatHitsABlock()
        {
            using var run = GameRun.Start(new[] { "Building.xml", "Bow.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = Sandbox.Game.World.MySession.Static.LocalCharacter;
            character.GetInventory().AddItems(Timber, 3);
            character.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_ProjectileItem), "Arrow"), 2);
            var grid = PlaceFromToolbar(run, "timber frame");
            var hits = new List<VRage.Components.Interfaces.MyDamageInformation>();
            grid.Entity.Get<MyGridDestructionComponent>().DamageTaken += hits.Add;

            TakeUp(run, "Bow");
            LookAt(character, grid.GetBlockWorldMatrix(grid.GetFirstBlock()).Translation);
            run.Frames(60);
            Click(run);
            run.Frames(60);

            Assert.Equal(1, character.GetInventory().GetItemAmount(new MyDefinitionId(typeof(MyObjectBuilder_ProjectileItem), "Arrow")));
            var hit = Assert.Single(hits);
            Assert.True(hit.Amount > 0);
        }

        [Fact]
        public void EquippingAnItemFromTheToolbarMakesItsBehaviourAndUnequippingRemovesIt()
        {
            using var run = GameRun.Start(new[] { "Tools.xml" }, "-quicklaunch");
            run.Frames(2);
            var worker = Sandbox.Game.World.MySession.Static.LocalCharacter;
            var handItems = worker.Components.Get<MyCharacterHandItemsComponent>();

            var key = TakeUp(run, "Hammer");
            var hammer = (MyHandItem)worker.GetInventory().FindItem(new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Hammer"));
            var behavior = handItems.GetBehavior<MyBuilderToolBehavior>();
            Assert.True(behavior.IsActive);
            Assert.Same(hammer, handItems.MainHand);
            Assert.True(worker.Components.Get<MyEntityEquipmentComponent>().IsEquipped(hammer));

            Gui.InGameScreensTests.Tap(run, key);
            Assert.Null(handItems.GetBehavior<MyBuilderToolBehavior>());
            Assert.False(behavior.IsActive);
        }

        // Worn tools (tests/Data/Wear.xml). A seed bag of 6, taken up, sows on the soil where the character looks, turned a sixth of a
        // round each time: it is there after five sowings and gone after the sixth.
        [Fact]
        public void ASeedBagOfSixSowsSixTimesAndIsGone()
        {
            using var run = GameRun.Start(new[] { "SeedBag.xml", "Wear.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = Sandbox.Game.World.MySession.Static.LocalCharacter;
            var bag = new MyDefinitionId(typeof(MyObjectBuilder_SeedBagHandItem), "SixSeeds");
            TakeUp(run, bag);
            for (var i = 0; i < 6; i++)
            {
                Assert.NotNull(character.GetInventory().FindItem(bag));
                Turn(character, Math.PI / 3, -MathHelper.PiOver4);
                run.Frames(1);
                Click(run);
            }
            Assert.Null(character.GetInventory().FindItem(bag));
        }

        // A hoe of durability 2 plows twice: worn to 0, it leaves the hand and the inventory, and its broken hoe is in the inventory.
        [Fact]
        public void AToolWornOutLeavesTheHandForItsBrokenItem()
        {
            using var run = GameRun.Start(new[] { "Plow.xml", "Wear.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = Sandbox.Game.World.MySession.Static.LocalCharacter;
            var hoe = new MyDefinitionId(typeof(MyObjectBuilder_DurableItem), "Hoe");
            TakeUp(run, hoe);
            for (var i = 0; i < 2; i++)
            {
                Turn(character, Math.PI / 3, -MathHelper.PiOver4);
                run.Frames(1);
                Click(run);
            }
            Assert.Null(character.GetInventory().FindItem(hoe));
            Assert.Equal(1, character.GetInventory().GetItemAmount(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "BrokenHoe")));
            Assert.Null(character.Components.Get<MyCharacterHandItemsComponent>().MainHand);
            Assert.Empty(character.Components.Get<MyEntityEquipmentComponent>().EquippedItems);
        }

        // A torch of 3 taken up burns a tick a second: after 2.5 s it is still held, after 3.5 s it is gone from the inventory and the hand.
        [Fact]
        public void ATorchBurnsForItsDurabilityThenLeavesTheInventoryAndTheHand()
        {
            using var run = GameRun.Start(new[] { "Wear.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = Sandbox.Game.World.MySession.Static.LocalCharacter;
            var handItems = character.Components.Get<MyCharacterHandItemsComponent>();
            var torch = new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Torch");
            TakeUp(run, torch);
            run.Frames(150);
            Assert.NotNull(character.GetInventory().FindItem(torch));
            Assert.NotNull(handItems.GetBehavior<Medieval.Entities.Components.MyTimedDurabilityBehavior>());
            run.Frames(60);
            Assert.Null(character.GetInventory().FindItem(torch));
            Assert.Null(handItems.MainHand);
            Assert.Null(handItems.GetBehavior<Medieval.Entities.Components.MyTimedDurabilityBehavior>());
        }
    }
}
