using System;
using System.IO;
using Sandbox;
using Sandbox.Graphics.GUI;
using VRage.FileSystem;

namespace Medieval.Game.Tests
{
    // The program as a player starts it (Program.Main's steps), on a copy of its content to which a
    // test may add its own data files (from tests/Data), with a fresh user data folder; then frames.
    internal sealed class GameRun : IDisposable
    {
        // One folder for every run of this test process (runs come one at a time): paths the game keeps in statics from its first
        // start, such as the local blueprint folder, stay this process's user data folder, as they are in the program's one start.
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "run-" + System.Diagnostics.Process.GetCurrentProcess().Id);

        public MyMedievalGame Game { get; private set; }
        public string ContentPath => Path.Combine(m_root, "Content");
        public string UserDataPath => Path.Combine(m_root, "User");

        // testData: file names under tests/Data added to the content's Data folder.
        public static GameRun Start(string[] testData = null, params string[] commandLine)
        {
            var run = new GameRun();
            if (Directory.Exists(run.m_root))
                Directory.Delete(run.m_root, true);
            MyFileSystem.CopyAll(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Content"), run.ContentPath);
            foreach (var file in testData ?? Array.Empty<string>())
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", file), Path.Combine(run.ContentPath, "Data", "Test." + Path.GetFileName(file)), true);
            run.Launch(commandLine);
            return run;
        }

        // The program started (again, after Stop) on this run's content and user data folders.
        public void Launch(params string[] commandLine)
        {
            // The game's own web requests (the data consent answer it posts) go to a closed port of this machine, never out.
            System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:9");
            // A new start has its own input, as a new process has: no key or button left down by an earlier run.
            VRage.Input.MyInput.Static = new VRage.Input.MyInput();
            MyFileSystem.Init(ContentPath, UserDataPath);
            MyMedievalGame.SetupBasicGameInfo();
            MyMedievalGame.SetupPerGameSettings();
            Game = new MyMedievalGame();
            Game.Start(commandLine);
        }

        // The program ended; its folders stay for the next Launch.
        public void Stop()
        {
            Game.Stop();
            Game = null;
            MyScreenManager.CloseAllScreensNowExcept(null);
            VRage.Game.MyDefinitionManager.Unload();
        }

        // An entity made from its container definition (EntityBase/<container>) and put into the world's scene.
        public static VRage.Game.Entity.MyEntity Spawn(string container)
        {
            var scene = VRage.Session.MySession.Static.Scene;
            var entity = scene.CreateEntity(new VRage.Game.MyDefinitionId(typeof(VRage.ObjectBuilders.MyObjectBuilder_EntityBase), container));
            scene.ActivateEntity(entity);
            return entity;
        }

        public void Frames(int count)
        {
            for (var i = 0; i < count; i++)
                Game.Update(MySandboxGame.FrameTime);
        }

        public void Dispose()
        {
            if (Game != null)
                Stop();
            if (Directory.Exists(m_root))
                Directory.Delete(m_root, true);
        }
    }
}
