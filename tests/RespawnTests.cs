using System.Linq;
using Medieval.GUI.ContextMenu;
using Medieval.Players;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Game;
using VRage.ObjectBuilders;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    public class RespawnTests
    {
        // Two safe zones in the world: the character dies, the respawn menu offers both, and the chosen one gets the new character.
        [Fact]
        public void AfterDeathThePlayerChoosesASafezoneAndRespawnsThere()
        {
            using var run = GameRun.Start(new[] { "Respawn.xml" }, "-quicklaunch");
            run.Frames(1);
            var session = MySession.Static;
            foreach (var position in new[] { new Vector3D(0, 1000, 0), new Vector3D(1000, 0, 0) })
                session.Scene.LoadEntity(new MyObjectBuilder_EntityBase
                {
                    EntityDefinitionId = new SerializableDefinitionId(typeof(MyObjectBuilder_EntityBase), "Safezone"),
                    PositionAndOrientation = new MyPositionAndOrientation(position, Vector3.Forward, Vector3.Up),
                });
            var dead = session.LocalCharacter;

            dead.Components.Get<MyEntityStatComponent>().GetHealth().Current = 0;
            run.Frames(1);

            Assert.Null(session.LocalCharacter);
            Assert.NotNull(MyContextMenuScreen.GetContextMenu("RespawnMenu"));
            var choices = MyMedievalPlanetRespawnComponent.Static.ClientData.RespawnLocations;
            Assert.Equal(2, choices.Count);
            var chosen = choices.Single(c => c.Value.SpawnMatrix.Translation.X > 500).Key;
            // The safe zones' list: the chosen one's row clicked, then its Respawn button.
            var menu = MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>();
            var safezones = Gui.InGameScreensTests.Descendants(menu).OfType<MyGuiControlListbox>().Single(l => l.Items.Count == 2);
            Gui.InGameScreensTests.ClickRow(safezones, MyMedievalPlanetRespawnComponent.Static.ClientData.GetAllRespawns<Medieval.Entities.Components.MySafezoneRespawnLocation>().IndexOf(chosen));
            Gui.InGameScreensTests.Press((IMyGuiControlsParent)safezones.Parent, "Respawn");
            run.Frames(1);

            var character = session.LocalCharacter;
            Assert.NotNull(character);
            Assert.NotSame(dead, character);
            Assert.True(Vector3D.Distance(new Vector3D(1000, 0, 0), character.GetPosition()) < 10);
        }
    }
}
