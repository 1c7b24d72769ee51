using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Medieval.Entities.Components.Grid;
using Medieval.GUI.Ingame.Blueprints;
using Sandbox.Game.World;
using Sandbox.Graphics.GUI;
using VRage.Components.Entity.CubeGrid;
using VRage.Input.Devices.Keyboard;
using VRage.Logging;
using VRage.Utils;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    public class BlueprintTests
    {
        // A timber frame placed by an admin (Building.xml) is walked up to and copied by the copy key (C); its paste ghost follows
        // the aim to the ground behind. The blueprint key (N) saves the copy in the local blueprint folder, and the Blueprints
        // screen lists it by its name, its details on top; a description typed there and saved is in its file. Their Place click
        // pastes nothing yet; the blueprint is pasted where the player then aims and clicks.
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
            var detail = MyScreenManager.GetFirstScreenOfType<MyBlueprintDetailScreen>();
            Gui.InGameScreensTests.Click(Gui.InGameScreensTests.Descendants(detail).OfType<MyGuiControlMultilineEditableText>().Single());
            Gui.InGameScreensTests.Type(run, "Four posts");
            Gui.InGameScreensTests.Press(detail, VRage.MyTexts.GetString(MyCommonTexts.ScreenMenuButtonSave));
            Assert.Contains("<Description>Four posts</Description>", File.ReadAllText(Path.Combine(card.Blueprint.Folder, "bp.sbc")));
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

        // Three blueprints made in one session (N, their screens closed by Escape) get three folders of their own. One picked from B
        // has Place enabled and is pasted where aimed; picked again, it is pasted elsewhere: both grids stand, each block with its
        // building state, and no error is logged. Renamed (title typed, Save) and deleted (Yes), B no longer lists it;
        // the others, made by this game, it shows as up to date.
        [Fact]
        public void BlueprintsAreMadeAndPlacedAgainThenRenamedAndDeleted()
        {
            using var run = GameRun.Start(new[] { "Building.xml" }, "-quicklaunch");
            run.Frames(2);
            Gui.InGameScreensTests.ToggleAdminMode(run);
            var character = MySession.Static.LocalCharacter;
            var frame = ToolsTests.PlaceFromToolbar(run, "timber");
            Gui.InGameScreensTests.Tap(run, MyKeys.D1);
            ToolsTests.WalkUpTo(run, character, frame.GetBlockWorldMatrix(frame.GetFirstBlock()).Translation);
            Gui.InGameScreensTests.Tap(run, MyKeys.C);
            var folders = new List<string>();
            for (var i = 0; i < 3; i++)
            {
                Gui.InGameScreensTests.Tap(run, MyKeys.N);
                folders.Add(MyScreenManager.GetFirstScreenOfType<MyBlueprintDetailScreen>().Blueprint.Folder);
                Gui.InGameScreensTests.Tap(run, MyKeys.Escape);
                Gui.InGameScreensTests.Tap(run, MyKeys.Escape);
            }
            Assert.Equal(3, folders.Distinct().Count(f => File.Exists(Path.Combine(f, "bp.sbc"))));
            Assert.Null(MyScreenManager.GetFirstScreenOfType<MyBlueprintScreen>());

            MyBlueprintDetailScreen Pick()
            {
                Gui.InGameScreensTests.Tap(run, MyKeys.B);
                Gui.InGameScreensTests.Click(Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<MyBlueprintScreen>()).OfType<MyBlueprintControl>().Single(c => c.Blueprint.Folder == folders[0]));
                return MyScreenManager.GetFirstScreenOfType<MyBlueprintDetailScreen>();
            }
            var errors = new List<string>();
            Action<MyLogSeverity, string> onLine = (severity, message) => { if (severity >= MyLogSeverity.Error) errors.Add(message); };
            MyLog.Default.LineWritten += onLine;
            var here = character.WorldMatrix;
            foreach (var side in new[] { here.Right, here.Left })
            {
                var place = Gui.InGameScreensTests.Descendants(Pick()).OfType<MyGuiControlImageButton>().Single(b => b.Text == VRage.MyTexts.GetString(MyMedievalTexts.BlueprintDetailScreen_PlaceButton));
                Assert.True(place.Enabled);
                Gui.InGameScreensTests.Click(place);
                ToolsTests.LookAt(character, here.Translation + here.Backward * 8 + side * 5);
                run.Frames(2);
                ToolsTests.Click(run);
            }
            MyLog.Default.LineWritten -= onLine;
            Assert.Empty(errors);
            var grids = MySession.Static.Scene.Entities.Where(e => !e.HasTag(VRage.Definitions.Grid.MyGridFamilyDefinition.GhostGridTag))
                .Select(e => e.Components.Get<MyGridDataComponent>()).Where(g => g != null && g != frame).ToArray();
            Assert.Equal(2, grids.Length);
            Assert.True(Vector3D.Distance(grids[0].Entity.PositionComp.GetPosition(), grids[1].Entity.PositionComp.GetPosition()) > 5);
            Assert.All(grids, g => Assert.All(g.Blocks, b => Assert.NotNull(g.Entity.Components.Get<MyGridBuildingComponent>().GetBlockState(b.Id))));

            var detail = Pick();
            var title = Gui.InGameScreensTests.Descendants(detail).OfType<MyGuiControlTextbox>().First(t => t.Text == detail.Blueprint.Title);
            Gui.InGameScreensTests.Click(title);
            Gui.InGameScreensTests.Type(run, new string('\b', title.Text.Length) + "Tower");
            Gui.InGameScreensTests.Press(detail, VRage.MyTexts.GetString(MyCommonTexts.ScreenMenuButtonSave));
            Assert.Equal("Tower", Path.GetFileName(detail.Blueprint.Folder));
            Gui.InGameScreensTests.Press(detail, VRage.MyTexts.GetString(MyCommonTexts.Blueprint_Delete));
            Gui.InGameScreensTests.Press(MyScreenManager.GetFirstScreenOfType<Sandbox.Game.GUI.MyMessageBox>(), VRage.MyTexts.GetString(MyCommonTexts.Yes));
            Gui.InGameScreensTests.Tap(run, MyKeys.Escape);
            Gui.InGameScreensTests.Tap(run, MyKeys.B);
            Assert.Equal(new[] { folders[1], folders[2] }, Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<MyBlueprintScreen>()).OfType<MyBlueprintControl>()
                .Select(c => c.Blueprint.Folder).OrderBy(f => f));
            Assert.All(Gui.InGameScreensTests.Descendants(MyScreenManager.GetFirstScreenOfType<MyBlueprintScreen>()).OfType<MyBlueprintControl>(),
                c => Assert.Contains(Gui.InGameScreensTests.Descendants(c).OfType<MyGuiControlImageButton>(), b => b.Icon.Normal == "Blueprint_Version_UpToDate"));
            Directory.Delete(Path.GetDirectoryName(folders[1]), true);
        }
    }
}
