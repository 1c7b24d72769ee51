using System;
using System.IO;
using System.Linq;
using Medieval.Entities.Components.Blocks;
using Medieval.Entities.Components.Grid;
using Medieval.GUI.Ingame.Blueprints;
using Sandbox.Game.Gui;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Components.Entity.CubeGrid;
using VRage.Game;
using VRage.Game.Models;
using VRage.FileSystem;
using VRage.Input.Devices.Keyboard;
using VRage.ObjectBuilders.Inventory;
using VRageMath;
using VRageRender.Import;
using Xunit;

namespace Medieval.Game.Tests
{
    public class BlueprintBoardTests
    {
        // A three-layer blueprint (a post with a beam over it and one beside that, tests/Data/ThreeLayers) is in the local
        // blueprints folder. A blueprint board is placed from the toolbar and used (E): the blueprint picked there and placed by a
        // click is a site tied to the board, none of its blocks built, and E on the board shows its progress. The mallet builds
        // nothing without planks (the HUD tells they are missing); with them, each click builds the next layer, from the ground up,
        // and progress follows (the world saved and loaded after the first: the site comes back part-way). The last one built, the
        // site is a plain built grid and the board offers the Blueprints screen again. The placer stays after a site is placed: a
        // second click places another site, not a built grid.
        [Fact]
        public void ABlueprintPlacedFromABoardIsBuiltLayerByLayerWithTheMallet()
        {
            MyModels.GetModel(@"Models\BlueprintBoard.mwm").Dummies["board"] = new MyModelDummy { Name = "board", Matrix = Matrix.CreateScale(2.5f) };
            using var run = GameRun.Start(new[] { "BlueprintBoard.xml" });
            // The local blueprint folder of the run (not read from the game's static, which the JIT may fill before the run sets the user folder).
            var folder = Path.Combine(run.UserDataPath, "Blueprints", "local", "Three layers");
            MyFileSystem.CopyAll(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "ThreeLayers"), folder);
            try
            {
                run.Stop();
                run.Launch("-quicklaunch");
                run.Frames(2);
                Build(run);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static void Build(GameRun run)
        {
            var character = MySession.Static.LocalCharacter;
            var at = character.WorldMatrix;
            var plank = new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Plank");
            character.GetInventory().AddItems(plank, 1);
            var boardGrid = ToolsTests.PlaceFromToolbar(run, "blueprint board");
            var board = boardGrid.Entity.Get<MyGridHierarchyComponent>().GetBlockEntity(boardGrid.GetFirstBlock().Id);
            // The blueprint's saved grid has the id that the board's grid has in this world: its ghost must not take the board's place.
            var blueprintFile = Path.Combine(run.UserDataPath, "Blueprints", "local", "Three layers", "bp.sbc");
            File.WriteAllText(blueprintFile, File.ReadAllText(blueprintFile).Replace("<EntityId>18</EntityId>", $"<EntityId>{boardGrid.Entity.Id.Value}</EntityId>"));
            Gui.InGameScreensTests.Tap(run, MyKeys.D1);
            // The character walks up to a point (within 2 m of the ground 2 m before it, coming from where it stands) and looks at it.
            void Near(Vector3D point)
            {
                var ground = point - at.Up * Vector3D.Dot(point - character.PositionComp.GetPosition(), at.Up);
                ToolsTests.LookAt(character, ground);
                ToolsTests.WalkUpTo(run, character, ground + Vector3D.Normalize(character.PositionComp.GetPosition() - ground) * 2);
                ToolsTests.LookAt(character, point);
                run.Frames(2);
            }
            // The board used (E), the blueprint picked on its Blueprints screen, Place, and a click at each aim (turned as the character faces).
            void Place(params Vector3D[] aims)
            {
                Near(board.PositionComp.GetPosition());
                Gui.InGameScreensTests.Tap(run, MyKeys.E);
                Gui.InGameScreensTests.Click(Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<MyBlueprintScreen>()).OfType<MyBlueprintControl>().Single());
                run.Frames(3); // its data loaded
                Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyBlueprintDetailScreen>(), MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_PlaceButton));
                var facing = character.WorldMatrix;
                foreach (var aim in aims)
                {
                    ToolsTests.LookAt(character, character.PositionComp.GetPosition() + Vector3D.TransformNormal(aim, facing));
                    run.Frames(2);
                    ToolsTests.Click(run);
                }
            }
            Place(Vector3D.Backward * 5);

            var control = board.Get<MyBlueprintControlBlockComponent>();
            var site = Assert.Single(control.Group.Components).GridData;
            var siteEntity = site.Entity;
            Assert.Equal(3, site.BlockCount);
            var boardGridId = boardGrid.Entity.Id;
            MyGridDataComponent[] Built() => MySession.Static.Scene.Entities.Where(e => e.Definition?.Id.SubtypeName == "LargeGrid" && e.Id != boardGridId).Select(e => e.Get<MyGridDataComponent>()).ToArray();
            Assert.Empty(Built());
            Near(board.PositionComp.GetPosition());
            Gui.InGameScreensTests.Tap(run, MyKeys.E);
            Assert.NotNull(MyScreenManager.GetFirstScreenOfType<MyBlueprintProgressScreen>());
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape);

            var mallet = ToolsTests.TakeUp(run, "Mallet");
            // The beam built last (the farthest from the post) is aimed at.
            Vector3D Center(VRage.Entity.Block.MyBlock b) => site.GetBlockWorldMatrix(b).Translation;
            var post = site.Blocks.OrderBy(b => Vector3D.Dot(Center(b), at.Up)).First();
            var beam = Center(site.Blocks.OrderBy(b => Vector3D.Distance(Center(b), Center(post))).Last());
            Near(beam);
            ToolsTests.Click(run);
            Assert.Empty(Built());
            Assert.Contains(MyTexts.GetString(MyMedievalTexts.NotificationNotEnoughConstructComponents), MyHud.Notifications.Shown.Select(n => n.GetText()));

            character.GetInventory().AddItems(plank, 3);
            for (var layer = 1; layer <= 3; layer++)
            {
                var progress = control.Progress.Progress;
                ToolsTests.Click(run);
                Assert.Equal(3 - layer, character.GetInventory().GetItemAmount(plank));
                Assert.Equal(layer, Built().Sum(g => g.BlockCount));
                Assert.True(control.Progress.Progress > progress || layer == 3);
                if (layer != 1)
                    continue;
                // The post, on the ground. Saved (Save, Yes) and loaded (Load World, its row double-clicked): the site is back with it built, tied to the board.
                Assert.True(Vector3D.Distance(Built()[0].GetBlockWorldMatrix(Built()[0].GetFirstBlock()).Translation, Center(post)) < 0.01);
                SaveLoadTests.PressMenuButton(run, MyCommonTexts.ScreenMenuButtonSave);
                Gui.InGameScreensTests.Press(MyScreenManager.GetScreenWithFocus(), MyTexts.GetString(MyCommonTexts.Yes));
                var saved = MySession.Static.CurrentPath;
                SaveLoadTests.PressMenuButton(run, MyCommonTexts.LoadScreenButtonLoad);
                var saves = MyScreenManager.GetFirstScreenOfType<Sandbox.Game.Screens.MyLoadWorldScreen>().Controls.OfType<MyGuiControlListbox>().Single();
                Gui.InGameScreensTests.ClickRow(saves, saves.Items.FindIndex(i => (string)i.UserData == saved), clicks: 2);
                run.Frames(3);
                character = MySession.Static.LocalCharacter;
                Assert.True(MySession.Static.Scene.TryGetEntity(board.Id, out board));
                Assert.True(MySession.Static.Scene.TryGetEntity(siteEntity.Id, out siteEntity));
                control = board.Get<MyBlueprintControlBlockComponent>();
                Assert.Same(siteEntity, Assert.Single(control.Group.Components).Entity);
                Assert.Equal(1, Built().Sum(g => g.BlockCount));
                Gui.InGameScreensTests.Tap(run, mallet);
                Near(beam);
            }
            run.Frames(2);
            Assert.Null(control.Group);
            Assert.True(siteEntity.Closed);
            var built = Assert.Single(Built());
            Assert.All(built.Blocks, b => Assert.True(built.Entity.Get<MyGridBuildingComponent>().GetBlockState(b.Id).IsFullyBuilt));
            // The board offers the Blueprints screen again; two clicks place two sites, no built grid.
            Place(Vector3D.Left * 6, Vector3D.Right * 6);
            Assert.Equal(2, MySession.Static.Scene.Entities.Count(e => e.Definition?.Id.SubtypeName == "LargeGridBlueprint"));
            Assert.Single(Built());
        }
    }
}
