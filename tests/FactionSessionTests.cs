using System;
using System.IO;
using System.Reflection;
using Medieval.GameSystems.Factions;
using Sandbox.Game.World;
using VRage.FileSystem;
using VRage.Game;
using VRage.Network;
using Xunit;

namespace Medieval.Game.Tests
{
    public class FactionSessionTests : IDisposable
    {
        private readonly string m_userData = Path.Combine(Path.GetTempPath(), "factions-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            VRage.Session.MySession.Static?.Unload();
            if (Directory.Exists(m_userData))
                Directory.Delete(m_userData, true);
        }

        [Fact]
        public void HouseRequestedThroughTheServerEventExistsWithItsCreatorAsMember()
        {
            MyFileSystem.Init(AppDomain.CurrentDomain.BaseDirectory, m_userData);
            VRage.Session.MySession.Start("Houses", "", "", new MyObjectBuilder_SessionSettings(), null, null, default);
            var creator = MySession.Static.LocalIdentityId;
            var manager = MyFactionManager.Instance;
            Assert.NotNull(manager);

            var method = typeof(MyFactionManager).GetMethod("RequestCreateFaction_Server", BindingFlags.Static | BindingFlags.NonPublic);
            var request = (Action<long, string, string>)Delegate.CreateDelegate(typeof(Action<long, string, string>), method);
            MyMultiplayer.RaiseStaticEvent(x => request, creator, "OAK", "House of Oak");

            var house = manager.GetFactionByTag("OAK");
            Assert.NotNull(house);
            Assert.Equal("House of Oak", house.FactionName);
            Assert.True(house.IsMember(creator));
            Assert.Same(house, MyFactionManager.GetPlayerFaction(creator));
            Assert.Equal(MyFactionManager.FactionCreationResult.DuplicateTag, manager.RequestCreateFaction(creator + 1, "OAK", "House of Elm"));
        }
    
        [Fact]
        public void HouseRequestsBreakingTheRulesAreRefused()
        {
            MyFileSystem.Init(AppDomain.CurrentDomain.BaseDirectory, m_userData);
            VRage.Session.MySession.Start("Houses", "", "", new MyObjectBuilder_SessionSettings(), null, null, default);
            var creator = MySession.Static.LocalIdentityId;
            var manager = MyFactionManager.Instance;

            Assert.Equal(MyFactionManager.FactionCreationResult.InvalidTagLength, manager.RequestCreateFaction(creator, "OK", "House of Oak"));
            Assert.Equal(MyFactionManager.FactionCreationResult.NameTooShort, manager.RequestCreateFaction(creator, "OAK", "Oak"));
            Assert.Null(manager.GetFactionByTag("OAK"));
            Assert.Equal(MyFactionManager.FactionCreationResult.Ok, manager.RequestCreateFaction(creator, "OAK", "House of Oak"));
            Assert.Equal(MyFactionManager.FactionCreationResult.AlreadyInFaction, manager.RequestCreateFaction(creator, "ELM", "House of Elm"));
            Assert.Equal(MyFactionManager.FactionCreationResult.DuplicateName, manager.RequestCreateFaction(creator + 1, "ELM", "House of Oak"));
        }
    }
}
