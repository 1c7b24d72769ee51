using System.Linq;
using Sandbox.Game.World;
using VRage.Game;
using VRage.Game.Models;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.Input.Devices.Mouse;
using VRage.Models;
using VRage.ObjectBuilders.Inventory;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    public class JackhammerTests
    {
        // A masonry block (tests/Data/Jackhammer.xml) whose model is four pieces, each inside the one before (the aim at its centre meets
        // the outermost left), placed from the toolbar; the jackhammer, taken up, does nothing on the bare ground. On the block its secondary
        // removes a piece, its primary chips one off as a loose piece, and with Ctrl held its primary chips off the rest and the block leaves the grid.
        [Fact]
        public void AJackhammerChipsPiecesOffABlock()
        {
            var model = Masonry();
            using var run = GameRun.Start(new[] { "Building.xml", "Jackhammer.xml" }, "-quicklaunch");
            run.Frames(2);
            var character = MySession.Static.LocalCharacter;
            character.GetInventory().AddItems(new MyDefinitionId(typeof(MyObjectBuilder_InventoryItem), "Timber"), 1);
            var grid = ToolsTests.PlaceFromToolbar(run, "masonry");
            var block = grid.GetFirstBlock();
            ToolsTests.TakeUp(run, "Jackhammer");
            int Loose() => MySession.Static.Scene.Entities.Count(e => e.Model != null && e.Model != model && e.Model.AssetName.StartsWith(@"Models\Masonry") && e.Physics is { IsStatic: false });
            int Left() => ((MyFracturedCompoundModel)block.Model).EnabledModelPartsCount;

            ToolsTests.LookAt(character, character.PositionComp.GetPosition() + character.WorldMatrix.Forward * 3);
            var entities = MySession.Static.Scene.Entities.Count();
            ToolsTests.Click(run);
            Assert.Equal(entities, MySession.Static.Scene.Entities.Count());
            Assert.Same(model, block.Model);

            ToolsTests.WalkUpTo(run, character, grid.GetBlockWorldMatrix(block).Translation);
            ToolsTests.Click(run, MyMouseButtons.Right);
            Assert.Equal((0, 3), (Loose(), Left()));
            ToolsTests.Click(run);
            Assert.Equal((1, 2), (Loose(), Left()));
            MyInput.Static.SetKey(MyKeys.LeftControl, true);
            ToolsTests.Click(run);
            MyInput.Static.SetKey(MyKeys.LeftControl, false);
            Assert.Equal((3, 0), (Loose(), Left()));
            Assert.Equal(0, grid.BlockCount);
        }

        // The masonry block's model: four pieces, each inside the one before.
        internal static MyModel Masonry()
        {
            var model = MyModels.GetModel(@"Models\Masonry.mwm");
            model.ModelParts.Clear();
            for (var i = 0; i < 4; i++)
            {
                var piece = MyModels.GetModel($@"Models\Masonry{i}.mwm");
                piece.BoundingBox = new BoundingBox(new Vector3(-1.25f + 0.25f * i), new Vector3(1.25f - 0.25f * i));
                model.ModelParts.Add(new MyModelPart(piece, Matrix.Identity));
            }
            return model;
        }
    }
}
