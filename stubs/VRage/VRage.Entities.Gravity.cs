// Stand-in for the engine's VRage.Entities.Gravity: natural gravity pulls toward the closest planet's centre.
using Sandbox.Game.Entities;
using VRageMath;

namespace VRage.Entities.Gravity
{
    public static class MyGravityProviderSystem
    {
        public const float G = 9.81f;

        /// <summary>
        /// Always G toward the nearest planet at any height; the engine's gravity weakens farther
        /// out.
        /// </summary>
        public static Vector3 CalculateNaturalGravityInPoint(Vector3D worldPoint, bool replaceFakes = false)
        {
            var planet = MyGamePruningStructureSandbox.GetClosestPlanet(worldPoint);
            if (planet == null)
                return Vector3.Zero;
            var direction = planet.WorldMatrix.Translation - worldPoint;
            if (direction == Vector3D.Zero)
                return Vector3.Zero;
            return (Vector3)Vector3D.Normalize(direction) * G;
        }

        public static Vector3 CalculateTotalGravityInPoint(Vector3D worldPoint) => CalculateNaturalGravityInPoint(worldPoint);
    }
}
