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
        private readonly string m_userData = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));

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
    }
}
