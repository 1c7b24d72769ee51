/*
 * Checks the main menu's Join World button in a run started without quick launch, first with the
 * game service offline, then switched online. MyGameService.IsOnline is static, so the try/finally
 * sets it back to offline for later tests.
 */
using System.Linq;
using Medieval.GUI.MainMenu;
using Medieval.GUI.MainMenu.JoinWorld;
using Sandbox.Game.GUI;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.GameServices;
using Xunit;

namespace Medieval.Game.Tests.Gui
{
    public class JoinWorldTests
    {
        /// <summary>
        /// The menu is looked up on every press, so this still works after the message box has
        /// closed.
        /// </summary>
        private static void PressJoinWorld() =>
            InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>(), MyTexts.GetString(MyCommonTexts.ScreenMenuButtonJoinWorld));

        [Fact]
        public void JoinWorldOfflineTellsTheServiceIsOfflineAndOnlineListsNoServers()
        {
            // No data files and no quick launch, so the run stops at the main menu.
            using var run = GameRun.Start(new string[0]);
            run.Frames(3);
            InGameScreensTests.AnswerStartQuestions();

            PressJoinWorld();
            var box = Assert.IsAssignableFrom<MyMessageBox>(MyScreenManager.Screens.Last());
            Assert.Equal(MyTexts.GetString(MyCommonTexts.SteamIsOfflinePleaseRestart), box.Text);
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyJoinWorldScreen>());
            InGameScreensTests.Press(box, MyTexts.GetString(MyCommonTexts.Ok));

            // Online with no servers found, the join screen opens and its single table has no
            // rows.
            MyGameService.IsOnline = true;
            try
            {
                PressJoinWorld();
                run.Frames(3);
                var screen = Assert.IsType<MyJoinWorldScreen>(MyScreenManager.Screens.Last());
                Assert.Equal(0, SaveLoadTests.Descendants(screen).OfType<MyGuiControlTable>().Single().RowsCount);
            }
            finally
            {
                MyGameService.IsOnline = false;
            }
        }
    }
}
