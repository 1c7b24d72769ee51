using System.Collections.Generic;
using System.IO;
using System.Linq;
using Medieval.GUI.MainMenu;
using Medieval.ObjectBuilders;
using Sandbox.Game.Entities;
using Sandbox.Game.GUI;
using Sandbox.Game.GUI.Dialogs;
using Sandbox.Game.Screens;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Game;
using VRage.ObjectBuilders.Inventory;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.Components.Entity.CubeGrid;
using VRage.Game.Entity;
using VRage.Game.Models;
using Medieval.GUI.Ingame.Inventory;
using Sandbox.Gui.Controls;
using VRageMath;
using VRageRender.Import;
using Sandbox.Game.Entities.Character;
using VRage.Input.Devices.Mouse;
using Medieval.Entities.Components.Grid;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Definitions.Inventory;
using Medieval.WorldEnvironment.Modules;
using Sandbox.Game.Entities.Planet;
using VRage.Utils;
using VRage.Logging;
using Medieval.GameSystems.Building;
using Sandbox.Entities.Components;
using Medieval.Entities.Components.Trees;
using Medieval.Entities.Components.Mechanical;
using VRage.Models;
using Xunit;

namespace Medieval.Game.Tests
{
    public class SaveLoadTests
    {
        private static void Tap(GameRun run, MyKeys key)
        {
            MyInput.Static.SetKey(key, true);
            run.Frames(1);
            MyInput.Static.SetKey(key, false);
            run.Frames(1);
        }

        // The in-game menu (Escape) and one of its buttons pressed.
        internal static void PressMenuButton(GameRun run, VRage.Utils.MyStringId text)
        {
            if (MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>() == null)
                Tap(run, MyKeys.Escape);
            Gui.InGameScreensTests.AnswerStartQuestions();
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>(), MyTexts.GetString(text));
        }

        internal static System.Collections.Generic.IEnumerable<MyGuiControlBase> Descendants(IMyGuiControlsParent parent) =>
            parent.Controls.SelectMany(c => new[] { c }.Concat(c is IMyGuiControlsParent p ? Descendants(p) : Enumerable.Empty<MyGuiControlBase>()));

        // The Save As dialog's name (the world's, in its focused box) erased and the new one typed; Enter answers.
        internal static void SaveAs(GameRun run, string name)
        {
            var dialog = MyScreenManager.GetFirstScreenOfType<MyTextInputDialog>();
            Gui.InGameScreensTests.Type(run, new string('\b', dialog.Controls.OfType<MyGuiControlTextbox>().Single().Text.Length) + name);
            Tap(run, MyKeys.Enter);
        }

        [Fact]
        public void WorldSavedFromTheInGameMenuLoadsBackFromLoadWorld()
        {
            using var run = GameRun.Start(new[] { "CraftingStation.xml" }, "-quicklaunch");
            var log = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Log");
            MySession.Static.LocalCharacter.GetInventory().AddItems(log, 3);
            var characterId = MySession.Static.LocalCharacter.EntityId;
            run.Frames(30);
            // A world setting changed as a player: the admin menu's Sun page (admin mode ticked), its sun rotation unticked.
            TimeOfDayTests.OpenSunPage(run);
            Tap(run, MyKeys.Escape);
            Assert.False(MySession.Static.Settings.EnableSunRotation);
            var played = MySession.Static.ElapsedGameTime;

            PressMenuButton(run, MyCommonTexts.ScreenMenuButtonSave);
            Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.Yes));
            var first = MySession.Static.CurrentPath;
            Assert.True(File.Exists(Path.Combine(first, "Sandbox.sbc")));

            PressMenuButton(run, MyCommonTexts.LoadScreenButtonSaveAs);
            SaveAs(run, "abc");
            var refused = ((MyMessageBox)MyScreenManager.GetScreenWithFocus());
            Assert.Equal(MyTexts.GetString(MyCommonTexts.ErrorNameTooShort), refused.Text);
            Gui.InGameScreensTests.Press(refused, MyTexts.GetString(MyCommonTexts.Ok));
            Assert.False(Directory.Exists(Path.Combine(run.UserDataPath, "Saves", "abc")));
            PressMenuButton(run, MyCommonTexts.LoadScreenButtonSaveAs);
            SaveAs(run, "Second world");
            Assert.True(File.Exists(Path.Combine(run.UserDataPath, "Saves", "Second world", "Sandbox.sbc")));

            PressMenuButton(run, MyCommonTexts.LoadScreenButtonLoad);
            var load = MyScreenManager.GetFirstScreenOfType<MyLoadWorldScreen>();
            var saves = load.Controls.OfType<MyGuiControlListbox>().Single();
            Assert.Equal(2, saves.Items.Count);
            Gui.InGameScreensTests.ClickRow(saves, saves.Items.FindIndex(i => (string)i.UserData == first));
            Gui.InGameScreensTests.Click(load.Controls.OfType<MyGuiControlButton>().Single());

            Assert.True(MySession.Static.Ready);
            Assert.Equal(first, MySession.Static.CurrentPath);
            Assert.False(MySession.Static.Settings.EnableSunRotation);
            // The played time, and the frame of the click on Load since.
            Assert.InRange(MySession.Static.ElapsedGameTime - played, System.TimeSpan.Zero, Sandbox.MySandboxGame.FrameTime);
            run.Frames(3);
            Assert.Equal(characterId, MySession.Static.LocalCharacter.EntityId);
            // The character comes back once: the scene's entity of its id is the player's (no saved copy loaded beside it).
            Assert.True(MySession.Static.Scene.TryGetEntity(MySession.Static.LocalCharacter.Id, out var inScene));
            Assert.Same(MySession.Static.LocalCharacter, inScene);
            Assert.Equal(3, MySession.Static.LocalCharacter.GetInventory().GetItemAmount(log));
            Assert.NotNull(MyGamePruningStructureSandbox.GetClosestPlanet(MySession.Static.LocalCharacter.GetPosition()));
        }

        private static readonly MyDefinitionId Flint = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Flint");

        // A chest placed from the toolbar (Building.xml, ChestBlock.xml) as a player places it; the character walks up to it, opens it
        // with Use (the block put away by its slot's key) and drags 9 flints from its own inventory onto the chest's. The chest's block entity.
        internal static MyEntity PlaceChestWithFlints(GameRun run)
        {
            MyModels.GetModel(@"Models\Chest.mwm").Dummies["inventory"] = new MyModelDummy { Name = "inventory", Matrix = Matrix.Identity };
            var character = MySession.Static.LocalCharacter;
            character.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Timber"), 1);
            character.GetInventory().AddItems(Flint, 9);
            var grid = ToolsTests.PlaceFromToolbar(run, "chest");
            var chest = grid.Entity.Get<MyGridHierarchyComponent>().GetBlockEntity(grid.GetFirstBlock().Id);
            Tap(run, MyKeys.D1);
            ToolsTests.WalkUpTo(run, character, chest.GetPosition());
            Tap(run, MyKeys.E);
            var screen = MyScreenManager.GetFirstScreenOfType<MyInventoryScreen>();
            var controls = Descendants(screen).OfType<MyInventoryControl>().ToArray();
            var mine = controls.Single(c => c.Inventory == character.GetInventory()).InventoryGrid;
            var index = character.GetInventory().Items.ToList().FindIndex(i => i.DefinitionId == Flint);
            Gui.InGameScreensTests.DragSlot(mine, index, controls.Single(c => c.Inventory == chest.GetInventory()).InventoryGrid);
            Tap(run, MyKeys.Escape);
            Assert.Equal(9, chest.GetInventory().GetItemAmount(Flint));
            return chest;
        }

        // The chest (its block entity) is in the world again, where it was, with its 9 flints.
        internal static void AssertChestBack(MyEntity chest, Vector3D place)
        {
            Assert.True(MySession.Static.Scene.TryGetEntity(chest.Id, out var back));
            Assert.Equal(9, back.GetInventory().GetItemAmount(Flint));
            Assert.True(Vector3D.Distance(place, back.GetPosition()) < 0.01);
        }

        // A chest placed with its flints and saved; a flint dropped from the inventory screen, saved right away as a typed name
        // while it falls, and, after a few frames more of its fall, the world left by Exit to main menu (not saved again): the chest
        // and the flint come back on Continue (the typed name's world; the persistence, which takes in moves every 200 ms, closes
        // while they are in the world). Load World lists both names and brings the chest back from the first save too, and the
        // toolbar saved with it: the chest block's key selects it for placing, a shovel's takes the shovel up.
        [Fact]
        public void APlacedChestWithItsFlintsComesBackAfterLeavingTheWorld()
        {
            using var run = GameRun.Start(new[] { "Building.xml", "ChestBlock.xml", "Shovel.xml" }, "-quicklaunch");
            run.Frames(2);
            var chest = PlaceChestWithFlints(run);
            var place = chest.GetPosition();
            var shovel = ToolsTests.TakeUp(run, "Shovel");
            Tap(run, shovel);
            PressMenuButton(run, MyCommonTexts.ScreenMenuButtonSave);
            Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.Yes));
            var saved = MySession.Static.CurrentPath;
            var name = MySession.Static.Name;
            Tap(run, MyKeys.Escape);
            var character = MySession.Static.LocalCharacter;
            character.GetInventory().AddItems(Flint, 1);
            Tap(run, MyKeys.I);
            var mine = Descendants(MyScreenManager.GetFirstScreenOfType<MyInventoryScreen>()).OfType<MyInventoryControl>().Single(c => c.Inventory == character.GetInventory()).InventoryGrid;
            Gui.InGameScreensTests.DragSlot(mine, character.GetInventory().Items.ToList().FindIndex(i => i.DefinitionId == Flint));
            Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.Yes));
            Tap(run, MyKeys.I);
            var flint = MySession.Static.Scene.Entities.OfType<MyFloatingObject>().Single();
            SaveAsAndContinue(run, "Chest world");
            AssertChestBack(chest, place);
            Assert.True(MySession.Static.Scene.TryGetEntity(flint.Id, out MyFloatingObject back));
            Assert.Equal(Flint, back.Item.DefinitionId);

            // Load World's save, double-clicked, loads.
            PressMenuButton(run, MyCommonTexts.LoadScreenButtonLoad);
            var saves = MyScreenManager.GetFirstScreenOfType<MyLoadWorldScreen>().Controls.OfType<MyGuiControlListbox>().Single();
            Assert.Equal(new[] { "Chest world", name }, saves.Items.Select(i => i.Text.ToString()));
            Gui.InGameScreensTests.ClickRow(saves, saves.Items.FindIndex(i => (string)i.UserData == saved), clicks: 2);
            Assert.Equal(saved, MySession.Static.CurrentPath);
            run.Frames(3);
            AssertChestBack(chest, place);
            Tap(run, MyKeys.D1);
            Assert.True(MySession.Static.Components.Get<MyGridPlacer>().IsActive);
            Tap(run, shovel);
            Assert.False(MySession.Static.Components.Get<MyGridPlacer>().IsActive);
            Assert.Equal("Shovel", MySession.Static.LocalCharacter.Get<MyEntityEquipmentComponent>().EquippedItems.Single().DefinitionId.SubtypeName);
        }

        // Saved (Save, Yes) and loaded (Load World, the save's row, Load); then saved as another name and, after Exit to main menu,
        // continued: each time, the check holds in the world loaded.
        // The rope tool in hand, the player walks up to each grid's first block and clicks it, tying them in pairs.
        internal static void TieEach(GameRun run, IEnumerable<MyGridDataComponent> grids)
        {
            var character = MySession.Static.LocalCharacter;
            foreach (var post in grids)
            {
                var center = post.GetBlockWorldMatrix(post.GetFirstBlock()).Translation;
                ToolsTests.LookAt(character, center);
                ToolsTests.WalkUpTo(run, character, center);
                ToolsTests.Click(run);
            }
        }

        internal static void SaveLoadAndContinue(GameRun run, System.Action check)
        {
            PressMenuButton(run, MyCommonTexts.ScreenMenuButtonSave);
            Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.Yes));
            var saved = MySession.Static.CurrentPath;
            PressMenuButton(run, MyCommonTexts.LoadScreenButtonLoad);
            var load = MyScreenManager.GetFirstScreenOfType<MyLoadWorldScreen>();
            var saves = load.Controls.OfType<MyGuiControlListbox>().Single();
            Gui.InGameScreensTests.ClickRow(saves, saves.Items.FindIndex(i => (string)i.UserData == saved));
            Gui.InGameScreensTests.Click(load.Controls.OfType<MyGuiControlButton>().Single());
            run.Frames(3);
            check();
            SaveAsAndContinue(run, "Planet world");
            check();
        }

        // Saved as the typed name (Save As), left by Exit to main menu (not saved again: No) and continued from the main menu: the
        // world of that name is loaded.
        private static void SaveAsAndContinue(GameRun run, string name)
        {
            PressMenuButton(run, MyCommonTexts.LoadScreenButtonSaveAs);
            SaveAs(run, name);
            Tap(run, MyKeys.Escape);
            PressMenuButton(run, MyCommonTexts.ScreenMenuButtonExitToMainMenu);
            Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.No));
            run.Frames(3);
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>(), MyTexts.GetString(MyMedievalTexts.MainMenu_Continue));
            Assert.Equal(Path.Combine(run.UserDataPath, "Saves", name), MySession.Static.CurrentPath);
            run.Frames(3);
        }

        // Four posts placed from the toolbar (ahead, right, behind, left), the first two and the last two tied by the rope tool, and a crank
        // ahead-left with its wheel (a sub-block on a small grid of its own, held by a hinge): saved and loaded back, each pair is tied by
        // one rope as long as before, the crank has one wheel, held by the hinge its attachment shares with the crank, and no error is logged.
        [Fact]
        public void TiedPostsAndACrankWithItsWheelComeBackAsTheyWere()
        {
            MyModels.GetModel(@"Models\Crank.mwm").BoundingBox = new BoundingBox(new Vector3(-1.25f), new Vector3(1.25f));
            MyModels.GetModel(@"Models\Crank.mwm").Dummies["wheel"] = new MyModelDummy { Name = "wheel", Matrix = Matrix.CreateTranslation(1.4f, 0, 0) };
            using var run = GameRun.Start(new[] { "Building.xml", "Rope.xml", "Crank.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = MySession.Static.LocalCharacter;
            character.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Timber"), 5);
            character.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_HandItem), "Rope"), 2);
            var at = character.PositionComp.WorldMatrix;
            var grids = new List<MyGridDataComponent> { ToolsTests.PlaceFromToolbar(run, "post") };
            foreach (var direction in new[] { at.Right, at.Backward, at.Left })
            {
                ToolsTests.LookAt(character, at.Translation + direction * 9.8);
                run.Frames(2);
                grids.Add(ToolsTests.ClickPlace(run));
            }
            ToolsTests.LookAt(character, at.Translation + Vector3D.Normalize(at.Forward + at.Left) * 9.8);
            var crank = ToolsTests.PlaceFromToolbar(run, "crank", MyKeys.D2);
            var ids = grids.Concat(new[] { crank }).Select(g => g.Entity.Get<MyGridHierarchyComponent>().GetBlockEntity(g.GetFirstBlock().Id).Id).ToList();
            ToolsTests.TakeUp(run, "Rope");
            TieEach(run, grids);

            MyEntity Block(int i)
            {
                Assert.True(MySession.Static.Scene.TryGetEntity(ids[i], out var entity));
                return entity;
            }
            // Each pair's one rope and its length; the crank's wheels.
            float Rope(int i)
            {
                var rope = Assert.IsType<MyRopeConstraint>(Assert.Single(Block(i).Get<MyMechanicalRopeAttachmentComponent>().Constraints));
                Assert.Same(rope, Assert.Single(Block(i + 1).Get<MyMechanicalRopeAttachmentComponent>().Constraints));
                return rope.MaxRopeLength;
            }
            List<MyEntity> Wheels() => MySession.Static.Scene.Entities.Where(e => e.Components.Get<MyGridDataComponent>() is { BlockCount: 1 } g && g.GetFirstBlock().Definition.Id.SubtypeName == "CrankWheel").ToList();
            var lengths = new[] { Rope(0), Rope(2) };
            Assert.Single(Wheels());

            var errors = new List<string>();
            System.Action<MyLogSeverity, string> onLine = (severity, message) => { if (severity >= MyLogSeverity.Error) errors.Add(message); };
            MyLog.Default.LineWritten += onLine;
            SaveLoadAndContinue(run, () =>
            {
                Assert.Equal(lengths, new[] { Rope(0), Rope(2) });
                var wheel = Assert.Single(Wheels());
                var axle = Block(4).Get<MyMechanicalSubBlockComponent>();
                var hinge = Assert.IsType<MyHingeConstraint>(Assert.Single(axle.Constraints));
                var attachment = wheel.Get<MyGridHierarchyComponent>().GetBlockEntity(wheel.Get<MyGridDataComponent>().GetFirstBlock().Id).Get<MyMechanicalAttachmentComponent>();
                Assert.Same(hinge, Assert.Single(attachment.Constraints));
                Assert.Contains(wheel, axle.GetGroup().Entities.Select(e => e.GetTopMostParent()));
            });
            MyLog.Default.LineWritten -= onLine;
            Assert.Empty(errors);
        }

        // The tree pieces in the world: for each, its parts left, whether it is fixed, and where it is.
        private static List<(string, bool, Vector3D)> TreePieces() => MySession.Static.Scene.Entities.Where(x => x.Get<MyCuttableTreeComponent>() != null)
            .Select(x => (string.Join(",", ((MyFracturedCompoundModel)x.Model).ModelPartsList.Select(p => p.Model?.AssetName)), x.Physics.IsStatic, x.PositionComp.GetPosition())).OrderBy(x => x.Item1).ToList();

        // The planet keeps what the player did to it: an area claimed (a claim block hammered up); away from it, an oak planted and felled
        // (cut through, its trunk cut into logs, its stump cut out) and one cut through once, a field plowed and sown (its ripe crop harvested, a
        // second spot sown: a sector of several crops), ground dug and ground filled with a shovel; it loads with no error logged and the new crop ripens.
        [Fact]
        public void ThePlanetKeepsItsClaimsGroundFieldsAndFelledTrees()
        {
            using var run = GameRun.Start(new[] { "Tools.xml", "Building.xml", "Claims.xml", "Shovel.xml", "Plow.xml", "SeedBag.xml", "Trees.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = MySession.Static.LocalCharacter;
            character.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Timber"), 10);
            var claim = ToolsTests.PlaceFromToolbar(run, "claim block");
            var position = claim.GetBlockWorldMatrix(claim.GetFirstBlock()).Translation;
            ToolsTests.TakeUp(run, "Hammer");
            ToolsTests.WalkUpTo(run, character, position);
            var state = claim.Entity.Get<MyGridBuildingComponent>().GetBlockState(claim.GetFirstBlock().Id);
            for (var i = 0; i < 100 && !state.IsFunctional; i++)
                ToolsTests.Click(run);
            ToolsTests.Turn(character, MathHelper.Pi, 0);
            MyInput.Static.SetKey(MyKeys.W, true);
            run.Frames(60);
            MyInput.Static.SetKey(MyKeys.W, false);
            run.Frames(10);

            // The character turns left by a quarter (or as given) and looks down at the ground before it.
            Vector3D TurnLeft(float yaw = -MathHelper.PiOver2)
            {
                ToolsTests.Turn(character, yaw, -MathHelper.PiOver4);
                run.Frames(1);
                return character.Components.Get<MyTargetingComponentBase>().Detected.Position;
            }
            TerrainTests.FillOakModel();
            var axe = ToolsTests.TakeUp(run, "Axe");
            var oak = TurnLeft(0);
            var sapling = ToolsTests.TakeUp(run, new MyDefinitionId(typeof(MyObjectBuilder_SeedBagHandItem), "OakSapling"));
            ToolsTests.Click(run);
            Tap(run, axe);
            foreach (var pitch in new[] { 0, 0.3f })
            {
                ToolsTests.Turn(character, 0, pitch);
                run.Frames(1);
                ToolsTests.Click(run);
            }
            // Its stump looked at a metre up its axis, above the ground before its foot (as TerrainTests.AnAxeFellsATree).
            ToolsTests.LookAt(character, Vector3D.Transform(Vector3D.Up, MySession.Static.Scene.Entities.Single(x => x.Get<MyCuttableTreeComponent>() != null).WorldMatrix));
            run.Frames(1);
            ToolsTests.Click(run);
            // Another oak, an eighth round to the left, cut through once: its trunk split off, its stump standing.
            var cutOnce = TurnLeft(-MathHelper.PiOver4);
            Tap(run, sapling);
            ToolsTests.Click(run);
            Tap(run, axe);
            ToolsTests.Turn(character, 0, 0);
            run.Frames(1);
            ToolsTests.Click(run);
            var pieces = TreePieces();
            Assert.Equal(2, pieces.Count);
            var origin = MyGamePruningStructureSandbox.GetClosestPlanet(cutOnce).Components.Get<MyPlanetEnvironmentComponent>().GetSectorForPosition(cutOnce).Id;
            var plow = ToolsTests.TakeUp(run, "Plow");
            var sown = TurnLeft(-MathHelper.PiOver4);
            ToolsTests.Click(run);
            var seeds = ToolsTests.TakeUp(run, new MyDefinitionId(typeof(MyObjectBuilder_SeedBagHandItem), "WheatSeeds"));
            ToolsTests.Click(run);
            // Ripe (its model filled as in TerrainTests), the crop is harvested with Use; ground further out is plowed and sown again.
            var model = MyModels.GetModel(@"Models\Wheat.mwm");
            model.BoundingBox = new BoundingBox(-0.5f * Vector3.One, 0.5f * Vector3.One);
            model.Dummies["gatherable"] = new MyModelDummy { Name = "gatherable", Matrix = Matrix.Identity };
            run.Game.Update(System.TimeSpan.FromSeconds(61));
            Tap(run, MyKeys.E);
            Assert.Equal(2, character.GetInventory().GetItemAmount(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Wheat")));
            Tap(run, plow);
            ToolsTests.Turn(character, 0, -0.5);
            run.Frames(1);
            var again = character.Components.Get<MyTargetingComponentBase>().Detected.Position;
            ToolsTests.Click(run);
            Tap(run, seeds);
            ToolsTests.Click(run);
            ToolsTests.TakeUp(run, "Shovel");
            var dug = TurnLeft();
            ToolsTests.Click(run);
            var filled = TurnLeft();
            character.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Dirt"), 10);
            ToolsTests.Click(run, MyMouseButtons.Right);
            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(dug);
            var (dugContent, filledContent) = (TerrainTests.ContentAt(planet, dug), TerrainTests.ContentAt(planet, filled));

            var errors = new List<string>();
            System.Action<MyLogSeverity, string> onLine = (severity, message) => { if (severity >= MyLogSeverity.Error) errors.Add(message); };
            MyLog.Default.LineWritten += onLine;
            SaveLoadAndContinue(run, () =>
            {
                var back = MyGamePruningStructureSandbox.GetClosestPlanet(dug);
                Assert.Equal(MySession.Static.LocalIdentityId, MySession.Static.Components.Get<MyAreaOwnershipSystem>().GetAreaInfo(position).Owner);
                Assert.Equal(dugContent, TerrainTests.ContentAt(back, dug));
                Assert.Equal(filledContent, TerrainTests.ContentAt(back, filled));
                // Both sown spots keep their soil and crop (each in its own sector's items: the spawn is random, and the two may lie either side of a sector's edge).
                foreach (var spot in new[] { sown, again })
                {
                    Assert.Equal("PlantedSoil", TerrainTests.MaterialAt(back, spot));
                    Assert.NotEqual(-1, back.Components.Get<MyPlanetEnvironmentComponent>().GetSectorForPosition(spot).DataView.LogicalSectors[0].GetClosestItemInside(spot, 0.5f));
                }
                var sector = back.Components.Get<MyPlanetEnvironmentComponent>().GetSectorForPosition(oak).DataView.LogicalSectors[0];
                var tree = sector.GetClosestItemInside(oak, 0.5f);
                Assert.NotEqual(-1, tree);
                Assert.False(sector.SupportsAction(tree, MyCuttableEnvironmentModule.CutAction));
                // The oak cut once stays felled: no standing oak, its stump fixed and its trunk loose where they were
                // (and the sector they came from, where the stump's cut ends the item, is there).
                var felled = back.Components.Get<MyPlanetEnvironmentComponent>().GetSectorForPosition(cutOnce);
                Assert.Equal(origin, felled.Id);
                var standing = felled.DataView.LogicalSectors[0].GetClosestItemInside(cutOnce, 0.5f);
                Assert.True(felled.DataView.LogicalSectors[0].SupportsAction(standing, MyCuttableEnvironmentModule.CutAction));
                Assert.Equal(-1, felled.DataView.Items[standing].ModelIndex);
                Assert.Equal(pieces, TreePieces());
            });
            MyLog.Default.LineWritten -= onLine;
            Assert.Empty(errors);
            // The crop sown again ripens.
            var field = MyGamePruningStructureSandbox.GetClosestPlanet(dug).Components.Get<MyPlanetEnvironmentComponent>().GetSectorForPosition(again).DataView.LogicalSectors[0];
            var crop = field.GetClosestItemInside(again, 0.5f);
            Assert.False(field.SupportsAction(crop, MyStringHash.GetOrCompute("Gather")));
            run.Game.Update(System.TimeSpan.FromSeconds(61));
            Assert.True(field.SupportsAction(crop, MyStringHash.GetOrCompute("Gather")));
        }
    }
}
