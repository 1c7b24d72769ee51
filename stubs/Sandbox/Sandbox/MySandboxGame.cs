// Stand-in for the engine's Sandbox: the program's game class, which initialises (config, command line, compat helper, input, workshop, GUI, [PreloadRequired] classes), loads the definitions from the content folder (and the default key bindings from them, the saved ones over them), shows the main menu and runs update frames until asked to exit.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Sandbox.Game;
using Sandbox.Game.GUI;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage.Engine;
using VRage.FileSystem;
using VRage.Game;
using VRage.Logging;
using VRage.ParallelWorkers;

namespace Sandbox
{
    public partial class MySandboxGame
    {
        public const string DirectX11RendererKey = "DirectX 11";
        public const string ConfigFileName = "Medieval.cfg";

        public static readonly TimeSpan FrameTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        private readonly Queue<Action> m_invokeQueue = new Queue<Action>();
        private volatile bool m_exitRequested;
        private string[] m_startCommandLine;

        protected bool m_quicklaunch;

        public static MySandboxGame Static { get; private set; }
        public static MyLog Log => MyLog.Default;
        public static Version BuildVersion => MyFinalBuildConstants.GAME_VERSION;
        public static bool IsPaused { get; set; }
        public static float SecondsSinceLastFrame { get; private set; }
        public static int TotalTimeInMilliseconds { get; private set; }
        public static long TotalGamePlayTimeInMilliseconds { get; private set; }

        public string[] CommandLine { get; private set; } = Array.Empty<string>();
        public MySessionCompatHelper SessionCompatHelper { get; private set; }
        public bool IsRunning { get; private set; }
        public long FrameCount { get; private set; }

        public event EventHandler OnScreenshotTaken;

        // The game reads the config before its Initialize calls this one, so the config is there from the start.
        public MySandboxGame()
        {
            Static = this;
            Config = new MyConfig(ConfigFileName);
            Config.Load();
        }

        public static void UserPauseToggle() => IsPaused = !IsPaused;

        public static void ExitThreadSafe()
        {
            if (Static != null)
                Static.m_exitRequested = true;
        }

        public static void SetupWorkers() => Workers.Init(Config?.WorkerThreads ?? 1);

        public void Invoke(Action action)
        {
            lock (m_invokeQueue)
                m_invokeQueue.Enqueue(action);
        }

        public void UpdateMouseCapture() { }

        // The config from the user data folder, the texts, the command line, the session compat helper of the
        // game, then input, workshop and GUI, and the definitions (which a quick launch needs).
        protected virtual void Initialize()
        {
            Config.Load();
            VRage.MyTexts.LoadTexts(Path.Combine(MyFileSystem.ContentPath, "Data", "Localization"));
            CommandLine = m_startCommandLine ?? Environment.GetCommandLineArgs().Skip(1).ToArray();
            m_quicklaunch = CommandLine.Any(a => string.Equals(a, "-quicklaunch", StringComparison.OrdinalIgnoreCase));
            SessionCompatHelper = (MySessionCompatHelper)Activator.CreateInstance(MyPerGameSettings.CompatHelperType ?? typeof(MySessionCompatHelper));
            SetupWorkers();
            InitInput();
            InitSteamWorkshop();
            LoadGui();
            MyEngineSystems.Start();
            PreloadRequiredAttribute.RunStaticConstructors();
            Log.WriteLine("Loading the definitions from " + MyFileSystem.ContentPath);
            LoadDefinitions();
            VRage.Input.MyGameInput.Static.Shortcuts.LoadDefaultControls();
            VRage.Input.MyGameInput.Static.Shortcuts.Load();
        }

        protected virtual void InitInput() => Config.SetInputControls();

        protected virtual void InitSteamWorkshop() { }

        protected virtual void LoadGui() { }

        // The data files of the content folder's Data directory (with its subfolders).
        protected virtual void LoadDefinitions()
        {
            var data = Path.Combine(MyFileSystem.ContentPath, "Data");
            if (!Directory.Exists(data))
            {
                Log.Warning("No definitions: the content folder {0} has no Data directory.", MyFileSystem.ContentPath);
                return;
            }
            var files = Directory.GetFiles(data, "*.sbc", SearchOption.AllDirectories)
                .Concat(Directory.GetFiles(data, "*.xml", SearchOption.AllDirectories))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToArray();
            MyDefinitionManager.LoadFiles(files);
        }

        protected virtual void ShowMainMenu()
        {
            MyGuiScreenMainMenu.CheckResetSettingsCallback?.Invoke();
            var menu = MyGuiScreenMainMenu.CreateNewMainMenuCallback?.Invoke(false);
            if (menu != null)
                MyScreenManager.AddScreen(menu);
        }

        // Initialises the game and shows the main menu; the command line is the process's unless one is given.
        public void Start(string[] commandLine = null)
        {
            m_startCommandLine = commandLine;
            Log.WriteLine("Initializing the game");
            Initialize();
            // A world started from the command line (quick launch) is already on the screen.
            if (VRage.Session.MySession.Static?.Ready != true)
            {
                Log.WriteLine("Showing the main menu");
                ShowMainMenu();
            }
            IsRunning = true;
        }

        // Ends the game: the session unloaded, the engine systems shut down, the config saved.
        public void Stop()
        {
            IsRunning = false;
            VRage.Session.MySession.Static?.Unload();
            MyEngineSystems.Shutdown();
            Workers.DropQueued();
            Config?.Save();
        }

        // Starts the game and runs frames until the game asks to exit (or maxFrames have run).
        public void Run(long maxFrames = long.MaxValue)
        {
            Start();
            Log.WriteLine("Running update frames");
            var clock = Stopwatch.StartNew();
            var last = clock.Elapsed;
            try
            {
                while (!m_exitRequested && FrameCount < maxFrames)
                {
                    var now = clock.Elapsed;
                    var elapsed = now - last;
                    if (elapsed < FrameTime)
                    {
                        System.Threading.Thread.Sleep(FrameTime - elapsed);
                        continue;
                    }
                    last = now;
                    Update(FrameTime);
                }
            }
            finally
            {
                Stop();
            }
        }

        // One frame: queued invocations, the developer keys, input to the focused screen and the input contexts, the screens' updates, the session and its clock, the work given to the workers, the entities marked for close closed, then the visible screens drawn.
        public virtual void Update(TimeSpan elapsed)
        {
            FrameCount++;
            SecondsSinceLastFrame = (float)elapsed.TotalSeconds;
            TotalTimeInMilliseconds += (int)elapsed.TotalMilliseconds;
            Action[] actions;
            lock (m_invokeQueue)
            {
                actions = m_invokeQueue.ToArray();
                m_invokeQueue.Clear();
            }
            foreach (var action in actions)
                action();
            Sandbox.Game.Gui.MyDeveloperKeys.HandleInput();
            MyScreenManager.HandleInput();
            MyScreenManager.Update();
            var session = VRage.Session.MySession.Static;
            if (session != null && session.Ready && !IsPaused)
            {
                TotalGamePlayTimeInMilliseconds += (long)elapsed.TotalMilliseconds;
                session.Update(elapsed);
            }
            else if (session == null || !session.Ready)
                VRage.Components.MyUpdateScheduler.Static.Advance(elapsed);
            Workers.RunQueued();
            VRage.Game.Entity.MyEntity.CloseMarked();
            MyScreenManager.Draw();
            VRage.Input.MyInput.Static.NextFrame();
        }
    }
}
