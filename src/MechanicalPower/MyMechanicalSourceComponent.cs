/*
 * Mechanical power source that gives its group a fixed rotation direction, a power output and
 * friction, taken from its definition or from defaults of Right, 2 and 1. It follows the parent
 * grid's rigid body. When the body stops being static, Power drops to zero and the group is asked
 * to recalculate. The hook is rebuilt on scene entry and on a move to another grid, and removed on
 * scene and container removal.
 */
using Medieval.Definitions.MechanicalPower;
using Medieval.GameSystems;
using Medieval.ObjectBuilders.Definitions.MechanicalPower;
using Sandbox.Game.EntityComponents.Grid;
using VRage;
using VRage.Components.Block;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Logging;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;
using VRageRender;


namespace Medieval.MechanicalPower
{
    [MyComponent(typeof(ObjectBuilders.Components.MechanicalPower.MyObjectBuilder_MechanicalSourceComponent))]
    public  class MyMechanicalSourceComponent :  MyMechanicalComponentBase
    {
        /// <summary>
        /// Fixed during Init; the Rotation setter discards writes, so the base class's reset to
        /// None does not change it.
        /// </summary>
        private MyMechanicalPowerSystem.MechanicalPowerRotation m_rotation;

        public override MyMechanicalPowerSystem.MechanicalPowerRotation Rotation 
        { 
            get => m_rotation;
            set { }
        }
        public int Power { get; protected set; }

        public override string DebugName => "Mechanical Power Source";

        protected MyMechanicalSourceComponentDefinition Definition;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);

            Definition = definition as MyMechanicalSourceComponentDefinition;

            // A definition of another type falls back to friction 1, power 2 and right rotation.
            if (Definition == null)
            {
                Friction = 1;
                Power = 2;
                m_rotation = MyMechanicalPowerSystem.MechanicalPowerRotation.Right;
            }
            else
            {
                Friction = Definition.Friction;
                Power = Definition.MaxPowerOutput;

                switch (Definition.Rotation)
                {
                    case MyObjectBuilder_MechanicalSourceComponentDefinition.MechanicalPowerRotationDirection.Left:
                        m_rotation = MyMechanicalPowerSystem.MechanicalPowerRotation.Left;
                        break;
                    case MyObjectBuilder_MechanicalSourceComponentDefinition.MechanicalPowerRotationDirection.Right:
                        m_rotation = MyMechanicalPowerSystem.MechanicalPowerRotation.Right;
                        break;
                    // Any rotation value other than Left or Right leaves the source without
                    // rotation.
                    default:
                        m_rotation = MyMechanicalPowerSystem.MechanicalPowerRotation.None;
                        break;
                }
            }
        }

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();

            // Without a parent grid, the error is logged and no physics hook is made.
            if (Entity.Parent == null)
            {
                MyLog.Default.Error("Mech Power Source: No parent grid found.");
                return;
            }

            UpdateHooks(Entity.Parent);
        }

        protected override void OnBlockMove(MyBlockComponent block, MyGridDataComponent newGridData)
        {
            // The hook moves to the new grid before the base class re-registers the block there.
            UpdateHooks(newGridData.Entity);
            base.OnBlockMove(block, newGridData);
        }

        public override void OnRemovedFromScene()
        {
            UpdateHooks(null);
            base.OnRemovedFromScene();
        }

        public override void OnBeforeRemovedFromContainer()
        {
            UpdateHooks(null);
            base.OnBeforeRemovedFromContainer();
        }

        private void OnPhysicsChanged(MyPhysicsComponentBase rigidBody)
        {
            // Only a change to a non-static body acts here: Power is set to zero and, if the
            // source has a group, that group recalculates.
            if (rigidBody.IsStatic == false)
            {
                Power = 0;

                if (Group != null)
                    Group.Recalculate();
            }
        }

        /// <summary>
        /// Detaches from any previous body first, so at most one subscription exists; a null parent
        /// only detaches.
        /// </summary>
        private void UpdateHooks(MyEntity parentEntity)
        {
            if (m_gridRigidBody != null)
            {
                m_gridRigidBody.OnPhysicsChanged -= OnPhysicsChanged;
                m_gridRigidBody = null;
            }

            m_gridRigidBody = parentEntity?.Get<Sandbox.Game.EntityComponents.Grid.MyGridRigidBodyComponent>();

            if (m_gridRigidBody != null)
                m_gridRigidBody.OnPhysicsChanged += OnPhysicsChanged;
        }

        public override void DebugDraw()
        {
            base.DebugDraw();

            if (Entity == null)
                return;

            // Prints rotation, power and friction, for example "S+ (R:Right P:2 F:1)", in the
            // group's colour.
            MyRenderProxy.DebugDrawText3D(Entity.WorldMatrix.Translation, $"S+ (R:{Rotation} P:{Power} F:{Friction})", Group != null ? Group.NodeColor : Color.DodgerBlue, 0.5f, true);
        }

        private MyGridRigidBodyComponent m_gridRigidBody;
    }
}
