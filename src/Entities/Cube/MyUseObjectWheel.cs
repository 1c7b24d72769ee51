/*
 * Turns a wheel or crank by applying torque about the owner's forward axis while the use input is
 * held. The torque eases in over the first 1.5 seconds of a hold and fades as the spin nears the
 * crank's angular velocity limit. Clients send Manipulate, release and cancel through the sync
 * object, while the server calls UseInternal directly; the primary action opens a turn-wheel
 * context menu. Three fields carry the hold state between calls, and release or cancel resets them
 * and stops the crank's looping sound.
 */
using Havok;
using Medieval.Constants;
using Medieval.Definitions;
using Medieval.Entities.Components.Blocks;
using Medieval.Entities.Components.Crafting;
using Medieval.Entities.Components.Farming;
using Medieval.Entities.Components.Mechanical;
using Medieval.GameSystems;
using Medieval.GUI;
using Medieval.GUI.ContextMenu;
using Medieval.GUI.Ingame;
using Medieval.GUI.Ingame.Other;
using Medieval.GUI.MainMenu;
using Medieval.ObjectBuilders.Blocks;
using Medieval.ObjectBuilders.Definitions;
using Medieval.ObjectBuilders.Definitions.BlockGeneration;
using ObjectBuilders.Components;
using ObjectBuilders.Components.Ownership;
using Sandbox;
using Sandbox.Definitions;
using Sandbox.Definitions.Components;
using Sandbox.Engine.Multiplayer;
using Sandbox.Engine.Physics;
using Sandbox.Engine.Voxels;
using Sandbox.Game.Entities;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using System.Linq;
using VRage.Components.Entity.CubeGrid;
using VRage.Components.Physics;
using VRage.Definitions.Inventory;
using VRage.Entities;
using VRage.Entities.Gravity;
using VRage.Entity.Block;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.Entity.UseObject;
using VRage.Game.Models;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.Input;
using VRage.Network;
using VRage.Physics;
using VRage.Scene;
using VRage.Serialization;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender.Import;

namespace Medieval.Entities.Cube
{
    [MyUseObject("wheel")]
    class MyUseObjectWheel : MyUseObjectBase, IMyMedievalUseObject
    {
        /// <summary>
        /// Milliseconds a hold takes to reach full torque; the ramp is squared, so half this time
        /// gives a quarter of the torque.
        /// </summary>
        private const double m_fullTorqueDelayTime = 1500.0;

        public MySyncUseObject SyncObject { get; private set; }

        private readonly Matrix LocalMatrix;

        /// <summary>
        /// Hold state: whether the sound loop is playing, when the current hold began in play-time
        /// milliseconds (0 means no hold), and the direction of the previous Manipulate.
        /// </summary>
        bool IsAnimating;
        double ManipulationStartTimeMs;
        float LastDirection;

        public MyUseObjectWheel(MyEntity owner, MyModelDummy dummyData, uint key)
            : base(owner, dummyData)
        {
            LocalMatrix = dummyData.Matrix;

            SyncObject = new MySyncUseObject(Owner.EntityId, key, MySyncUseObject.HandleFlags.EVERYONE);
        }

        public override MatrixD ActivationMatrix => LocalMatrix * Owner.WorldMatrix;

        public override MatrixD WorldMatrix => Owner.WorldMatrix;

        public override int InstanceID => -1;
        public override bool ShowOverlay => true;

        public override UseActionEnum GetPrimaryAction()
        {
            return UseActionEnum.OpenInventory;
        }

        public override UseActionEnum GetContinuousAction()
        {
            return UseActionEnum.Manipulate;
        }

        public override UseActionEnum SupportedActions
        {
            get
            {
                return UseActionEnum.Manipulate | UseActionEnum.InteractRelease | UseActionEnum.InteractCancel;
            }
        }

        public override void Use(UseActionEnum actionEnum, MyEntity entity)
        {
            // Only entities whose identity belongs to a player may turn the wheel.
            MyIdentity identityFromEntity = MyIdentities.Static.GetIdentityFromEntity(entity);
            if (MyPlayers.Static.GetPlayer(identityFromEntity) == null)
                return;

            switch (actionEnum)
            {
                case UseActionEnum.Manipulate:
                case UseActionEnum.InteractRelease:
                case UseActionEnum.InteractCancel:
                    {
                        // Holding Shift reverses the turning direction.
                        int direction = MyInput.Static.IsAnyShiftKeyDown() ? -1 : 1;
                        if (!Sync.IsServer)
                            SyncObject.RequestUse(Owner.EntityId, entity.EntityId, actionEnum, direction);
                        else
                            UseInternal(actionEnum, entity, direction);
                    }
                    break;
                case UseActionEnum.OpenInventory:
                    MyContextMenuScreen.OpenMenu(Owner, "TurnWheelMenu", entity, Owner);
                    break;
            }
        }

        public bool UseInternal(UseActionEnum actionEnum, MyEntity entity, float direction)
        {
            MyIdentity identityFromEntity = MyIdentities.Static.GetIdentityFromEntity(entity);
            if (MyPlayers.Static.GetPlayer(identityFromEntity) == null)
                return false;

            MyCrankComponent crank = Owner.Components.Get<MyCrankComponent>();

            // Manipulate is tested as a flag, and release or cancel is handled only when it is
            // absent.
            if (((int)actionEnum & (int)UseActionEnum.Manipulate) == (int)UseActionEnum.Manipulate)
            {
                double curTimeMs = MySession.Static.ElapsedPlayTime.TotalMilliseconds;
                // A new hold, or a change of direction in the middle of a hold, restarts the
                // torque ramp.
                if (ManipulationStartTimeMs == 0 || direction != LastDirection)
                    ManipulationStartTimeMs = curTimeMs;
                double timeSpan = curTimeMs - ManipulationStartTimeMs;

                // Example: 750 ms into a hold the ramp is 750/1500 = 0.5, squared to 0.25; from
                // 1500 ms on it stays at 1.
                float torqueFactor = 1f;
                if (timeSpan < m_fullTorqueDelayTime)
                    torqueFactor = (float)(timeSpan / m_fullTorqueDelayTime);
                torqueFactor *= torqueFactor;

                // To be safe, when wheel has no crank component.
                float angularImpulse = 1;
                // A limit of 0 means no speed cap, so the guard below always passes and
                // angVelFactor stays 1.
                float angularVelocityLimit = 0;
                if (crank != null)
                {
                    angularImpulse = crank.AngularImpulse;
                    angularVelocityLimit = crank.AngularVelocityLimit;
                }

                MyEntity impulseBlock = GetImpulseBlock();
                if (impulseBlock != null)
                {
                    Vector3D axis = impulseBlock.PositionComp.WorldMatrix.Forward;
                    // Signed spin about the axis, read from the parent body that receives the
                    // torque.
                    float speed = (float)impulseBlock.Parent.Physics.AngularVelocity.Dot((Vector3)axis);
                    // Torque is applied only while the spin stays strictly within plus or minus
                    // the limit.
                    if (angularVelocityLimit == 0 || (speed > -angularVelocityLimit && speed < angularVelocityLimit))
                    {
                        if (impulseBlock.Parent.Physics.RigidBody != null)
                            impulseBlock.Parent.Physics.RigidBody.Activate();

                        // Fades the torque as the spin approaches the limit in the turning
                        // direction. Example: with limit 2, direction 1 and speed 1 the factor is
                        // 1 - 1/2 = 0.5; at speed -1 it is 1.5, clamped to 1.
                        float angVelFactor = (angularVelocityLimit == 0) ? 1f :
                            MathHelper.Clamp(1f - (speed / (direction * angularVelocityLimit)), 0f, 1);
                        // The impulse is capped at twice the parent's mass and divided by the
                        // update step to make a force. Example: an impulse of 100 on a mass of 30
                        // is capped at 60 before the ramp and fade factors apply.
                        var torqueVec = (torqueFactor * angVelFactor * direction
                            * MathHelper.Min(angularImpulse, 2 * impulseBlock.Parent.Physics.Mass)
                            * axis) / MyEngineConstants.UPDATE_STEP_SIZE_IN_SECONDS;
                        impulseBlock.Parent.Physics.AddForce(MyPhysicsForceType.FORCE, torque: (Vector3)torqueVec);
                    }
                }

                // The sound loop starts only on the first Manipulate of a hold.
                if (!IsAnimating)
                {
                    if (crank != null)
                        crank.PlaySoundLoop();
                    IsAnimating = true;
                }
                LastDirection = direction;
            }
            else if (((int)actionEnum & (int)UseActionEnum.InteractRelease) == (int)UseActionEnum.InteractRelease
                || ((int)actionEnum & (int)UseActionEnum.InteractCancel) == (int)UseActionEnum.InteractCancel)
            {
                if (IsAnimating)
                {
                    if (crank != null)
                        crank.StopSoundLoop();
                    IsAnimating = false;
                }
                // Resetting to 0 makes the next Manipulate start a fresh ramp.
                ManipulationStartTimeMs = 0;
            }

            // Once a player is found, true is returned whether or not torque was applied.
            return true;
        }

        public override MyActionDescription GetActionInfo(UseActionEnum actionEnum)
        {
            return new MyActionDescription()
            {
                Text = MyMedievalTexts.InteractionHint_TurnHandle,
                FormatParams = new object[]
                {
                MyKeysToString.GetLocalizedShortcut(MyGameInput.Static, MyStringHash.GetOrCompute("CharacterUse"), false),
                "wheel"
                },
                IsTextControlHint = false
            };
        }

        public override bool ContinuousUsage
        {
            get
            {
                // Without a grid hierarchy on the parent, use is continuous. Otherwise it is
                // continuous only if a torsion spring constraint in the owner's group has the
                // hierarchy's entity on its right side.
                MyGridHierarchyComponent gridHierarchy = Owner.Parent.Components.Get<MyGridHierarchyComponent>();
                if (gridHierarchy == null)
                    return true;
                return Owner.GetGroup<MyPhysicsConstraintGroup>().Constraints.Any(x => (x.Value as
                    MyTorsionSpringConstraint) != null && (x.Value as MyTorsionSpringConstraint).RightPhysics.Entity ==
                    gridHierarchy.Entity);
            }
        }

        /// <summary>
        /// The owner itself is the torque target, and its parent's physics body receives the force.
        /// </summary>
        private MyEntity GetImpulseBlock()
        {
            return Owner;
        }

        public override bool HandleInput()
        {
            return false;
        }

        public override void OnSelectionLost()
        {
        }

        public override bool PlayIndicatorSound
        {
            get
            {
                return true;
            }
        }
    }
}
