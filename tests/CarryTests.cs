using Medieval.GameSystems;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents.Character;
using VRage.Game;
using VRage.Input;
using VRage.Input.Devices.Mouse;
using VRage.ObjectBuilders;
using VRage.Session;
using VRageMath;
using Xunit;

namespace Medieval.Game.Tests
{
    public class CarryTests
    {
        // With no tool on the toolbar, the primary action's button (as a player presses it) picks up the crate
        // lying in front of the character; it follows the character as it walks and is let go where it was carried.
        [Fact]
        public void ACrateInFrontIsPickedUpCarriedAndLetGoOnTheGround()
        {
            using var run = GameRun.Start(new[] { "Crate.xml" }, "-quicklaunch");
            run.Frames(3);
            var character = MySession.Static.LocalCharacter;
            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(character.PositionComp.GetPosition());
            var ground = planet.GetClosestSurfacePointGlobal(character.PositionComp.GetPosition() + character.WorldMatrix.Forward * 1.2);
            var crate = MySession.Static.Scene.CreateEntity(new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), "Crate"));
            crate.PositionComp.SetPosition(ground + Vector3D.Normalize(ground - planet.WorldMatrix.Translation) * 0.5);
            MySession.Static.Scene.ActivateEntity(crate);
            var start = crate.PositionComp.GetPosition();
            var offset = start - character.PositionComp.GetPosition();
            var manipulation = MySession.Static.Components.Get<MyManipulationComponent>();

            MyInput.Static.SetMouseButton(MyMouseButtons.Left, true);
            run.Frames(1);
            Assert.True(manipulation.IsManipulating(MySession.Static.LocalHumanPlayer.Id));
            Assert.False(crate.Physics.Enabled);

            var movement = character.Components.Get<MyCharacterMovementComponent>();
            movement.MoveIndicator = Vector3.Forward;
            run.Frames(30);
            movement.MoveIndicator = Vector3.Zero;
            run.Frames(1);
            Assert.True(Vector3D.Distance(crate.PositionComp.GetPosition(), start) > 1.5);
            Assert.True(Vector3D.Distance(crate.PositionComp.GetPosition() - character.PositionComp.GetPosition(), offset) < 0.01);

            MyInput.Static.SetMouseButton(MyMouseButtons.Left, false);
            run.Frames(10);
            Assert.False(manipulation.IsManipulating(MySession.Static.LocalHumanPlayer.Id));
            Assert.True(crate.Physics.Enabled);
            Assert.Equal(planet.AverageRadius + 0.5, Vector3D.Distance(crate.PositionComp.GetPosition(), planet.WorldMatrix.Translation), 2);
            Assert.True(Vector3D.Distance(crate.PositionComp.GetPosition(), start) > 1.5);
        }
    }
}
