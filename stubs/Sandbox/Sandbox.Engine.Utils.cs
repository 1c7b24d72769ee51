// Stand-in for the engine's Sandbox.Engine.Utils: joining a listed game, which an offline game service cannot do; a debug clipboard text; a random direction within an angle of a vector.
using System;
using VRage.GameServices;
using VRageMath;

namespace Sandbox.Engine.Utils
{
    public static class MyJoinGameHelper
    {
        public static void JoinGame(MyGameServerItem server) { }

        public static void JoinGame(IMyLobby lobby, bool isClientHosted = false) { }
    }

    public static class MyTomasInputComponent
    {
        public static string ClipboardText { get; set; }
    }

    public static class MyUtilRandomVector3ByDeviatingVector
    {
        private static readonly Random s_random = new Random();

        public static Vector3 GetRandom(Vector3 originalVector, float maxAngle)
        {
            if (maxAngle == 0)
                return originalVector;
            var axis = Vector3.CalculatePerpendicularVector(originalVector);
            var tilt = Matrix.CreateFromAxisAngle(axis, (float)s_random.NextDouble() * maxAngle);
            var spin = Matrix.CreateFromAxisAngle(Vector3.Normalize(originalVector), (float)(s_random.NextDouble() * 2 * Math.PI));
            return Vector3.TransformNormal(Vector3.TransformNormal(originalVector, tilt), spin);
        }
    }
}
