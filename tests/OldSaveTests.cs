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
        // A save of 0.6.0 (identities and the character in the sector) loaded from Load World is upgraded by the game's
        // compat helper: the identity joins the collection and the character comes back as the player's, through its storage, where it stood.
        [Fact]
        public void OldSaveIsUpgradedAsItLoads()
        {
            using var run = GameRun.Start();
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
        }
    }
}
