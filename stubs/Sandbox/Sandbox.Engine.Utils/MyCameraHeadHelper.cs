// Stand-in for the engine's Sandbox.Engine.Utils: the head matrix of a character, at its eyes above its feet and turned up or down by its head pitch (no head bone).
using Sandbox.Game.EntityComponents.Character;
using VRage.Game.Entity;
using VRageMath;

namespace Sandbox.Engine.Utils
{
    public static class MyCameraHeadHelper
    {
        // No data gives the place of the head (the model and its bones are art the stand-in lacks): the eyes of a standing person above the feet.
        private const float EyeHeight = 1.6f;

        public static MatrixD GetHeadMatrix(MyEntity entity)
        {
            if (entity == null)
                return MatrixD.Identity;
            var world = entity.WorldMatrix;
            var movement = entity.Components.Get<MyCharacterMovementComponent>();
            if (movement == null)
                return world;
            var head = MatrixD.CreateRotationX(movement.HeadPitch) * world;
            head.Translation = world.Translation + world.Up * EyeHeight;
            return head;
        }

        public static MatrixD GetLocalCharacterHeadMatrix(bool includeCameraOffset = true) => GetHeadMatrix(VRage.Session.MySession.Static?.LocalCharacter);
    }
}
