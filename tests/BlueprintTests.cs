using System.IO;
using System.Linq;
using Medieval.GUI.Ingame.Blueprints;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage.Components.Entity.CubeGrid;
using VRage.Input.Devices.Keyboard;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    public class BlueprintTests
    {
        // A timber frame placed by an admin (Building.xml) is walked up to and copied by the copy key (C); its paste ghost follows
        // the aim to the ground behind. The blueprint key (N) saves the copy in the local blueprint folder, and the Blueprints
        // screen lists it by its name, its details on top. Their Place click pastes nothing yet; the blueprint is pasted where
        // the player then aims and clicks.
        [Fact]
        public void AGridCopiedAndMadeABlueprintIsListedByItsNameAndPastedWhereAimed()
        {
            using var run = GameRun.Start(new[] { "Building.xml" }, "-quicklaunch");
            run.Frames(2);
            Gui.InGameScreensTests.ToggleAdminMode(run);
            var character = MySession.Static.LocalCharacter;
            var frame = ToolsTests.PlaceFromToolbar(run, "timber");
            Gui.InGameScreensTests.Tap(run, MyKeys.D1); // the frame put away
            ToolsTests.WalkUpTo(run, character, frame.GetBlockWorldMatrix(frame.GetFirstBlock()).Translation);
            Gui.InGameScreensTests.Tap(run, MyKeys.C);
            var here = character.WorldMatrix;
            ToolsTests.LookAt(character, here.Translation + here.Backward * 8);
            run.Frames(2);

            Gui.InGameScreensTests.Tap(run, MyKeys.N);
            var card = Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<MyBlueprintScreen>()).OfType<MyBlueprintControl>().Single();
            Assert.True(File.Exists(Path.Combine(card.Blueprint.Folder, "bp.sbc")));
            Assert.Equal(Path.GetFileName(card.Blueprint.Folder), card.Blueprint.Title);
            run.Frames(3); // its data loaded
            MyGridDataComponent[] Grids() => MySession.Static.Scene.Entities.Where(e => !e.HasTag(VRage.Definitions.Grid.MyGridFamilyDefinition.GhostGridTag))
                .Select(e => e.Components.Get<MyGridDataComponent>()).Where(g => g != null).ToArray();
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<MyBlueprintDetailScreen>(), VRage.MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_PlaceButton));
            Assert.Equal(new[] { frame }, Grids());

            var aim = here.Translation + here.Backward * 8 + here.Right * 5;
            ToolsTests.LookAt(character, aim);
            run.Frames(2);
            ToolsTests.Click(run);
            var pasted = Grids().Single(g => g != frame);
            Assert.True(Vector3D.Distance(pasted.Entity.PositionComp.GetPosition(), aim) < 2 * pasted.Size);
            Directory.Delete(card.Blueprint.Folder, true);
        }
    }
}
