using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Medieval.Definitions.Components;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Components;
using Sandbox;
using Sandbox.Engine.Physics;
using Sandbox.Game;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.World;
using VRage.Components;
using VRage.Components.Entity;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Scene;
using VRageMath;
using VRage.Components.Physics;
using Havok;
using VRage.Components.Session;

namespace Medieval.Entities.Components
{
    /// <summary>
    /// Created Phantom, meaning a trigger volume, around entity. Used to apply buffs / effects around
    /// for example a torch would light up its area using this, mithril would give regen etc.
    /// </summary>
    [MyComponent(typeof(MyObjectBuilder_PhantomComponent))]
    [MyDefinitionRequired(typeof(MyPhantomComponentDefinition))]
    public class MyPhantomComponent : MyMultiComponent
    {
        /// <summary>
        /// Delegate used by OnPhantomEntered and OnPhantomExited events.
        /// </summary>
        /// <param name="phantom">Phantom component responsible for the event.</param>
        /// <param name="otherEntity">Entity that entered or exited the phantom.</param>
        public delegate void CallbackDelegate(MyPhantomComponent phantom, MyEntity otherEntity);

        /// <summary>
        /// Occurs when phantom detected new entity entering it.
        /// </summary>
        public event CallbackDelegate OnPhantomEntered;

        /// <summary>
        /// Occurs when phantom detected entity exiting it.
        /// </summary>
        public event CallbackDelegate OnPhantomExited;

        /// <summary>
        /// Hidden child entity that holds the trigger body, so the detector can be offset from the
        /// owner without moving it.
        /// </summary>
        private MyEntity m_phantomEntity;
        private MyPhysicsBody m_phantomBody;

        /// <summary>
        /// Entities currently inside the trigger. The set ignores duplicate enters, but the enter
        /// hooks below still run for each callback.
        /// </summary>
        private readonly HashSet<MyEntity> m_containedEntities = new HashSet<MyEntity>();

        /// <summary>
        /// Gets the definition of component.
        /// </summary>
        public new MyPhantomComponentDefinition Definition { get; private set;}
        /// <summary>
        /// Contained entities within shape of phantom.
        /// </summary>
        public IReadOnlyCollection<MyEntity> ContainedEntities => m_containedEntities;
        /// <inheritdoc cref="MyComponentBase.Init(MyEntityComponentDefinition)"/>
        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            Definition = (MyPhantomComponentDefinition)definition;
        }

        /// <inheritdoc />
        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            // Made once per container add and reused across scene add and remove; it is destroyed
            // only in OnBeforeRemovedFromContainer.
            m_phantomEntity = ((VRage.Session.MySession)MySession.Static).Scene.CreateEntity(default(MyDefinitionId));
            m_phantomEntity.Init(new StringBuilder("Phantom"), "", Entity, null);
            // This entity is only a physics carrier, so rendering is turned off and it is never
            // saved with the world.
            m_phantomEntity.Flags &= ~EntityFlags.NeedsDraw;
            m_phantomEntity.Flags &= ~EntityFlags.NeedsDrawFromParent;
            m_phantomEntity.Save = false;

            m_phantomBody = new MyPhysicsBody(m_phantomEntity, RigidBodyFlag.RBF_TRIGGER);
            // The body stays inactive until OnAddedToScene gives it a shape.
            m_phantomBody.Deactivate();
            m_phantomEntity.Physics = m_phantomBody;
        }

        /// <inheritdoc/>
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            MyManipulationComponent.OnEntityManipulated += MyManipulationComponent_OnEntityManipulated;

            Entity.Hierarchy.AddChild(m_phantomEntity, false, false);
            // DetectorOffset is local to the owner, because the phantom is attached as its child.
            m_phantomEntity.PositionComp.LocalMatrix = Matrix.CreateWorld(Definition.DetectorOffset);

            var shape = CreateShape();
            //the bounding volume check lives inside the bv shape, so the real shape is only used
            //as the bounding volume and the phantom callback shape is put inside it
            //to get entering / leaving phantom behavior
            var phantomShape = new HkPhantomCallbackShape(phantom_Enter, phantom_Leave);
            // HkReferencePolicy.None keeps the shape reference that CreateShape returned; it is
            // released at the end of this method.
            var bvShape = new HkBvShape(shape, phantomShape, HkReferencePolicy.None);

            // 21 is passed as the collision layer for the trigger body.
            m_phantomBody.CreateFromCollisionObject(bvShape, Vector3.Zero, m_phantomEntity.WorldMatrix, null, 21);
            if(m_phantomBody.Enabled == false)
                m_phantomBody.Activate();

            // The base shape is taken back out of the bv shape and released, so the bv shape and
            // the body hold the remaining references.
            shape = bvShape.Base;
            shape.RemoveReference();
        }
        public override void OnRemovedFromScene()
        {
            base.OnRemovedFromScene();

            MyManipulationComponent.OnEntityManipulated -= MyManipulationComponent_OnEntityManipulated;

            m_phantomBody.Deactivate();

            // When the entity is already closing, the hierarchy is not changed. Setting the
            // position to zero keeps the detached phantom away from its last spot.
            if (m_phantomEntity.MarkedForClose == false)
            {
                Entity.Hierarchy.RemoveChild(m_phantomEntity, false);
                m_phantomEntity.PositionComp.SetPosition(Vector3D.Zero);
            }
        }
        public override void OnBeforeRemovedFromContainer()
        {
            base.OnBeforeRemovedFromContainer();

            // Only entities that are still open get destroyed, so a second removal or a close
            // already in progress does not destroy twice.
            if (m_phantomEntity.Closed == false && m_phantomEntity.MarkedForClose == false)
                Scene.Destroy(m_phantomEntity);
        }

        /// <summary>
        /// While the owner is held, the trigger is switched off so a carried object applies no
        /// effects; it is switched back on once released.
        /// </summary>
        private void MyManipulationComponent_OnEntityManipulated(MyEntity entity, bool isHeld)
        {
            if(entity != Entity)
                return;

            if(isHeld && m_phantomBody.Enabled)
                m_phantomBody.Deactivate();
            else if(isHeld == false && m_phantomBody.Enabled == false)
                m_phantomBody.Activate();
        }

        private void phantom_Enter(HkPhantomCallbackShape shape, HkRigidBody body)
        {
            if(body == null)
                return;

            //can't use GetEntity since it has an additional check to see if the entity is root
            var entity = body.GetSingleEntity();
            if(entity == null)
                return;

            // Subclass hooks run before external listeners, so the subclass effects are already
            // applied when the event fires.
            m_containedEntities.Add(entity);
            HandlePhantomEntered(entity);
            OnPhantomEntered?.Invoke(this, entity);
        }
        private void phantom_Leave(HkPhantomCallbackShape shape, HkRigidBody body)
        {
            if(body == null)
                return;

            //can't use GetEntity since it has an additional check to see if the entity is root
            var entity = body.GetSingleEntity();
            if(entity == null)
                return;

            // Remove happens before the hooks, so handlers see ContainedEntities without the
            // leaving entity.
            m_containedEntities.Remove(entity);
            HandlePhantomExited(entity);
            OnPhantomExited?.Invoke(this, entity);
        }

        /// <summary>
        /// Expanded method that handlers phantoms and entities entering it's shape.
        /// </summary>
        /// <param name="enteredEntity">Entity that entered phantom.</param>
        protected virtual void HandlePhantomEntered(MyEntity enteredEntity) { }
        /// <summary>
        /// Expanded method that handlers phantoms and entities exiting it's shape.
        /// </summary>
        /// <param name="exitedEntity">Entity that exited phantom.</param>
        protected virtual void HandlePhantomExited(MyEntity exitedEntity) { }

        /// <summary>
        /// Allows custom shape to be defined for Phantom.
        /// </summary>
        /// <returns>A shape based on phantom definition.</returns>
        protected virtual HkShape CreateShape()
        {
            switch(Definition.DetectorShape)
            {
                case MyPhantomComponentDefinition.Shape.Sphere:
                    return new HkSphereShape(Definition.DetectorSize);
                case MyPhantomComponentDefinition.Shape.Box:
                    return new HkBoxShape(Vector3.One * Definition.DetectorSize);
            }
            // Unknown shape values fall back to a sphere. DetectorSize is a radius for a sphere,
            // but half-extents on every axis for a box, so size 2 gives a 4×4×4 box.
            return new HkSphereShape(Definition.DetectorSize);
        }
    }
}
