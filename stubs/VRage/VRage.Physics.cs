// Stand-in for the engine's VRage.Physics: physics constants, collision layers, contact events and shape queries; with nothing simulated, queries find no bodies.
using System.Collections.Generic;
using Havok;
using VRage.Game.Entity;
using VRageMath;

namespace VRage.Physics
{
    public static class MyPhysics
    {
        public static float PhysicsConvexRadius = 0.05f;

        public static class CollisionLayers
        {
            public const int DefaultCollisionLayer = 0;
            public const int StaticCollisionLayer = 13;
            public const int VoxelCollisionLayer = 28;
            public const int CharacterCollisionLayer = 18;
            public const int NoCollisionLayer = 19;
        }

        public struct HkContactPointEvent
        {
            public HkRigidBody BodyA;
            public HkRigidBody BodyB;
            public Vector3 Position;
            public Vector3 Normal;
            public float SeparatingVelocity;

            public MyEntity GetOtherEntity(MyEntity entity)
            {
                var a = new HkHitInfo { Body = BodyA }.GetHitEntity();
                return a == entity ? new HkHitInfo { Body = BodyB }.GetHitEntity() : a;
            }
        }

        public struct MyContactPointEvent
        {
            public HkContactPointEvent ContactPointEvent;
            public Vector3D Position;
            public Vector3 Normal;
            public float SeparatingVelocity;
        }

        public static void GetPenetrationsShape(HkShape shape, ref Vector3D translation, ref Quaternion rotation, List<HkBodyCollision> results, int filter = 0) { }

        public static void GetPenetrationsShape(HkShape shape, ref Vector3D translation, ref Quaternion rotation, List<HkBodyCollision> results, VRage.Components.Session.MyEntityQueryType queryType) { }
    }
}
