using System;
using Medieval.GameSystems;
using Sandbox.Engine.Utils;
using Sandbox.Game.Entities;
using Sandbox.Game.EntityComponents.Character;
using VRage.Game;
using VRage.Game.Entity;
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
        // An entity of the container (a unit box) laid on the ground 1.2 m before the character.
        internal static MyEntity Lay(string container)
        {
            var character = MySession.Static.LocalCharacter;
            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(character.PositionComp.GetPosition());
            var ground = planet.GetClosestSurfacePointGlobal(character.PositionComp.GetPosition() + character.WorldMatrix.Forward * 1.2);
            var entity = MySession.Static.Scene.CreateEntity(new MyDefinitionId(typeof(MyObjectBuilder_EntityBase), container));
            entity.PositionComp.SetWorldMatrix(MatrixD.CreateWorld(ground + character.WorldMatrix.Up * 0.5, character.WorldMatrix.Forward, character.WorldMatrix.Up));
            MySession.Static.Scene.ActivateEntity(entity);
            return entity;
        }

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
            var crate = Lay("Crate");
            var ground = crate.PositionComp.GetPosition() - character.WorldMatrix.Up * 0.5;
            var manipulation = MySession.Static.Components.Get<MyManipulationComponent>();
            ToolsTests.LookAt(character, crate.PositionComp.GetPosition());

            MyInput.Static.SetMouseButton(MyMouseButtons.Left, true);
            run.Frames(1);
            Assert.True(manipulation.IsManipulating(MySession.Static.LocalHumanPlayer.Id));
            Assert.False(crate.Physics.Enabled);
            // A rotate key (Home) held for half a second turns it a quarter turn (180° a second); the other of the pair (End) turns it back.
            var before = crate.WorldMatrix;
            foreach (var key in new[] { MyKeys.Home, MyKeys.End })
            {
                MyInput.Static.SetKey(key, true);
                run.Frames(30);
                MyInput.Static.SetKey(key, false);
                var now = crate.WorldMatrix;
                // The trace of the turn: 1 + 2 cos of its angle.
                Assert.Equal(key == MyKeys.Home ? 1 : 3, Vector3D.Dot(before.Right, now.Right) + Vector3D.Dot(before.Up, now.Up) + Vector3D.Dot(before.Forward, now.Forward), 2);
            }
            // The distance keys held for a second carry it further from the eyes (OemPeriod), then back (OemComma), at 0.15 m a second.
            double Away() => Vector3D.Distance(crate.PositionComp.GetPosition(), MyCameraHeadHelper.GetHeadMatrix(character).Translation);
            var away = Away();
            foreach (var key in new[] { MyKeys.OemPeriod, MyKeys.OemComma })
            {
                MyInput.Static.SetKey(key, true);
                run.Frames(60);
                MyInput.Static.SetKey(key, false);
                Assert.Equal(key == MyKeys.OemPeriod ? away + 0.15 : away, Away(), 3);
            }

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

        // With nothing in hand, a right click on the crate ties a rope to it (manipulated, not held); walking away pulls it along
        // after the character, and a second right click lets it go.
        [Fact]
        public void ARightClickTiesARopeThatPullsTheCrateAlong()
        {
            using var run = GameRun.Start(new[] { "Crate.xml" }, "-quicklaunch");
            run.Frames(3);
            var character = MySession.Static.LocalCharacter;
            var crate = Lay("Crate");
            var manipulation = MySession.Static.Components.Get<MyManipulationComponent>();
            var player = MySession.Static.LocalHumanPlayer.Id;
            ToolsTests.LookAt(character, crate.PositionComp.GetPosition());

            ToolsTests.Click(run, MyMouseButtons.Right);
            Assert.True(manipulation.IsManipulating(player));
            Assert.True(crate.Physics.Enabled);
            var start = crate.PositionComp.GetPosition();
            ToolsTests.Turn(character, Math.PI, 0);
            MyInput.Static.SetKey(MyKeys.W, true);
            run.Frames(60);
            MyInput.Static.SetKey(MyKeys.W, false);
            var distance = Vector3D.Distance(crate.PositionComp.GetPosition(), character.PositionComp.GetPosition());
            Assert.True(Vector3D.Dot(crate.PositionComp.GetPosition() - start, character.WorldMatrix.Forward) > 3);
            Assert.InRange(distance, 1, 2);

            ToolsTests.Click(run, MyMouseButtons.Right);
            Assert.False(manipulation.IsManipulating(player));
            var pulled = crate.PositionComp.GetPosition();
            MyInput.Static.SetKey(MyKeys.W, true);
            run.Frames(30);
            MyInput.Static.SetKey(MyKeys.W, false);
            Assert.Equal(pulled, crate.PositionComp.GetPosition());
            Assert.True(Vector3D.Distance(pulled, character.PositionComp.GetPosition()) > distance + 1);
        }
    }
}
