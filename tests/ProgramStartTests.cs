using System;
using System.IO;
using Medieval.GUI.MainMenu;
using Sandbox.Graphics.GUI;
using VRage.FileSystem;
using Xunit;

namespace Medieval.Game.Tests
{
    public class ProgramStartTests : IDisposable
    {
        // This process's user data folder (GameRun's), as every start of the test process has (see FactionSessionTests).
        private readonly string m_userData = new GameRun().UserDataPath;

        public void Dispose()
        {
            MyScreenManager.CloseAllScreensNowExcept(null);
            VRage.Game.MyDefinitionManager.Unload();
            if (Directory.Exists(m_userData))
                Directory.Delete(m_userData, true);
        }

        [Fact]
        public void StartShowsTheMainMenu()
        {
            MyFileSystem.Init(MyFileSystem.ContentPath, m_userData);

            // As Program.Main does, for the first frames only.
            MyMedievalGame.SetupBasicGameInfo();
            MyMedievalGame.SetupPerGameSettings();
            new MyMedievalGame().Run(maxFrames: 3);

            Assert.NotNull(MyScreenManager.GetFirstScreenOfType<MyMainMenuScreen>());
        }

        // An old config (no game version) in the user data folder is reset at start: the player's mouse sensitivity
        // and inverted Y, which the input took from it, are kept in the config saved by the reset, which the next start
        // doesn't reset again.
        [Fact]
        public void AnOldConfigsMouseSettingsSurviveItsReset()
        {
            using var run = GameRun.Start();
            run.Stop();
            File.WriteAllText(Path.Combine(run.UserDataPath, Sandbox.MySandboxGame.ConfigFileName),
                "<MyConfig><FirstTimeRun>false</FirstTimeRun><ControlsMouseSensitivity>1.35</ControlsMouseSensitivity><ControlsMouseInvertY>true</ControlsMouseInvertY></MyConfig>");
            run.Launch();

            Assert.Equal(VRage.MyTexts.GetString(MyMedievalTexts.StartGame_Notification), MyScreenManager.GetFirstScreenOfType<Medieval.GUI.MyMedievalMessageBox>().Text);
            var saved = new Sandbox.MyConfig(Sandbox.MySandboxGame.ConfigFileName);
            saved.Load();
            Assert.Equal(1.35f, saved.ControlsMouseSensitivity);
            Assert.True(saved.ControlsMouseInvertY);
            run.Stop();
            run.Launch();
            Assert.Null(MyScreenManager.GetFirstScreenOfType<Medieval.GUI.MyMedievalMessageBox>());
        }
    }
}
