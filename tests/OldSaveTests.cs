using System;
using System.IO;
using System.Linq;
using Medieval.GUI.MainMenu;
using Sandbox.Game.Players;
using Sandbox.Game.Screens;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.FileSystem;
using Xunit;

namespace Medieval.Game.Tests
{
    public class OldSaveTests
    {
        // A save of 0.6.0 (identities, the character and a large grid of two timber frames in the sector) loaded from Load World is
        // upgraded by the game's compat helper: the identity joins the collection and the character comes back as the player's, through
        // its storage, where it stood; the grid comes back as a large grid with its blocks in their cells, where they stood and as far apart,
        // and the half-built one at half of its integrity.
        [Fact]
        public void OldSaveIsUpgradedAsItLoads()
        {
            using var run = GameRun.Start(new[] { "Building.xml" });
            MyFileSystem.CopyAll(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "OldWorld"), Path.Combine(run.UserDataPath, "Saves", "Old World"));

            run.Frames(1);
            Gui.InGameScreensTests.AnswerStartQuestions();
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>(), MyTexts.GetString(MyCommonTexts.ScreenMenuButtonLoadWorld));
            var load = MyScreenManager.GetFirstScreenOfType<MyLoadWorldScreen>();
            Assert.Equal("Old World", load.Controls.OfType<MyGuiControlListbox>().Single().SelectedItems.Single().Text.ToString());
            Gui.InGameScreensTests.Click(load.Controls.OfType<MyGuiControlButton>().Single());

            Assert.Equal("Player", MyIdentities.Static.GetIdentity(5).DisplayName);
            Assert.Equal(77L, (long)MySession.Static.LocalCharacter.EntityId);
            Assert.InRange(VRageMath.Vector3D.Distance(new VRageMath.Vector3D(0, 1002, 0), MySession.Static.LocalCharacter.GetPosition()), 0, 0.1);
            // The saved minute, and the frame of the click on Load since.
            Assert.InRange(MySession.Static.ElapsedGameTime - TimeSpan.FromMinutes(1), TimeSpan.Zero, Sandbox.MySandboxGame.FrameTime);

            Assert.True(MySession.Static.Scene.TryGetEntity(90L, out var grid));
            Assert.Equal("LargeGrid", grid.Definition.Id.SubtypeName);
            var data = grid.Get<VRage.Components.Entity.CubeGrid.MyGridDataComponent>();
            Assert.Equal(new[] { "TimberFrame 0 0 0", "TimberFrame 0 1 0" }, data.Blocks.Select(b => $"{b.DefinitionId.SubtypeName} {b.Position.X} {b.Position.Y} {b.Position.Z}").OrderBy(b => b));
            // The first block stands where the old grid's position put it (the centre of its cell), the second a cell of 2.5 m above it.
            var centres = data.Blocks.OrderBy(b => b.Position.Y).Select(b => data.GetBlockWorldMatrix(b).Translation).ToArray();
            Assert.InRange(VRageMath.Vector3D.Distance(new VRageMath.Vector3D(11.25, 1001.25, 1.25), centres[0]), 0, 0.03);
            Assert.Equal(2.5, VRageMath.Vector3D.Distance(centres[0], centres[1]), 3);
            Assert.Equal(150u, grid.Get<Medieval.Entities.Components.Grid.MyGridBuildingComponent>().GetBlockState(92u).BuildIntegrity);
        }
    }
}
