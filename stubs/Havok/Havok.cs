// Stand-in for the engine's Havok: shapes, rigid bodies, constraints and worlds as plain data; nothing is simulated (a ray is cast against a list shape's boxes; a phantom shape is told of the bodies that enter and leave it).
using System;
using System.Collections.Generic;
using VRage.Game.Entity;
using VRageMath;

namespace Havok
{
    public enum HkMotionType { Invalid, Dynamic, SphereInertia, BoxInertia, Keyframed, Fixed, ThinBoxInertia, Character }

    public enum HkCollidableQualityType { Invalid = -1, Fixed, Keyframed, Debris, DebrisSimpleToi, Moving, Critical, Bullet, User, Character, KeyframedReporting }

    public enum HkReferencePolicy { None, TakeOwnership }

    public enum HkSolvingMethod { Stable, Stabilized }

    public enum HkSolverDeactivation { Invalid, Off, Low, Medium, High, Max }

    public class HkShape : IDisposable
    {
        public static readonly HkShape Empty = new HkShape();

        public struct ShapeHitInfo
        {
            public Vector3 Position;
            public Vector3 Normal;
            public float HitFraction;
            public uint ShapeKey;

            public uint GetShapeKey(int index) => ShapeKey;
        }

        public bool IsZero => this == Empty;
        public bool IsValid => this != Empty;
        public virtual bool IsConvex => false;
        public float ConvexRadius { get; set; }

        /// <summary>
        /// Both are no-ops here, whereas Havok counts references to a shape and frees it when the
        /// count reaches zero.
        /// </summary>
        public void AddReference() { }
        public void RemoveReference() { }
        public void Dispose() { }

        /// <summary>
        /// Sphere and box shapes inherit this, so a ray never hits them here, unlike in Havok.
        /// </summary>
        public virtual bool CastRay(Vector3 from, Vector3 to, uint collisionFilter, ref ShapeHitInfo hitInfo) => false;

        // Whether a box (in its own frame, placed by its matrix) comes into the shape placed by its matrix.
        internal virtual bool Overlaps(MatrixD matrix, BoundingBoxD box, MatrixD boxMatrix) => false;
    }

    // Boxes in the shape's frame (a block's pieces), each hit under its index as the shape key; a piece gone keeps its index empty.
    public class HkListShape : HkShape
    {
        public HkListShape(List<BoundingBox?> children) { Children = children; }

        public List<BoundingBox?> Children { get; }

        public override bool CastRay(Vector3 from, Vector3 to, uint collisionFilter, ref ShapeHitInfo hitInfo)
        {
            var line = new Line(from, to);
            var nearest = float.MaxValue;
            for (var i = 0; i < Children.Count; i++)
                if (Children[i] is BoundingBox box && box.Intersects(ref line, out var distance) && distance < nearest)
                {
                    nearest = distance;
                    hitInfo = new ShapeHitInfo { Position = from + line.Direction * distance, Normal = -line.Direction, HitFraction = distance / line.Length, ShapeKey = (uint)i };
                }
            return nearest < float.MaxValue;
        }
    }

    public class HkSphereShape : HkShape
    {
        public override bool IsConvex => true;

        public HkSphereShape(float radius) { Radius = radius; }

        public float Radius { get; set; }

        internal override bool Overlaps(MatrixD matrix, BoundingBoxD box, MatrixD boxMatrix) => box.Intersects(new BoundingSphereD(Vector3D.Transform(matrix.Translation, MatrixD.Invert(boxMatrix)), Radius));
    }

    public class HkBoxShape : HkShape
    {
        public override bool IsConvex => true;

        public HkBoxShape(Vector3 halfExtents) { HalfExtents = halfExtents; }

        public Vector3 HalfExtents { get; set; }

        internal override bool Overlaps(MatrixD matrix, BoundingBoxD box, MatrixD boxMatrix) => new OrientedBoundingBoxD(box, boxMatrix).Intersects(new OrientedBoundingBoxD(new BoundingBoxD(-HalfExtents, HalfExtents), matrix));
    }

    public delegate void HkPhantomHandler(HkPhantomCallbackShape shape, HkRigidBody body);

    public class HkPhantomCallbackShape : HkShape
    {
        public HkPhantomCallbackShape(HkPhantomHandler enter, HkPhantomHandler leave) { Enter = enter; Leave = leave; }

        public HkPhantomHandler Enter { get; }
        public HkPhantomHandler Leave { get; }

        private readonly HashSet<HkRigidBody> m_inside = new HashSet<HkRigidBody>();

        // The bodies now inside: each new one enters, each no longer there leaves.
        internal void SetInside(ICollection<HkRigidBody> bodies)
        {
            foreach (var body in new List<HkRigidBody>(m_inside))
                if (!bodies.Contains(body) && m_inside.Remove(body))
                    Leave?.Invoke(this, body);
            foreach (var body in bodies)
                if (m_inside.Add(body))
                    Enter?.Invoke(this, body);
        }
    }

    public class HkBvShape : HkShape
    {
        public HkBvShape(HkShape boundingVolume, HkShape child, HkReferencePolicy policy) { BoundingVolume = boundingVolume; Child = child; }

        public HkShape Base => this;

        public HkShape BoundingVolume { get; }
        public HkShape Child { get; }
    }

    public struct HkMassProperties
    {
        public float Mass;
        public float Volume;
        public Vector3 CenterOfMass;
        public Matrix InertiaTensor;
    }

    public struct HkMassElement
    {
        public HkMassProperties Properties;
        public Matrix Tranform;
    }

    public static class HkInertiaTensorComputer
    {
        public static HkMassProperties ComputeSphereVolumeMassProperties(float radius, float mass)
        {
            var inertia = 0.4f * mass * radius * radius;
            return new HkMassProperties
            {
                Mass = mass,
                Volume = 4f / 3f * MathHelper.Pi * radius * radius * radius,
                InertiaTensor = Matrix.CreateScale(inertia),
            };
        }
    }

    public class HkEntity
    {
        public static int GlobalContactSoundLimit;

        public object UserObject { get; set; }
    }

    public class HkRigidBodyCinfo
    {
        public Vector3 Position;
        public Quaternion Rotation = Quaternion.Identity;
        public HkMotionType MotionType;
        public HkShape Shape;
        public HkCollidableQualityType QualityType;
        public float AngularDamping;
        public float LinearDamping;
        public float Mass;
    }

    public class HkRigidBody : HkEntity, IDisposable
    {
        private readonly Dictionary<int, float> m_properties = new Dictionary<int, float>();
        private HkShape m_shape = HkShape.Empty;

        public HkRigidBody() { }

        public HkRigidBody(HkRigidBodyCinfo info)
        {
            Position = info.Position;
            Rotation = info.Rotation;
            MotionType = info.MotionType;
            m_shape = info.Shape ?? HkShape.Empty;
            Quality = info.QualityType;
            AngularDamping = info.AngularDamping;
            LinearDamping = info.LinearDamping;
            Mass = info.Mass;
        }

        public Vector3 Position { get; set; }
        public Quaternion Rotation { get; set; } = Quaternion.Identity;
        public HkMotionType MotionType { get; set; }
        public HkCollidableQualityType Quality { get; set; }
        public float AngularDamping { get; set; }
        public float LinearDamping { get; set; }
        public float Mass { get; set; }
        public float Restitution { get; set; }
        public Vector3 LinearVelocity { get; set; }
        public Vector3 AngularVelocity { get; set; }
        public Vector3 Gravity { get; set; }
        /// <summary>
        /// Gives the body position here, whereas Havok gives the world-space center of mass, which
        /// can be offset from it.
        /// </summary>
        public Vector3 CenterOfMassWorld => Position;
        public bool EnableDeactivation { get; set; } = true;
        public int Layer { get; set; }
        public bool IsActive { get; private set; }
        public bool IsFixed => MotionType == HkMotionType.Fixed;
        public bool IsFixedOrKeyframed => MotionType == HkMotionType.Fixed || MotionType == HkMotionType.Keyframed;
        public bool ContactPointCallbackEnabled { get; set; }
        public bool ContactSoundCallbackEnabled { get; set; }
        public bool IsDisposed { get; private set; }

        public HkShape GetShape() => m_shape;

        public void SetCollisionFilterInfo(int info) => Layer = info;

        public void SetShape(HkShape shape) => m_shape = shape ?? HkShape.Empty;

        public Matrix GetRigidBodyMatrix() => Matrix.CreateFromQuaternion(Rotation) * Matrix.CreateTranslation(Position);

        public void SetWorldMatrix(Matrix matrix)
        {
            Position = matrix.Translation;
            Rotation = Quaternion.CreateFromRotationMatrix(matrix);
        }

        /// <summary>
        /// Only the mass is kept here, whereas Havok also takes the inertia tensor and center of
        /// mass.
        /// </summary>
        public void SetMassProperties(ref HkMassProperties properties) => Mass = properties.Mass;

        public void SetProperty(int key, float value) => m_properties[key] = value;

        public void RemoveProperty(int key) => m_properties.Remove(key);

        public bool HasProperty(int key) => m_properties.ContainsKey(key);

        /// <summary>
        /// Fixed at 1 here, whereas Havok gives the number of bodies in the simulation island.
        /// </summary>
        public int GetIslandSize() => 1;

        /// <summary>
        /// Activate and ForceActivate only set a flag here, whereas in Havok they wake the body and
        /// its island for simulation.
        /// </summary>
        public void Activate() => IsActive = true;

        public void ForceActivate() => IsActive = true;

        public void Deactivate() => IsActive = false;

        public void Dispose() => IsDisposed = true;
    }

    public static class HkCharacterRigidBody
    {
        public const int MANIPULATED_OBJECT = 1;
    }

    public abstract class HkConstraintData : IDisposable
    {
        public HkSolvingMethod SolvingMethod { get; private set; }
        public bool IsDisposed { get; private set; }

        public void SetSolvingMethod(HkSolvingMethod method) => SolvingMethod = method;

        public void Dispose() => IsDisposed = true;
    }

    public class HkFixedConstraintData : HkConstraintData
    {
        public Matrix PivotA;
        public Matrix PivotB;

        public void SetInWorldSpace(ref Matrix bodyA, ref Matrix bodyB, ref Matrix pivot)
        {
            PivotA = pivot * Matrix.Invert(bodyA);
            PivotB = pivot * Matrix.Invert(bodyB);
        }
    }

    public class HkConstraintMotor : IDisposable
    {
        public void Dispose() { }
    }

    public class HkVelocityConstraintMotor : HkConstraintMotor
    {
        public HkVelocityConstraintMotor(float tau, float maxForce) { Tau = tau; MaxForce = maxForce; MinForce = -maxForce; }

        public float Tau { get; set; }
        public float VelocityTarget { get; set; }
        public float MinForce { get; set; }
        public float MaxForce { get; set; }
    }

    public class HkLimitedHingeConstraintData : HkConstraintData
    {
        public Vector3 PivotA;
        public Vector3 PivotB;
        public Vector3 AxisA;
        public Vector3 AxisB;
        public Vector3 PerpendicularA;
        public Vector3 PerpendicularB;

        public float MaxFrictionTorque { get; set; }
        public float MinAngularLimit { get; set; } = -MathHelper.Pi;
        public float MaxAngularLimit { get; set; } = MathHelper.Pi;
        public float InertiaStabilizationFactor { get; private set; }
        public bool LimitsEnabled { get; private set; } = true;
        public bool MotorEnabled { get; private set; }
        public HkConstraintMotor Motor { get; set; }

        public void SetInertiaStabilizationFactor(float factor) => InertiaStabilizationFactor = factor;

        public void DisableLimits() => LimitsEnabled = false;

        /// <summary>
        /// The constraint argument is ignored and only a flag is kept here, whereas in Havok
        /// enabling the motor makes it drive the hinge.
        /// </summary>
        public void SetMotorEnabled(HkConstraint constraint, bool enabled) => MotorEnabled = enabled;

        public void SetInBodySpaceInternal(ref Vector3 pivotA, ref Vector3 pivotB, ref Vector3 axisA, ref Vector3 axisB, ref Vector3 perpendicularA, ref Vector3 perpendicularB)
        {
            PivotA = pivotA;
            PivotB = pivotB;
            AxisA = axisA;
            AxisB = axisB;
            PerpendicularA = perpendicularA;
            PerpendicularB = perpendicularB;
        }

        public static float GetCurrentAngle(HkConstraint constraint) => constraint?.Angle ?? 0f;

        public static void SetCurrentAngle(HkConstraint constraint, float angle)
        {
            if (constraint != null)
                constraint.Angle = angle;
        }
    }

    public class HkRopeConstraintData : HkConstraintData
    {
        public Vector3 PivotA;
        public Vector3 PivotB;

        public float LinearLimit { get; set; }
        public float Strength { get; set; }

        public void SetInBodySpaceInternal(Vector3 pivotA, Vector3 pivotB) => SetInBodySpaceInternal(ref pivotA, ref pivotB);

        public void SetInBodySpaceInternal(ref Vector3 pivotA, ref Vector3 pivotB)
        {
            PivotA = pivotA;
            PivotB = pivotB;
        }

        // Returns the solver impulse of the last step: none, as nothing is simulated.
        public float Update(HkConstraint constraint) => 0f;
    }

    public class HkMalleableConstraintData : HkConstraintData
    {
        public HkConstraintData Data { get; private set; }
        public float Strength { get; set; }

        public void SetData(HkConstraintData data) => Data = data;
    }

    public class HkConstraint : IDisposable
    {
        public HkConstraint(HkRigidBody rigidBodyA, HkRigidBody rigidBodyB, HkConstraintData data)
        {
            RigidBodyA = rigidBodyA;
            RigidBodyB = rigidBodyB;
            ConstraintData = data;
        }

        public HkRigidBody RigidBodyA { get; }
        public HkRigidBody RigidBodyB { get; }
        public HkConstraintData ConstraintData { get; }
        public bool Enabled { get; set; } = true;
        public bool InWorld { get; internal set; }
        public bool IsDisposed { get; private set; }
        internal float Angle;

        /// <summary>
        /// Gives the two body positions here, whereas Havok gives the constraint's pivot points in
        /// world space.
        /// </summary>
        public void GetPivotsInWorld(ref Vector3 pivotA, ref Vector3 pivotB)
        {
            pivotA = RigidBodyA?.Position ?? Vector3.Zero;
            pivotB = RigidBodyB?.Position ?? Vector3.Zero;
        }

        /// <summary>
        /// Always zero here, whereas Havok reports the impulse the solver applied through the
        /// constraint.
        /// </summary>
        public void GetImpulseApplied(ref Vector3 impulse) => impulse = Vector3.Zero;

        public void Dispose() => IsDisposed = true;
    }

    public class HkWorld : IDisposable
    {
        private readonly List<HkRigidBody> m_bodies = new List<HkRigidBody>();
        private readonly List<HkConstraint> m_constraints = new List<HkConstraint>();

        /// <summary>
        /// All arguments are ignored here, whereas Havok builds the world with that gravity,
        /// broadphase size and solver setup.
        /// </summary>
        public HkWorld(bool enableGlobalGravity, float broadPhaseCubeSideLength, float contactRestingVelocity, bool enableToiEvents, int solverIterations, float solverTau) { }

        public bool VisualDebuggerEnabled { get; set; }
        public IReadOnlyList<HkRigidBody> RigidBodies => m_bodies;
        public IReadOnlyList<HkConstraint> Constraints => m_constraints;

        /// <summary>
        /// No-ops here, whereas in Havok they mark the world for writing and check access from
        /// threads.
        /// </summary>
        public void MarkForWrite() { }
        public void UnmarkForWrite() { }
        /// <summary>
        /// Does nothing here, whereas in Havok it stops the two collision layers from colliding.
        /// </summary>
        public void DisableCollisionsBetween(int layerA, int layerB) { }

        public void AddRigidBody(HkRigidBody body) => m_bodies.Add(body);

        public void RemoveRigidBody(HkRigidBody body) => m_bodies.Remove(body);

        public void AddConstraint(HkConstraint constraint)
        {
            m_constraints.Add(constraint);
            constraint.InWorld = true;
        }

        public void RemoveConstraint(HkConstraint constraint)
        {
            if (m_constraints.Remove(constraint))
                constraint.InWorld = false;
        }

        /// <summary>
        /// Advances nothing here, whereas a Havok step integrates the bodies and solves the world's
        /// constraints.
        /// </summary>
        public void StepSimulation(float timeStep) { }

        public void Dispose()
        {
            m_bodies.Clear();
            m_constraints.Clear();
        }
    }

    public static class HkRigidBodyExtensions
    {
        public static VRage.Components.Physics.MyPhysicsComponentBase GetBody(this HkRigidBody body) => body?.UserObject as VRage.Components.Physics.MyPhysicsComponentBase;

        public static MyEntity GetSingleEntity(this HkRigidBody body) => new HkHitInfo { Body = body }.GetHitEntity();
    }

    public struct HkBodyCollision
    {
        public HkRigidBody Body;
        public uint ShapeKey;

        public MyEntity GetCollisionEntity() => (Body?.UserObject as VRage.Game.Components.MyEntityComponent)?.Entity ?? Body?.UserObject as MyEntity;
    }

    public struct HkHitInfo
    {
        public HkRigidBody Body;
        public Vector3 Position;
        public Vector3 Normal;
        public float HitFraction;
        public uint ShapeKey;

        public MyEntity GetHitEntity() => (Body?.UserObject as VRage.Game.Components.MyEntityComponent)?.Entity ?? Body?.UserObject as MyEntity;

        /// <summary>
        /// The index is ignored and the single ShapeKey is returned at any level, whereas Havok
        /// keeps one key per level of the shape hierarchy.
        /// </summary>
        public uint GetShapeKey(uint index) => ShapeKey;
    }
}
