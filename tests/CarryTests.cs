using System;
using Medieval.GameSystems;
using Sandbox.Engine.Utils;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents.Character;
using VRage.Game;
using VRage.Input;
using VRage.Input.Devices.Keyboard;
using VRage.Input.Devices.Mouse;
using VRage.ObjectBuilders;
using VRage.Session;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    public class CarryTests
    {
        // With no tool on the toolbar, the primary action's button (as a player presses it) picks up the crate that the character
        // looks down at; looking up, the character carries it before its eyes as it walks, lets go while walking, and the crate
        // flies on and comes down on the ground beyond the point of release.
        [Fact]
        public void ACrateIsPickedUpCarriedAndThrown()
        {
            using var run = GameRun.Start(new[] { "Crate.xml" }, "-quicklaunch");
            run.Frames(3);
            var character = MySession.Static.LocalCharacter;
            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(character.PositionComp.GetPosition());
            var ground = planet.GetClosestSurfacePointGlobal(character.PositionComp.GetPosition() + character.WorldMatrix.Forward * 1.2);
            var crate = MySession.Static.Scene.CreateEntity(new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), "Crate"));
            crate.PositionComp.SetWorldMatrix(MatrixD.CreateWorld(ground + character.WorldMatrix.Up * 0.5, character.WorldMatrix.Forward, character.WorldMatrix.Up));
            MySession.Static.Scene.ActivateEntity(crate);
            var manipulation = MySession.Static.Components.Get<MyManipulationComponent>();
            ToolsTests.LookAt(character, crate.PositionComp.GetPosition());

            MyInput.Static.SetMouseButton(MyMouseButtons.Left, true);
            run.Frames(1);
            Assert.True(manipulation.IsManipulating(MySession.Static.LocalHumanPlayer.Id));
            Assert.False(crate.Physics.Enabled);

            ToolsTests.Turn(character, 0, 0);
            MyInput.Static.SetKey(MyKeys.W, true);
            run.Frames(30);
            var released = crate.PositionComp.GetPosition();
            var head = MyCameraHeadHelper.GetHeadMatrix(character);
            Assert.Equal(0, Vector3D.Dot(released - head.Translation, head.Up), 1);
            Assert.True(Vector3D.Dot(released - ground, character.WorldMatrix.Forward) > 1.5);

            MyInput.Static.SetMouseButton(MyMouseButtons.Left, false);
            run.Frames(1);
            MyInput.Static.SetKey(MyKeys.W, false);
            Assert.False(manipulation.IsManipulating(MySession.Static.LocalHumanPlayer.Id));
            Assert.True(crate.Physics.Enabled);
            run.Frames(60);
            Assert.Equal(Vector3.Zero, crate.Physics.LinearVelocity);
            Assert.InRange(Vector3D.Distance(crate.PositionComp.GetPosition(), planet.WorldMatrix.Translation) - planet.AverageRadius, 0.5, 0.5 * Math.Sqrt(2));
            Assert.True(Vector3D.Dot(crate.PositionComp.GetPosition() - released, character.WorldMatrix.Forward) > 1);
        }
    }
}
