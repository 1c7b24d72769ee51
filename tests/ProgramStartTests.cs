using System;
using System.Collections.Generic;
using System.IO;
using Medieval.Definitions.Crafting;
using Medieval.ObjectBuilders.Definitions.Crafting;
using Sandbox;
using Sandbox.Game;
using Sandbox.Game.GUI;
using Sandbox.Game.World;
using VRage.FileSystem;
using VRage.Game;
using Xunit;

namespace Medieval.Game.Tests
{
    public class RecordingCompatHelper : MySessionCompatHelper { }

    public class RecordingGame : MySandboxGame
    {
        public readonly List<string> Calls = new List<string>();

        protected override void Initialize()
        {
            Calls.Add("Initialize");
            base.Initialize();
        }

        protected override void InitInput() => Calls.Add("InitInput");
        protected override void InitSteamWorkshop() => Calls.Add("InitSteamWorkshop");
        protected override void LoadGui() => Calls.Add("LoadGui");
    }

    public class ProgramStartTests : IDisposable
    {
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "sesA-program-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            MyGuiScreenMainMenu.CheckResetSettingsCallback = null;
            MyGuiScreenMainMenu.CreateNewMainMenuCallback = null;
            if (Directory.Exists(m_root))
                Directory.Delete(m_root, true);
        }

        [Fact]
        public void GameInitialisesLoadsDefinitionsShowsMenuAndRunsFramesUntilAskedToExit()
        {
            var content = Path.Combine(m_root, "Content");
            Directory.CreateDirectory(Path.Combine(content, "Data"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Crafting.xml"), Path.Combine(content, "Data", "Crafting.xml"));
            MyFileSystem.Init(content, Path.Combine(m_root, "User"));
            new MyConfig(MySandboxGame.ConfigFileName) { WorkerThreads = 3 }.Save();
            MyPerGameSettings.CompatHelperType = typeof(RecordingCompatHelper);
            var resetChecked = false;
            var menuRequested = false;
            MyGuiScreenMainMenu.CheckResetSettingsCallback = () => resetChecked = true;
            MyGuiScreenMainMenu.CreateNewMainMenuCallback = pause => { menuRequested = true; return null; };

            var game = new RecordingGame();
            TimeSpan elapsedAtExit = default;
            game.Invoke(() => VRage.Session.MySession.Start("Program world", "", "", new MyObjectBuilder_SessionSettings(), null, null, default));
            var frames = 0;
            void Tick()
            {
                if (++frames == 30)
                {
                    elapsedAtExit = VRage.Session.MySession.Static.ElapsedGameTime;
                    MySandboxGame.ExitThreadSafe();
                }
                else
                    game.Invoke(Tick);
            }
            game.Invoke(Tick);
            game.Run(maxFrames: 1000);

            Assert.Equal(new[] { "Initialize", "InitInput", "InitSteamWorkshop", "LoadGui" }, game.Calls);
            Assert.Equal(3, MySandboxGame.Config.WorkerThreads);
            Assert.IsType<RecordingCompatHelper>(game.SessionCompatHelper);
            Assert.NotNull(MyDefinitionManager.Get<MyCraftingRecipeDefinition>(new MyDefinitionId(typeof(MyObjectBuilder_CraftingRecipeDefinition), "Planks"), false));
            Assert.True(resetChecked);
            Assert.True(menuRequested);
            Assert.Equal(30, game.FrameCount);
            Assert.Equal(TimeSpan.FromTicks(MySandboxGame.FrameTime.Ticks * 29), elapsedAtExit);
            Assert.Null(VRage.Session.MySession.Static);
        }
    }
}
