// Stand-in for the engine's Sandbox.Engine.Physics: ray and shape casts against the bounds of entities that have a body (shapes' and rays' against their boxes turned as they are), entered from outside, and against voxel maps' content, and the physics body (a character's too) that keeps its rigid body (a box of its entity when made from a container definition) and is saved fixed or not; the only motion simulated is a dynamic body's: taken out of the simulation, it follows what moves its entity, and put back it flies on and falls under natural gravity until its box rests on the planet's surface or on top of another body's box; a rope that a body holds drags the dynamic body tied to it along the ground once stretched; a phantom's body is entered by each body whose box comes into its volume, and left as it goes out.
using System.Collections.Generic;
using System.Linq;
using Havok;
using VRage.Components.Physics;
using VRage.Game.Entity;
using VRageMath;

namespace Sandbox.Engine.Physics
{
    public static class MyPhysicsSandbox
    {
        public struct HitInfo
        {
            public Vector3D Position;
            public HkHitInfo HkHitInfo;

            public HitInfo(HkHitInfo hkHitInfo, Vector3D position)
            {
                HkHitInfo = hkHitInfo;
                Position = position;
            }
        }

        // The bodies of the active scenes' entities whose boxes (turned as they are) the ray enters (from outside), nearest first.
        public static void CastRay(Vector3D from, Vector3D to, List<HitInfo> toList, int raycastFilterLayer = 0)
        {
            toList.Clear();
            var line = new LineD(from, to);
            var hits = new List<(double Distance, HitInfo Hit)>();
            foreach (var scene in VRage.Scene.MyScene.ActiveScenes)
                foreach (var entity in scene.Entities)
                {
                    var box = (BoundingBoxD)entity.PositionComp.LocalAABB;
                    var inv = entity.PositionComp.WorldMatrixNormalizedInv;
                    var local = new LineD(Vector3D.Transform(from, inv), Vector3D.Transform(to, inv));
                    if (entity.Physics == null || box.Contains(local.From) != ContainmentType.Disjoint || !box.Intersects(ref local, out var distance))
                        continue;
                    var position = from + line.Direction * distance;
                    hits.Add((distance, new HitInfo(new HkHitInfo { Body = new HkRigidBody { UserObject = entity.Physics }, Position = (Vector3)position, Normal = (Vector3)(-line.Direction), HitFraction = (float)(distance / line.Length) }, position)));
                }
            toList.AddRange(hits.OrderBy(h => h.Distance).Select(h => h.Hit));
        }

        public static HitInfo? CastRay(Vector3D from, Vector3D to, int raycastCollisionFilterLayer = 0)
        {
            var transform = MatrixD.CreateTranslation(from);
            return CastShapeReturnContactBodyData(to, HkShape.Empty, ref transform, (uint)raycastCollisionFilterLayer);
        }

        public static bool CastRay(Vector3D from, Vector3D to, out HitInfo hitInfo, uint raycastCollisionFilterLayer, bool ignoreConvexShape)
        {
            hitInfo = CastRay(from, to, (int)raycastCollisionFilterLayer) ?? default;
            return hitInfo.HkHitInfo.Body != null;
        }

        // A shape (a point for none) moved from the transform to a point meets the bodies whose boxes (turned as they are), grown by its reach, its centre's
        // path enters from outside, and the voxel maps where a point of its hull (a box's corners, a sphere's point ahead) first meets
        // their content, a ray where it crosses their surface (out of the content when it starts inside); nearest first, each body once.
        private static List<HitInfo> Sweep(Vector3D to, HkShape shape, ref MatrixD transform)
        {
            var from = transform.Translation;
            var move = to - from;
            var points = new List<Vector3D>();
            float reach = 0;
            if (shape is HkBoxShape box)
            {
                reach = box.HalfExtents.Length();
                foreach (var corner in new BoundingBoxD(-(Vector3D)box.HalfExtents, box.HalfExtents).GetCorners())
                    points.Add(Vector3D.Transform(corner, transform));
            }
            else if (shape is HkSphereShape sphere)
            {
                reach = sphere.Radius;
                points.Add(from + Vector3D.Normalize(move) * sphere.Radius);
            }
            else
                points.Add(from);
            var hits = new List<(double Fraction, HitInfo Hit)>();
            foreach (var scene in VRage.Scene.MyScene.ActiveScenes)
                foreach (var entity in scene.Entities)
                {
                    if (entity is Sandbox.Game.Entities.MyVoxelBase voxel)
                    {
                        HitInfo? first = null;
                        foreach (var point in points)
                        {
                            var path = new LineD(point, point + move);
                            Vector3D? contact = null;
                            if ((reach > 0 ? voxel.GetIntersectionWithLine(ref path, ref contact) : voxel.GetSurfaceCrossing(ref path, ref contact)) && (first == null || Vector3D.Distance(point, contact.Value) < first.Value.HkHitInfo.HitFraction * move.Length()))
                                first = new HitInfo(new HkHitInfo { Body = new HkRigidBody { UserObject = voxel }, Position = (Vector3)contact.Value, Normal = -(Vector3)Vector3D.Normalize(move), HitFraction = (float)(Vector3D.Distance(point, contact.Value) / move.Length()) }, contact.Value);
                        }
                        if (first != null)
                            hits.Add((first.Value.HkHitInfo.HitFraction, first.Value));
                        continue;
                    }
                    var bounds = ((BoundingBoxD)entity.PositionComp.LocalAABB).Inflate(reach);
                    var line = new LineD(from, to);
                    var inv = entity.PositionComp.WorldMatrixNormalizedInv;
                    var local = new LineD(Vector3D.Transform(from, inv), Vector3D.Transform(to, inv));
                    if (entity.Physics == null || bounds.Contains(local.From) != ContainmentType.Disjoint || !bounds.Intersects(ref local, out var distance))
                        continue;
                    var position = from + line.Direction * distance;
                    hits.Add((distance / line.Length, new HitInfo(new HkHitInfo { Body = new HkRigidBody { UserObject = entity.Physics }, Position = (Vector3)position, Normal = (Vector3)(-line.Direction), HitFraction = (float)(distance / line.Length) }, position)));
                }
            return hits.OrderBy(h => h.Fraction).Select(h => h.Hit).ToList();
        }

        public static float? CastShape(Vector3D to, HkShape shape, ref MatrixD transform, int filterLayer = 0, float extraPenetration = 0f) => null;

        public static HitInfo? CastShapeReturnContactBodyData(Vector3D to, HkShape shape, ref MatrixD transform, uint collisionFilter, float extraPenetration = 0f, bool ignoreConvexShape = true)
        {
            var hits = Sweep(to, shape, ref transform);
            return hits.Count > 0 ? hits[0] : (HitInfo?)null;
        }

        public static bool CastShapeReturnContactBodyDatas(Vector3D to, HkShape shape, ref MatrixD transform, uint collisionFilter, float extraPenetration, List<HitInfo> result, bool ignoreConvexShape = true)
        {
            result.Clear();
            result.AddRange(Sweep(to, shape, ref transform));
            return result.Count > 0;
        }

        public static void GetPenetrationsBox(ref Vector3 halfExtents, ref Vector3D translation, ref Quaternion rotation, List<HkBodyCollision> result, int filter) { }

        public static bool IsPenetratingShapeShape(HkShape shape1, ref MatrixD transform1, HkShape shape2, ref MatrixD transform2) => false;
    }

    public static class MyPhysicsHelper
    {
        // The world is one cluster centred on the origin, so cluster space is world space.
        public static Vector3 WorldToCluster(MyPhysicsComponentBase physics, Vector3D worldPosition) => (Vector3)worldPosition;
    }

    public static class MyPhysicsDebugDraw
    {
        public static void DrawCollisionShape(HkShape shape, MatrixD worldMatrix, float alpha, ref int shapeIndex, string customText = null, bool isPhantom = false) => shapeIndex++;
    }

    public class MyRagdollPhysics : MyPhysicsBody
    {
        public MyRagdollPhysics(MyEntity entity, RigidBodyFlag flags) : base(entity, flags) { }
    }

    public class MyCharacterPhysics : MyPhysicsBody
    {
        public MyCharacterPhysics(MyEntity entity, RigidBodyFlag flags) : base(entity, flags) { }

        public HkRigidBody GetRigidBody() => RigidBody;
    }

    public class MyObjectBuilder_PhysicsBodyComponent : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent
    {
        public bool IsStatic;
    }

    [VRage.Game.Components.MyComponent(typeof(MyObjectBuilder_PhysicsBodyComponent))]
    public class MyPhysicsBody : MyPhysicsComponentBase
    {
        // Made for an entity: it is that entity's body (its Entity) before it is added to any container.
        public MyPhysicsBody(MyEntity entity, RigidBodyFlag flags)
        {
            Flags = flags;
            Container = entity?.Components;
        }

        // Its definition from the container (a character's physics definition) is the body's Definition.
        public override void Init(VRage.Game.MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            Definition = definition;
        }

        // Made from a container definition: a default body.
        protected MyPhysicsBody() : this(null, RigidBodyFlag.RBF_DEFAULT) { }

        // Saved, it keeps whether it is fixed: a fixed one is made fixed again.
        public override bool IsSerialized => true;

        public override VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            var builder = (MyObjectBuilder_PhysicsBodyComponent)base.Serialize(copy);
            builder.IsStatic = IsStatic;
            return builder;
        }

        public override void Deserialize(VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent builder)
        {
            if (((MyObjectBuilder_PhysicsBodyComponent)builder).IsStatic)
                Flags |= RigidBodyFlag.RBF_STATIC;
        }

        public HkSolverDeactivation InitialSolverDeactivation { get; set; }
        public HkRigidBody RigidBody2 { get; protected set; }

        private readonly List<HkConstraint> m_constraints = new List<HkConstraint>();

        public void AddConstraint(HkConstraint constraint)
        {
            m_constraints.Add(constraint);
            constraint.InWorld = true;
            VRage.Components.MyUpdateScheduler.Static.AddFixedUpdate(m_pull ??= Pull, VRage.Components.MyUpdatePriorityManager.Instance.GetPriority(typeof(VRage.Components.MyPhysicsUpdateProxy)));
        }

        public void RemoveConstraint(HkConstraint constraint)
        {
            m_constraints.Remove(constraint);
            constraint.InWorld = false;
        }

        private VRage.Components.MyFixedUpdate m_pull;

        // A rope held by this body pulls the dynamic body at its other end (A), a loose object's or a grid's, along once it is stretched
        // past its limit: that body is moved along the rope back to the limit, dragged over the planet's surface (resting on it).
        private void Pull()
        {
            if (m_constraints.Count == 0)
                VRage.Components.MyUpdateScheduler.Static.RemoveFixedUpdate(m_pull);
            foreach (var constraint in m_constraints)
            {
                var rope = constraint.ConstraintData as HkRopeConstraintData ?? (constraint.ConstraintData as HkMalleableConstraintData)?.Data as HkRopeConstraintData;
                if (rope == null || !(constraint.RigidBodyA.UserObject is MyPhysicsComponentBase pulled) || pulled.Entity == null || !pulled.Enabled || constraint.RigidBodyA.MotionType != HkMotionType.Dynamic)
                    continue;
                var matrix = pulled.Entity.PositionComp.WorldMatrix;
                var end = Vector3D.Transform(rope.PivotA, matrix);
                var anchor = Vector3D.Transform(rope.PivotB, ((MyPhysicsComponentBase)constraint.RigidBodyB.UserObject).GetWorldMatrix());
                var stretch = Vector3D.Distance(end, anchor) - rope.LinearLimit;
                if (stretch <= 0)
                    continue;
                matrix.Translation += Vector3D.Normalize(anchor - end) * stretch;
                var planet = Sandbox.Game.Entities.MyGamePruningStructureSandbox.GetClosestPlanet(matrix.Translation);
                if (planet != null)
                    matrix.Translation -= Vector3D.Normalize(matrix.Translation - planet.WorldMatrix.Translation) * HeightAboveSurface(pulled.Entity, planet, matrix);
                pulled.Entity.PositionComp.SetWorldMatrix(matrix);
            }
        }

        public virtual void Close()
        {
            m_constraints.Clear();
            RigidBody = null;
            RigidBody2 = null;
        }

        public virtual void CreateFromCollisionObject(HkShape shape, Vector3 center, MatrixD worldTransform, HkMassProperties? massProperties = null, int collisionFilter = 0)
        {
            var info = new HkRigidBodyCinfo
            {
                Shape = shape,
                Position = (Vector3)worldTransform.Translation + center,
                Rotation = Quaternion.CreateFromRotationMatrix(worldTransform),
                MotionType = (Flags & RigidBodyFlag.RBF_STATIC) != 0 ? HkMotionType.Fixed : (Flags & RigidBodyFlag.RBF_KINEMATIC) != 0 ? HkMotionType.Keyframed : HkMotionType.Dynamic,
                Mass = massProperties?.Mass ?? 0f,
            };
            RigidBody = new HkRigidBody(info) { UserObject = this, Layer = collisionFilter };
            Mass = info.Mass;
            IsStatic = info.MotionType == HkMotionType.Fixed;
            if (shape is HkBvShape { Child: HkPhantomCallbackShape })
                VRage.Components.MyUpdateScheduler.Static.AddFixedUpdate(m_detect ??= Detect, VRage.Components.MyUpdatePriorityManager.Instance.GetPriority(typeof(VRage.Components.MyPhysicsUpdateProxy)));
        }

        private VRage.Components.MyFixedUpdate m_detect;

        // A phantom (a bounding volume around a phantom callback shape) in the simulation: each other body (not a trigger nor a voxel
        // map) whose entity's box comes into the volume where the phantom's entity stands enters it, and leaves it when out again.
        private void Detect()
        {
            if (!(RigidBody?.GetShape() is HkBvShape { Child: HkPhantomCallbackShape phantom } volume) || Entity == null || Entity.Closed)
            {
                VRage.Components.MyUpdateScheduler.Static.RemoveFixedUpdate(m_detect);
                return;
            }
            var inside = new HashSet<HkRigidBody>();
            if (Enabled)
                foreach (var scene in VRage.Scene.MyScene.ActiveScenes)
                    foreach (var other in scene.Entities)
                        if (other.Physics is { Enabled: true, RigidBody: { } body } physics && physics != this && other is not Sandbox.Game.Entities.MyVoxelBase && (physics.Flags & RigidBodyFlag.RBF_TRIGGER) == 0
                            && volume.BoundingVolume.Overlaps(Entity.PositionComp.WorldMatrix, other.PositionComp.LocalAABB, other.PositionComp.WorldMatrix))
                            inside.Add(body);
            phantom.SetInside(inside);
        }

        public void ConvertToStatic()
        {
            IsStatic = true;
            if (RigidBody != null)
                RigidBody.MotionType = HkMotionType.Fixed;
        }

        public void ApplyImpulse(Vector3 impulse, Vector3D position) { }

        public virtual void OnMotion(HkRigidBody rbo, float step, bool fromParent) { }

        // Made from a container definition, it gets a dynamic body filling its entity's box when it enters the scene.
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            if (RigidBody == null && Entity != null)
                CreateFromCollisionObject(new HkBoxShape(Entity.PositionComp.LocalAABB.HalfExtents), Entity.PositionComp.LocalAABB.Center, Entity.PositionComp.WorldMatrix);
        }

        public override void Activate()
        {
            base.Activate();
            RigidBody?.Activate();
        }

        public override void Deactivate()
        {
            base.Deactivate();
            RigidBody?.Deactivate();
            m_followed = null;
            if (RigidBody != null && RigidBody.MotionType == HkMotionType.Dynamic && (Flags & RigidBodyFlag.RBF_TRIGGER) == 0)
                VRage.Components.MyUpdateScheduler.Static.AddFixedUpdate(m_step ??= Step, VRage.Components.MyUpdatePriorityManager.Instance.GetPriority(typeof(VRage.Components.MyPhysicsUpdateProxy)));
        }

        private VRage.Components.MyFixedUpdate m_step;
        private Vector3D? m_followed;

        // Let go where it is: a dynamic body falls to the planet's surface.
        internal void Release() => VRage.Components.MyUpdateScheduler.Static.AddFixedUpdate(m_step ??= Step, VRage.Components.MyUpdatePriorityManager.Instance.GetPriority(typeof(VRage.Components.MyPhysicsUpdateProxy)));

        // One physics step of a body that was taken out of the simulation: while out, its velocity is the motion that its entity
        // is given; back in, it moves with its velocity and natural gravity until its box comes down on the planet's surface.
        private void Step()
        {
            var entity = Entity;
            if (entity == null || !entity.InScene || RigidBody == null)
            {
                VRage.Components.MyUpdateScheduler.Static.RemoveFixedUpdate(m_step);
                return;
            }
            var dt = (float)VRage.Components.MyUpdateScheduler.FixedStep.TotalSeconds;
            var matrix = entity.PositionComp.WorldMatrix;
            if (!Enabled)
            {
                if (m_followed is Vector3D followed)
                    LinearVelocity = (Vector3)((matrix.Translation - followed) / dt);
                m_followed = matrix.Translation;
                return;
            }
            LinearVelocity += VRage.Entities.Gravity.MyGravityProviderSystem.CalculateNaturalGravityInPoint(matrix.Translation) * dt;
            var planet = Sandbox.Game.Entities.MyGamePruningStructureSandbox.GetClosestPlanet(matrix.Translation);
            var height = planet != null ? HeightAboveSurface(planet, matrix) : double.MaxValue;
            matrix.Translation += LinearVelocity * dt;
            var landed = height <= 0 || (planet != null && HeightAboveSurface(planet, matrix) <= 0);
            // A box that was above the surface comes to rest on it; one that was not is left where it is.
            if (landed && height > 0)
                matrix.Translation -= Vector3D.Normalize(matrix.Translation - planet.WorldMatrix.Translation) * HeightAboveSurface(planet, matrix);
            // A box in another body's box comes to rest on top of it.
            var rise = planet != null && height > 0 ? OutOfBodies(planet, matrix) : Vector3D.Zero;
            matrix.Translation += rise;
            if (landed || rise != Vector3D.Zero)
            {
                LinearVelocity = Vector3.Zero;
                AngularVelocity = Vector3.Zero;
                VRage.Components.MyUpdateScheduler.Static.RemoveFixedUpdate(m_step);
            }
            if (height > 0)
                entity.PositionComp.SetWorldMatrix(matrix);
        }

        // How far up the entity's box at the matrix must rise to be on top of the boxes of the other bodies (in the simulation,
        // not triggers, voxel maps aside) that it is in.
        private Vector3D OutOfBodies(Sandbox.Game.Entities.MyPlanet planet, MatrixD matrix)
        {
            var box = new OrientedBoundingBoxD((BoundingBoxD)Entity.PositionComp.LocalAABB, matrix);
            var up = Vector3D.Normalize(box.Center - planet.WorldMatrix.Translation);
            double Extent(OrientedBoundingBoxD b)
            {
                var axes = MatrixD.CreateFromQuaternion(b.Orientation);
                return System.Math.Abs(Vector3D.Dot(axes.Right, up)) * b.HalfExtent.X + System.Math.Abs(Vector3D.Dot(axes.Up, up)) * b.HalfExtent.Y + System.Math.Abs(Vector3D.Dot(axes.Backward, up)) * b.HalfExtent.Z;
            }
            double rise = 0;
            foreach (var other in Entity.Scene.Entities)
            {
                if (other == Entity || other is Sandbox.Game.Entities.MyVoxelBase || other.Physics is not { Enabled: true, RigidBody: not null } || (other.Physics.Flags & RigidBodyFlag.RBF_TRIGGER) != 0)
                    continue;
                var body = new OrientedBoundingBoxD((BoundingBoxD)other.PositionComp.LocalAABB, other.PositionComp.WorldMatrix);
                if (box.Intersects(body))
                    rise = System.Math.Max(rise, Vector3D.Dot(body.Center - box.Center, up) + Extent(body) + Extent(box));
            }
            return up * rise;
        }

        // How far the lowest point of the entity's box is above the planet's surface below it.
        private double HeightAboveSurface(Sandbox.Game.Entities.MyPlanet planet, MatrixD matrix) => HeightAboveSurface(Entity, planet, matrix);

        private static double HeightAboveSurface(MyEntity entity, Sandbox.Game.Entities.MyPlanet planet, MatrixD matrix)
        {
            var box = entity.PositionComp.LocalAABB;
            var center = Vector3D.Transform((Vector3D)box.Center, matrix);
            var up = Vector3D.Normalize(center - planet.WorldMatrix.Translation);
            var half = box.HalfExtents;
            var extent = System.Math.Abs(Vector3D.Dot(matrix.Right, up)) * half.X + System.Math.Abs(Vector3D.Dot(matrix.Up, up)) * half.Y + System.Math.Abs(Vector3D.Dot(matrix.Backward, up)) * half.Z;
            return Vector3D.Dot(center - planet.GetClosestSurfacePointGlobal(center), up) - extent;
        }
    }
}
