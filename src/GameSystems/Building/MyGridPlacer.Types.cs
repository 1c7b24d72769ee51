/*
 * Nested types used by the grid placer: a server build reply carrying entity and block ids, a
 * reference number and a reason code, callback signatures for pasting start and end and for placer
 * activation, a private raytrace hit record, and the reply reason codes.
 */
#region Using Directives

using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Session;
using VRageMath;

#endregion

namespace Medieval.GameSystems.Building
{
    public partial class MyGridPlacer : MySessionComponent
    {
        public struct MyBuildServerResponse
        {
            public ulong[] EntityIds;
            public ulong[] BlockIds;
            public int RefNum;
            public ServerResponseReason Reason;
        }

        public delegate void PastingEnded(ServerResponseReason reason);

        public delegate void PastingStarted();

        public delegate void PlacerActivation(MyDefinitionId blockId);

        /// <summary>
        /// Result of one raytrace: the entity and block that were hit, the hit point in world space
        /// and its distance.
        /// </summary>
        private struct RaytraceHitData
        {
            public MyEntity Entity;
            public MyBlock Block;
            public MyBlock GeneratedBlock;
            public Vector3D WorldPos;
            public double Distance;
        }

        /// <summary>
        /// The numbers are written out so each reason keeps its value if members are reordered:
        /// pasting outcomes take 0 to 2, block placing 3 and 4, and the survival failure 5.
        /// </summary>
        public enum ServerResponseReason
        {
            PastingSuccess = 0,
            PastingFailed = 1,
            PastingFailedTooBig = 2,
            BlockPlacingSuccess = 3,
            BlockPlacingFailed = 4,
            SurvivalBuildFail = 5
        }
    }
}
