using System;
using System.Collections.Generic;
using System.IO;
using Sandbox.Game.GameSystems.Chat;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using VRage.Components;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Components;
using VRage.Network;
using Xunit;

// The engine stand-in keeps its state in statics (definitions, the session), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Medieval.Game.Tests
{
    public class MyObjectBuilder_TestLedger : MyObjectBuilder_SessionComponent
    {
        public List<string> Entries = new List<string>();
    }

    [MySessionComponentDescriptor(MyUpdateOrder.NoUpdate, 1000, typeof(MyObjectBuilder_TestLedger))]
    [StaticEventOwner]
    [MyDependency(typeof(MyChatSystem))]
    public class TestLedger : VRage.Session.MySessionComponent
    {
        public readonly List<string> Entries = new List<string>();
        public bool ChatWasLoaded;

        public static TestLedger Instance => VRage.Session.MySession.Static?.Components.Get<TestLedger>();

        protected override bool IsSerialized => true;

        protected override void OnLoad()
        {
            base.OnLoad();
            ChatWasLoaded = MyChatSystem.Static != null && MyChatSystem.Static.Loaded;
        }

        protected override void Deserialize(MyObjectBuilder_SessionComponent objectBuilder)
            => Entries.AddRange(((MyObjectBuilder_TestLedger)objectBuilder).Entries);

        protected override MyObjectBuilder_SessionComponent Serialize()
        {
            var builder = (MyObjectBuilder_TestLedger)base.Serialize();
            builder.Entries.AddRange(Entries);
            return builder;
        }

        [Event, Reliable, Server]
        public static void Add_Server(long identityId, string entry)
            => Instance.Entries.Add($"{identityId}:{entry}:{MyEventContext.Current.Sender.Value}");

        [Event, Reliable, Broadcast]
        public static void Added_Broadcast(string entry) => Instance.Entries.Add("broadcast " + entry);
    }

    public class SessionTests : IDisposable
    {
        private readonly string m_userData = Path.Combine(Path.GetTempPath(), "sesA-tests-" + Guid.NewGuid().ToString("N"));

        public SessionTests()
        {
            MyFileSystem.Init(AppDomain.CurrentDomain.BaseDirectory, m_userData);
        }

        public void Dispose()
        {
            VRage.Session.MySession.Static?.Unload();
            if (Directory.Exists(m_userData))
                Directory.Delete(m_userData, true);
        }

        [Fact]
        public void StartedSessionHasLocalPlayerComponentsAndRunsServerEventsInPlace()
        {
            var settings = new MyObjectBuilder_SessionSettings { GameMode = MyGameModeEnum.Survival };
            VRage.Session.MySession.Start("Test world", "", "", settings, null, null, default);

            var session = MySession.Static;
            Assert.NotNull(session);
            Assert.True(session.Ready);
            Assert.True(Sync.IsServer);
            Assert.Same(settings, session.Settings);
            Assert.True(session.SurvivalMode);
            Assert.NotNull(session.LocalHumanPlayer);
            Assert.Equal(session.LocalIdentityId, MyPlayers.Static.GetPlayer(new MyPlayer.PlayerId(Sync.MyId)).Identity.Id);
            Assert.NotEqual(0, session.LocalIdentityId);

            var ledger = TestLedger.Instance;
            Assert.NotNull(ledger);
            Assert.True(ledger.ChatWasLoaded);

            MyMultiplayer.RaiseStaticEvent(x => TestLedger.Add_Server, session.LocalIdentityId, "first");
            MyMultiplayer.RaiseStaticEvent(x => TestLedger.Added_Broadcast, "first");
            Assert.Equal(new[] { $"{session.LocalIdentityId}:first:{Sync.MyId}" }, ledger.Entries);

            var fired = 0L;
            session.GameUpdateScheduler.AddScheduledCallback(delta => fired++, 500);
            session.Update(TimeSpan.FromSeconds(1));
            Assert.Equal(TimeSpan.FromSeconds(1), session.ElapsedGameTime);
            Assert.Equal(1, fired);
        }

        [Fact]
        public void SavedSessionLoadsItsComponentsStateIdentitiesAndClock()
        {
            VRage.Session.MySession.Start("Saved world", "", "", new MyObjectBuilder_SessionSettings(), null, null, default);
            var session = MySession.Static;
            var identity = session.LocalIdentityId;
            TestLedger.Instance.Entries.Add("kept");
            session.Update(TimeSpan.FromSeconds(2));
            Assert.True(session.Save());
            var path = session.CurrentPath;
            session.Unload();
            Assert.Null(VRage.Session.MySession.Static);

            VRage.Session.MySession.Load(path);
            Assert.Equal(new[] { "kept" }, TestLedger.Instance.Entries);
            Assert.Equal(identity, MySession.Static.LocalIdentityId);
            Assert.Equal(TimeSpan.FromSeconds(2), MySession.Static.ElapsedGameTime);
            Assert.Equal("Saved world", MySession.Static.Name);
        }
    }
}
