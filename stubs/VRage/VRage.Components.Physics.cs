// Stand-in for the engine's VRage.Components.Physics: the physics component and its rigid body, plain (it keeps velocities, mass and flags and simulates nothing), constraints between two entities made by [MyConstraint] from their definitions (or their saved builders), and the constraint group, saved with its constraints and, loaded, linking each again between its two entities' attachments.
using System;
using Havok;
using VRage.Game.Components;
using VRage.Physics;
using VRage.Utils;
using VRageMath;

namespace VRage.Components.Physics
{
    public enum MyPhysicsForceType
    {
        APPLY_WORLD_IMPULSE_AND_WORLD_ANGULAR_IMPULSE,
        ADD_BODY_FORCE_AND_BODY_TORQUE,
        APPLY_WORLD_FORCE,
        FORCE,
    }

    [Flags]
    public enum RigidBodyFlag
    {
        RBF_DEFAULT = 0,
        RBF_KINEMATIC = 1 << 1,
        RBF_STATIC = 1 << 2,
        RBF_DISABLE_COLLISION_RESPONSE = 1 << 6,
        RBF_DOUBLED_KINEMATIC = 1 << 7,
        RBF_BULLET = 1 << 8,
        RBF_DEBRIS = 1 << 9,
        RBF_KEYFRAMED_REPORTING = 1 << 10,
        RBF_UNLOCKED_SPEEDS = 1 << 11,
        RBF_TRIGGER = 1 << 12,
    }

    public enum PhysicsCorrectionType
    {
        None,
        Smooth,
        Complete,
    }

    public static class MyPhysicsComponentHelper
    {
        public static Vector3D GetCenterOfMassWorld(MyPhysicsComponentBase physics) =>
            physics?.RigidBody != null ? (Vector3D)physics.RigidBody.CenterOfMassWorld : physics?.Entity?.PositionComp.WorldAABB.Center ?? Vector3D.Zero;
    }

    // Values of one quantity over time, as sent for network corrections.
    public class MySingleValueTimeline
    {
        public struct Snapshot
        {
            public long Timestamp;
            public float Value;

            public Snapshot(long timestamp, float value)
            {
                Timestamp = timestamp;
                Value = value;
            }
        }
    }

    public delegate void MyContactPointEventHandler(ref MyPhysics.MyContactPointEvent e);

    public class MyPhysicsComponentBase : MyEntityComponent
    {
        private RigidBodyFlag m_flags;

        public event Action<MyPhysicsComponentBase> OnPhysicsChanged;
        public event Action<RigidBodyFlag, RigidBodyFlag> OnFlagsChanged;
        public event MyContactPointEventHandler ContactPointCallback;

        public HkRigidBody RigidBody { get; protected set; }
        public VRage.Game.MyEntityComponentDefinition Definition { get; set; }
        public bool IsStatic { get; set; }
        public bool Enabled { get; set; } = true;
        public float Mass { get; set; }
        public Vector3 LinearVelocity { get; set; }
        public Vector3 AngularVelocity { get; set; }
        public Vector3 LinearAcceleration { get; set; }
        public Vector3 AngularAcceleration { get; set; }
        public Vector3 Gravity { get; set; }
        public MyStringHash MaterialType { get; set; }

        public RigidBodyFlag Flags
        {
            get => m_flags;
            set
            {
                var old = m_flags;
                m_flags = value;
                if (old != value)
                    OnFlagsChanged?.Invoke(old, value);
            }
        }

        public virtual MyStringHash? GetMaterialAt(Vector3D worldPosition) => MaterialType;

        public MatrixD GetWorldMatrix() => Entity?.PositionComp.WorldMatrix ?? MatrixD.Identity;

        /// <summary>
        /// The body is empty, so every force, impulse, position and torque passed here is ignored
        /// and LinearVelocity and AngularVelocity stay as last set. The engine's physics component
        /// instead applies them to the entity's rigid body.
        /// </summary>
        public void AddForce(MyPhysicsForceType type, Vector3? impulse = null, Vector3D? position = null, Vector3? torque = null) { }

        public virtual void Activate() => Enabled = true;
        public virtual void Deactivate() => Enabled = false;

        public virtual void OnWorldPositionChanged(object source) { }

        public void ConvertToDynamic()
        {
            IsStatic = false;
            if (RigidBody != null)
                RigidBody.MotionType = HkMotionType.Dynamic;
            OnPhysicsChanged?.Invoke(this);
        }

        public void RaiseContactPoint(ref MyPhysics.MyContactPointEvent e) => ContactPointCallback?.Invoke(ref e);
    }
}

namespace VRage.Components.Physics
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using VRage.Definitions.Physics;
    using VRage.Game;
    using VRage.Game.Entity;
    using VRage.Library.Collections;
    using VRage.ObjectBuilders.Components.Physics;
    using VRage.ObjectBuilders.Scene;
    using VRage.Scene;

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MyConstraintAttribute : Attribute
    {
        public readonly Type ObjectBuilderType;
        public readonly bool HasChangingState;

        public MyConstraintAttribute(Type objectBuilderType, bool hasChangingState = false) { ObjectBuilderType = objectBuilderType; HasChangingState = hasChangingState; }
    }

    // A link between two attachment components; it is active while both sides are in the scene.
    public abstract class MyConstraint
    {
        // Finds constraint classes by [MyConstraint(typeof(builder))]; a definition names its constraint by its builder type.
        public static class Factory
        {
            private static Dictionary<Type, Type> s_byBuilder;
            private static Dictionary<string, Type> s_byName;

            private static Dictionary<Type, Type> ByBuilder()
            {
                if (s_byBuilder != null)
                    return s_byBuilder;
                var map = new Dictionary<Type, Type>();
                var byName = new Dictionary<string, Type>();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.IsDynamic)
                        continue;
                    Type[] types;
                    try { types = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var type in types)
                        if (typeof(MyConstraint).IsAssignableFrom(type) && type.GetCustomAttribute<MyConstraintAttribute>(false) is MyConstraintAttribute attribute)
                        {
                            map[attribute.ObjectBuilderType] = type;
                            byName[type.Name] = type;
                        }
                }
                s_byName = byName;
                return s_byBuilder = map;
            }

            public static Type GetBuilderType(Type constraintType) => constraintType.GetCustomAttribute<MyConstraintAttribute>(false)?.ObjectBuilderType;

            // The constraint class of a definition is the one named as the definition class without "Definition".
            public static MyConstraint CreateInstance(MyConstraintDefinition definition)
            {
                ByBuilder();
                Type type = null;
                for (var t = definition.GetType(); t != null && type == null; t = t.BaseType)
                    if (t.Name.EndsWith("Definition"))
                        s_byName.TryGetValue(t.Name.Substring(0, t.Name.Length - "Definition".Length), out type);
                if (type == null || type.IsAbstract)
                    return null;
                var constraint = (MyConstraint)Activator.CreateInstance(type, true);
                constraint.LoadDefinition(definition);
                return constraint;
            }

            public static T CreateInstance<T>(MyConstraintDefinition definition) where T : MyConstraint => CreateInstance(definition) as T;

            public static MyConstraint CreateInstance(MyObjectBuilder_Constraint builder)
            {
                if (builder == null || !ByBuilder().TryGetValue(builder.GetType(), out var type))
                    return null;
                var constraint = (MyConstraint)Activator.CreateInstance(type, true);
                if (MyDefinitionManager.Get<MyConstraintDefinition>(builder.DefinitionId, false) is MyConstraintDefinition definition)
                    constraint.LoadDefinition(definition);
                constraint.Deserialize(builder);
                return constraint;
            }
        }

        public MyConstraintDefinition Definition { get; private set; }
        public MyConstraintAttachmentComponent Left { get; private set; }
        public MyConstraintAttachmentComponent Right { get; private set; }
        public MyPhysicsComponentBase LeftPhysics => Left?.Entity?.GetTopMostParent().Physics;
        public MyPhysicsComponentBase RightPhysics => Right?.Entity?.GetTopMostParent().Physics;
        private static readonly Dictionary<long, MyConstraint> s_byId = new Dictionary<long, MyConstraint>();
        private static long s_lastId;
        private readonly long m_id = System.Threading.Interlocked.Increment(ref s_lastId);

        public ConstraintId Id => new ConstraintId(m_id);

        internal static bool TryGet(ConstraintId id, out MyConstraint constraint)
        {
            lock (s_byId)
                return s_byId.TryGetValue(id.Value, out constraint);
        }
        public MyScene Scene => Left?.Scene ?? Right?.Scene;
        public bool IsActive { get; private set; }
        public virtual bool NeedsUpdate => false;
        protected virtual bool HasChangingState => false;

        protected virtual void LoadDefinition(MyConstraintDefinition definition) => Definition = definition;

        public MyConstraintAttachmentComponent GetOther(MyConstraintAttachmentComponent side) => side == Left ? Right : Left;

        internal void Attach(MyConstraintAttachmentComponent left, MyConstraintAttachmentComponent right)
        {
            Left = left;
            Right = right;
            lock (s_byId)
                s_byId[m_id] = this;
            left.AddConstraint(this);
            right.AddConstraint(this);
            TryActivate();
        }

        internal void Detach()
        {
            Deactivate();
            lock (s_byId)
                s_byId.Remove(m_id);
            Left?.RemoveConstraint(this);
            Right?.RemoveConstraint(this);
        }

        internal void TryActivate()
        {
            if (IsActive || Left?.Entity == null || Right?.Entity == null || !Left.Entity.InScene || !Right.Entity.InScene)
                return;
            IsActive = true;
            OnActivate(LeftPhysics, RightPhysics);
            Left.ConstraintActivated(this);
            Right.ConstraintActivated(this);
            m_step ??= Step;
            MyUpdateScheduler.Static.AddFixedUpdate(m_step);
        }

        private MyFixedUpdate m_step;

        // Each fixed update of an active constraint: its own update when it needs one, then the sides that listen.
        private void Step()
        {
            if (!IsActive)
                return;
            if (NeedsUpdate)
                Update();
            if (Left != null && Left.ListensToConstraintChange)
                Left.ConstraintUpdated();
            if (Right != null && Right.ListensToConstraintChange)
                Right.ConstraintUpdated();
        }

        internal void Deactivate()
        {
            if (!IsActive)
                return;
            IsActive = false;
            if (m_step != null)
                MyUpdateScheduler.Static.RemoveFixedUpdate(m_step);
            OnDeactivate();
            Left?.ConstraintDeactivated(this);
            Right?.ConstraintDeactivated(this);
        }

        public void Disconnect()
        {
            var scene = Scene;
            if (scene != null && Left != null && Right != null)
                scene.Groups<MyPhysicsConstraintGroup>().Unlink(Left, Right);
            else
                Detach();
        }

        protected abstract void OnActivate(MyPhysicsComponentBase left, MyPhysicsComponentBase right);

        protected abstract void OnDeactivate();

        public virtual void Update() { }

        protected MyTransform GetLeftTransformInParentSpace() => Left.GetAttachmentTransform(Right);

        protected MyTransform GetRightTransformInParentSpace() => Right.GetAttachmentTransform(Left);

        public void DebugDraw() => DebugDrawInternal(((Left?.GetAttachmentPositionWorld() ?? Vector3D.Zero) + (Right?.GetAttachmentPositionWorld() ?? Vector3D.Zero)) / 2);

        protected virtual void DebugDrawInternal(Vector3D position) { }

        protected virtual void WriteState(BitStream stream) { }

        protected virtual void ReadState(BitStream stream, long timestamp, PhysicsCorrectionType correctionType) { }

        public virtual void Deserialize(MyObjectBuilder_Constraint builder) { }

        public virtual MyObjectBuilder_Constraint Serialize()
        {
            var builderType = Factory.GetBuilderType(GetType());
            var builder = builderType != null && !builderType.IsAbstract ? (MyObjectBuilder_Constraint)Activator.CreateInstance(builderType) : new MyObjectBuilder_Constraint();
            if (Definition != null)
                builder.DefinitionId = Definition.Id;
            builder.Left = Left?.Entity?.Id ?? default;
            builder.Right = Right?.Entity?.Id ?? default;
            return builder;
        }
    }

    public abstract class MyHavokConstraint<TConstraintData> : MyConstraint where TConstraintData : HkConstraintData
    {
        public HkConstraint Constraint { get; private set; }
        public TConstraintData ConstraintData { get; private set; }
        public virtual float LastAbsoluteImpulseSquared => 0f;

        protected abstract TConstraintData CreateConstraintData();

        protected override void OnActivate(MyPhysicsComponentBase left, MyPhysicsComponentBase right)
        {
            ConstraintData = CreateConstraintData();
            Constraint = new HkConstraint(left?.RigidBody, right?.RigidBody, ConstraintData) { InWorld = true };
        }

        protected override void OnDeactivate()
        {
            if (Constraint != null)
            {
                Constraint.InWorld = false;
                Constraint.Dispose();
            }
            ConstraintData?.Dispose();
            Constraint = null;
            ConstraintData = null;
        }
    }

    // A component that constraints attach to; its entity's physics is what they hold.
    public abstract class MyConstraintAttachmentComponent : MyEntityComponent
    {
        private readonly List<MyConstraint> m_constraints = new List<MyConstraint>();

        public IReadOnlyList<MyConstraint> Constraints => m_constraints;

        protected VRage.Scene.MyGroupCollection<T> Groups<T>() where T : VRage.Scene.MyGroup, new() => Scene.Groups<T>();

        public MyPhysicsConstraintGroup GetGroup() => Entity?.GetGroup<MyPhysicsConstraintGroup>();

        internal void AddConstraint(MyConstraint constraint)
        {
            if (!m_constraints.Contains(constraint))
                m_constraints.Add(constraint);
        }

        internal void RemoveConstraint(MyConstraint constraint) => m_constraints.Remove(constraint);

        internal void ConstraintActivated(MyConstraint constraint) => OnConstraintActivate(constraint);

        internal void ConstraintDeactivated(MyConstraint constraint) => OnConstraintDeactivate(constraint);

        public virtual MyTransform GetAttachmentTransform(MyConstraintAttachmentComponent other = null) => MyTransform.Identity;

        public Vector3D GetAttachmentPositionWorld(MyConstraintAttachmentComponent other = null)
        {
            var local = GetAttachmentTransform(other);
            return Vector3D.Transform((Vector3D)local.Position, Entity?.PositionComp.WorldMatrix ?? MatrixD.Identity);
        }

        // A component that listens has OnConstraintUpdate called on each update of its active constraints.
        public virtual bool ListensToConstraintChange => false;

        protected virtual void OnConstraintUpdate() { }

        internal void ConstraintUpdated() => OnConstraintUpdate();

        protected virtual void OnConstraintActivate(MyConstraint constraint) { }

        protected virtual void OnConstraintDeactivate(MyConstraint constraint) { }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            foreach (var constraint in m_constraints.ToList())
                constraint.TryActivate();
        }

        public override void OnRemovedFromScene()
        {
            foreach (var constraint in m_constraints.ToList())
                constraint.Deactivate();
            base.OnRemovedFromScene();
        }
    }

    // Entities joined by constraints; linking two attachments with a constraint as link data attaches it.
    // Seen from the bodies, the entities' top-most physics are the nodes and the constraints between their attachments the edges.
    // Saved with its constraints' builders; a loaded one links each constraint, made again, between its two entities' attachments once both are in it (as it activates or an awaited entity joins).
    [MyGroup(typeof(MyObjectBuilder_PhysicsConstraintGroup), true)]
    public class MyPhysicsConstraintGroup : MyComponentGroup<MyConstraintAttachmentComponent>
    {
        private readonly Dictionary<ConstraintId, MyConstraint> m_constraints = new Dictionary<ConstraintId, MyConstraint>();
        private List<MyObjectBuilder_Constraint> m_loadedConstraints = new List<MyObjectBuilder_Constraint>();

        public override void Deserialize(MyObjectBuilder_Group groupData)
        {
            base.Deserialize(groupData);
            m_loadedConstraints = ((MyObjectBuilder_PhysicsConstraintGroup)groupData).Constraints.ToList();
        }

        // With its constraints, and the loaded ones still waiting for an entity.
        public override MyObjectBuilder_Group Serialize()
        {
            var builder = (MyObjectBuilder_PhysicsConstraintGroup)base.Serialize();
            builder.Constraints = m_constraints.Values.Select(c => c.Serialize()).Concat(m_loadedConstraints).ToList();
            return builder;
        }

        protected override void OnActivate() => LinkLoaded();

        protected internal override void OnAwaitedJoined() => LinkLoaded();

        // A member unloaded: its constraints are saved ones again, made again once it is back.
        protected internal override void OnAwaitedLeft(MyEntity entity)
        {
            foreach (var constraint in m_constraints.Values.Where(c => c.Left?.Entity == entity || c.Right?.Entity == entity).ToList())
            {
                m_loadedConstraints.Add(constraint.Serialize());
                m_constraints.Remove(constraint.Id);
                constraint.Detach();
            }
        }

        // Each loaded constraint whose two entities are in it is made again and linked between their attachments.
        private void LinkLoaded()
        {
            foreach (var saved in m_loadedConstraints.ToList())
            {
                var left = Entities.FirstOrDefault(e => e.Id == saved.Left)?.Components.Get<MyConstraintAttachmentComponent>();
                var right = Entities.FirstOrDefault(e => e.Id == saved.Right)?.Components.Get<MyConstraintAttachmentComponent>();
                if (left == null || right == null)
                    continue;
                m_loadedConstraints.Remove(saved);
                OnLinked(left, right, MyConstraint.Factory.CreateInstance(saved));
            }
        }

        public IReadOnlyDictionary<ConstraintId, MyConstraint> Constraints => m_constraints;

        public IEnumerable<MyPhysicsComponentBase> ParentEntities => Entities.Select(e => e.GetTopMostParent().Physics).Where(p => p != null).Distinct().ToList();

        public MyPhysicsComponentBase GetComponentFromParent(MyEntity entity) => entity?.GetTopMostParent().Physics;

        public List<MyConstraintAttachmentComponent> GetNeighbors(MyConstraintAttachmentComponent component) =>
            component.Constraints.Select(c => c.GetOther(component)).Where(c => c != null).Distinct().ToList();

        public List<MyEntity> GetNeighbors(MyEntity entity) =>
            m_constraints.Values.Where(c => c.Left?.Entity == entity || c.Right?.Entity == entity)
                .Select(c => c.Left?.Entity == entity ? c.Right?.Entity : c.Left?.Entity).Where(e => e != null).Distinct().ToList();

        public List<MyPhysicsComponentBase> GetNeighbors(MyPhysicsComponentBase body) =>
            m_constraints.Values.Where(c => c.LeftPhysics == body || c.RightPhysics == body)
                .Select(c => c.LeftPhysics == body ? c.RightPhysics : c.LeftPhysics).Where(p => p != null && p != body).Distinct().ToList();

        public List<MyGroup.Edge> GetChildEdges(MyGroup.Edge parentEdge) =>
            m_constraints.Values.Where(c => (c.LeftPhysics == parentEdge.From && c.RightPhysics == parentEdge.To) || (c.LeftPhysics == parentEdge.To && c.RightPhysics == parentEdge.From))
                .Select(c => new MyGroup.Edge(c.Left, c.Right)).ToList();

        public bool TryGetLinkData(MyGroup.Edge edge, ref MyConstraint constraint)
        {
            foreach (var candidate in m_constraints.Values)
                if ((candidate.Left == edge.From && candidate.Right == edge.To) || (candidate.Left == edge.To && candidate.Right == edge.From))
                {
                    constraint = candidate;
                    return true;
                }
            return false;
        }

        protected internal override void OnLinked(MyEntityComponent left, MyEntityComponent right, object linkData)
        {
            if (linkData is MyConstraint constraint && left is MyConstraintAttachmentComponent l && right is MyConstraintAttachmentComponent r)
            {
                constraint.Attach(l, r);
                m_constraints[constraint.Id] = constraint;
            }
        }

        protected internal override void OnUnlinked(MyEntityComponent left, MyEntityComponent right)
        {
            if (left is not MyConstraintAttachmentComponent l || right is not MyConstraintAttachmentComponent r)
                return;
            foreach (var constraint in l.Constraints.Where(c => c.GetOther(l) == r).ToList())
            {
                m_constraints.Remove(constraint.Id);
                constraint.Detach();
            }
        }
    }

    public static class MyConstraintIdExtensions
    {
        public static bool TryGetObject(this ConstraintId id, MyScene scene, ref MyConstraint constraint)
        {
            if (scene == null || !MyConstraint.TryGet(id, out var found) || found.Scene != scene)
                return false;
            constraint = found;
            return true;
        }
    }
}
