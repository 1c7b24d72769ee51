using System.Linq;
using Medieval.GUI.ContextMenu;
using Medieval.Players;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage;
using VRage.Game;
using VRage.Game.Models;
using VRage.ObjectBuilders;
using VRageMath;
using VRageRender.Import;
using Xunit;

namespace Medieval.Game.Tests
{
    public class RespawnTests
    {
        // Two safe zones in the world: the character dies, the respawn menu offers both, and the chosen one gets the new character.
        // The player lives a while there (the other zone's area unloads), dies again, and chooses the other zone: a new living character there.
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
            foreach (var zone in new[] { new Vector3D(1000, 0, 0), new Vector3D(0, 1000, 0) })
            {
                var dead = session.LocalCharacter;
                dead.Components.Get<MyEntityStatComponent>().GetHealth().Current = 0;
                run.Frames(1);

                Assert.Null(session.LocalCharacter);
                Assert.NotNull(MyContextMenuScreen.GetContextMenu("RespawnMenu"));
                var choices = MyMedievalPlanetRespawnComponent.Static.ClientData.RespawnLocations;
                Assert.Equal(2, choices.Count);
                var chosen = choices.Single(c => Vector3D.Distance(zone, c.Value.SpawnMatrix.Translation) < 10).Key;
                // The safe zones' list: the chosen one's row clicked, then its Respawn button.
                var menu = MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>();
                var safezones = Gui.InGameScreensTests.Descendants(menu).OfType<MyGuiControlListbox>().Single(l => l.Items.Count == 2);
                Gui.InGameScreensTests.ClickRow(safezones, MyMedievalPlanetRespawnComponent.Static.ClientData.GetAllRespawns<Medieval.Entities.Components.MySafezoneRespawnLocation>().IndexOf(chosen));
                Gui.InGameScreensTests.Press((IMyGuiControlsParent)safezones.Parent, "Respawn");
                run.Frames(1);

                var character = session.LocalCharacter;
                Assert.NotSame(dead, character);
                Assert.True(character.Components.Get<MyEntityStatComponent>().GetHealth().Current > 0);
                Assert.True(Vector3D.Distance(zone, character.GetPosition()) < 10);
                run.Frames(100);
            }
        }

        // A bed placed from the toolbar and used (E) is the player's; with a safe zone in the world too, the dead player chooses the
        // bed on the respawn menu's bed part (Next bed, then Respawn) and gets the new character there.
        [Fact]
        public void AfterDeathThePlayerChoosesTheirBedAndRespawnsThere()
        {
            using var run = GameRun.Start(new[] { "Building.xml", "Respawn.xml" }, "-quicklaunch");
            run.Frames(2);
            var session = MySession.Static;
            session.LocalCharacter.GetInventory().AddItems(new MyDefinitionId(typeof(VRage.ObjectBuilders.Inventory.MyObjectBuilder_InventoryItem), "Timber"), 1);
            MyModels.GetModel(@"Models\Bed.mwm").Dummies["ownership"] = new MyModelDummy { Name = "ownership", Matrix = Matrix.Identity };
            var grid = ToolsTests.PlaceFromToolbar(run, "bed");
            var bed = grid.GetBlockWorldMatrix(grid.GetFirstBlock()).Translation;
            ToolsTests.WalkUpTo(run, session.LocalCharacter, bed);
            Gui.InGameScreensTests.Tap(run, VRage.Input.Devices.Keyboard.MyKeys.E);
            session.Scene.LoadEntity(new MyObjectBuilder_EntityBase
            {
                EntityDefinitionId = new SerializableDefinitionId(typeof(MyObjectBuilder_EntityBase), "Safezone"),
                PositionAndOrientation = new MyPositionAndOrientation(new Vector3D(0, 1000, 0), Vector3.Forward, Vector3.Up),
            });

            session.LocalCharacter.Components.Get<MyEntityStatComponent>().GetHealth().Current = 0;
            run.Frames(1);
            Assert.Equal(2, MyMedievalPlanetRespawnComponent.Static.ClientData.RespawnLocations.Count);
            var next = Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<MyContextMenuScreen>()).OfType<MyGuiControlImageButton>().Single(b => b.Text == "Next bed");
            Gui.InGameScreensTests.Click(next);
            Gui.InGameScreensTests.Press((IMyGuiControlsParent)next.Parent, "Respawn");
            run.Frames(1);
            Assert.True(Vector3D.Distance(bed, session.LocalCharacter.GetPosition()) < 10);
        }
    }
}
