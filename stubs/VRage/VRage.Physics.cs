// Stand-in for the engine's VRage.Physics: physics constants, collision layers, contact events and shape queries; a shape's penetrations are the bodies in the simulation whose entity's turned box its box overlaps.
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

        // The bodies in the simulation (enabled, voxel maps aside) whose entity's turned box a shape's box (a sphere's cube, a point
        // for another) at the translation and rotation overlaps.
        public static void GetPenetrationsShape(HkShape shape, ref Vector3D translation, ref Quaternion rotation, List<HkBodyCollision> results, int filter = 0)
        {
            results.Clear();
            var half = shape is HkBoxShape box ? box.HalfExtents : new Vector3(shape is HkSphereShape sphere ? sphere.Radius : 0);
            var query = new OrientedBoundingBoxD(translation, half, rotation);
            foreach (var scene in VRage.Scene.MyScene.ActiveScenes)
                foreach (var entity in scene.Entities)
                {
                    var physics = entity.Physics;
                    if (physics?.RigidBody != null && physics.Enabled && entity is not Sandbox.Game.Entities.MyVoxelBase
                        && new OrientedBoundingBoxD(entity.PositionComp.LocalAABB, entity.PositionComp.WorldMatrix).Intersects(ref query))
                        results.Add(new HkBodyCollision { Body = physics.RigidBody });
                }
        }

        public static void GetPenetrationsShape(HkShape shape, ref Vector3D translation, ref Quaternion rotation, List<HkBodyCollision> results, VRage.Components.Session.MyEntityQueryType queryType) { }
    }
}
