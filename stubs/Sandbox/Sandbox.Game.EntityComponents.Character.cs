// Stand-in for the engine's Sandbox.Game.EntityComponents.Character: hand item behaviors (made by [MyHandItemBehavior] from their definition; an item worn to 0 leaves the inventory for its broken item; a tool follows its holder's targeting, and an action that starts gets its hit at once, there being no animation), the hand items component (made from its builder) that holds them, fires their actions and deactivates them when it leaves the scene, the character movement (made from its builder, with its speed multipliers; it gives a character without model data a standing person's box; it moves its entity on the clock (running ends when it stops) and turns it and its head by the controlled character's mouse or a handler's forced forward), damage, sound and animation controller components, and the AI detector (plain).
using System;
using System.Collections.Generic;
using VRage.Audio;
using Sandbox.Definitions.Equipment;
using Sandbox.Entities.Components;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.Inventory;
using VRage.Components.Interfaces;
using VRage.Factory;
using VRage.Game;
using VRage.GUI.Crosshair;
using VRage.Game.Common;
using VRage.Game.Components;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilders;
using VRage.Scene;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Game.EntityComponents.Character
{
    public enum MyHandItemActionEnum
    {
        None,
        Primary,
        Secondary,
        Tertiary,
        Alternative,
        PrimaryAction = Primary,
        ActionPrimary = Primary,
        PRIMARY = Primary,
        ActionSecondary = Secondary,
        TARGET = Secondary,
    }

    public enum StartActionResponse
    {
        None,
        Started,
        UseStarted,
        Blocked,
        Wait,
        DelayAction,
        Required,
    }

    public class MyHandItemBehaviorAttribute : MyFactoryTagAttribute
    {
        public bool RunsServerSide { get; }

        public MyHandItemBehaviorAttribute(Type objectBuilderType, bool mainBuilder = true, bool runsServerSide = false) : base(objectBuilderType, mainBuilder)
        {
            RunsServerSide = runsServerSide;
        }
    }

    public abstract class MyHandItemBehaviorBase : IMyCrosshairStateInfo
    {
        public MyEntity Holder { get; private set; }
        public MyHandItem Item { get; private set; }
        public MyHandItemBehaviorDefinition Definition { get; private set; }
        public MyHandItemActionEnum ActiveAction { get; protected set; }
        public bool StillHandlingInput { get; protected set; }
        public virtual bool IsActive { get; private set; }
        public virtual float TargetingDistance => 0f;
        public float SwingSpeedMultiplier { get; set; } = 1f;

        protected MyEntityEquipmentComponent Equipment => Holder?.Components?.Get<MyEntityEquipmentComponent>();
        protected MyCharacterHandItemsComponent HandItemsComponent => Holder?.Components?.Get<MyCharacterHandItemsComponent>();
        private MyEntityStatComponent m_stats;
        private MyAnimationControllerComponent m_animations;

        protected MyEntityStatComponent m_statComponent
        {
            get => m_stats ?? Holder?.Components?.Get<MyEntityStatComponent>();
            set => m_stats = value;
        }

        protected MyAnimationControllerComponent m_animationController
        {
            get => m_animations ?? Holder?.Components?.Get<MyAnimationControllerComponent>();
            set => m_animations = value;
        }

        protected MyTargetingComponentBase TargetingComponent => Holder?.Components?.Get<MyTargetingComponentBase>();
        protected bool AllowInterrupt { get; set; }

        protected float GetToolEfficiencyMultiplier(MyHandItemActionEnum action) => 1f;
        protected MyScene Scene => Holder?.Scene;

        public virtual void Init(MyEntity holder, MyHandItem item, MyHandItemBehaviorDefinition definition)
        {
            Holder = holder;
            Item = item;
            Definition = definition;
        }

        public virtual void Activate() => IsActive = true;

        public virtual void Deactivate() => IsActive = false;

        public virtual bool SetSecondary(MyHandItem secondaryItem, MyHandItemBehaviorDefinition secondaryDefinition) => false;

        public virtual bool SetTarget() => false;

        public virtual StartActionResponse StartAction(MyHandItemActionEnum action)
        {
            ActiveAction = action;
            return StartActionResponse.Started;
        }

        public virtual void EndAction(MyHandItemActionEnum action) => ActiveAction = MyHandItemActionEnum.None;

        public virtual IEnumerable<string> GetHintTexts()
        {
            yield break;
        }

        public virtual IEnumerable<MyCrosshairIconInfo> GetIconsStates()
        {
            yield break;
        }

        public MyEntity GetItemEntity() => Equipment?.GetEquippedItemEntity(Item);

        // Worn to 0, the item is taken from its holder's inventory and its definition's broken item, if any, given in its place.
        public void UpdateDurability(int change)
        {
            Item.Durability = Math.Max(0, Item.Durability + change);
            if (Item.Durability > 0)
                return;
            var inventory = Holder.GetInventory();
            if (inventory.Remove(Item, 1) && Item.GetDefinition() is Sandbox.Definitions.Inventory.MyDurableItemDefinition { BrokenItem: { } broken })
                inventory.AddItems(broken, 1);
        }
    }

    public abstract class MyToolBehaviorBase : MyHandItemBehaviorBase
    {
        protected MyDetectedEntityProperties Target;
        protected bool Modified { get; set; }

        public new MyToolBehaviorDefinition Definition => base.Definition as MyToolBehaviorDefinition;

        protected virtual bool CanUseTool() => true;
        protected abstract bool ValidateTarget();
        protected abstract bool Start(MyHandItemActionEnum action);
        protected abstract void Hit();

        public override StartActionResponse StartAction(MyHandItemActionEnum action)
        {
            ActiveAction = action;
            if (!ValidateTarget() || !CanUseTool() || !Start(action))
            {
                ActiveAction = MyHandItemActionEnum.None;
                return StartActionResponse.None;
            }
            Hit();
            return StartActionResponse.Started;
        }

        public override void Activate()
        {
            base.Activate();
            if (TargetingComponent is { } targeting)
            {
                targeting.EntityChanged += OnTargetChanged;
                OnTargetChanged(targeting.Detected);
            }
        }

        public override void Deactivate()
        {
            if (TargetingComponent is { } targeting)
                targeting.EntityChanged -= OnTargetChanged;
            base.Deactivate();
        }

        // The tool's target follows the detected entity, whether or not a tool's own handler hands it to the base.
        private void OnTargetChanged(MyDetectedEntityProperties detected)
        {
            Target = detected;
            OnTargetEntityChanged(detected);
        }

        protected virtual void OnTargetEntityChanged(MyDetectedEntityProperties myEntityProps) => Target = myEntityProps;

        protected virtual void PlayHitSound(in Vector3 normal)
        {
        }

        protected virtual MyToolBehaviorDefinition.ActionData GetEffect() => null;

        public virtual IEnumerable<MyCrosshairIconInfo> GetIconsStates()
        {
            yield break;
        }
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_CharacterHandItemsComponentDefinition : MyObjectBuilder_EntityComponentDefinition
    {
        public string MainHand;
    }

    [MyDefinitionType(typeof(MyObjectBuilder_CharacterHandItemsComponentDefinition))]
    public class MyCharacterHandItemsComponentDefinition : MyEntityComponentDefinition
    {
        public MyStringHash MainHand;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            MainHand = MyStringHash.GetOrCompute(((MyObjectBuilder_CharacterHandItemsComponentDefinition)builder).MainHand);
        }
    }

    public class MyObjectBuilder_CharacterHandItemsComponent : MyObjectBuilder_EntityComponent
    {
    }

    [MyComponent(typeof(MyObjectBuilder_CharacterHandItemsComponent))]
    public class MyCharacterHandItemsComponent : MyEntityComponent
    {
        private readonly List<MyHandItemBehaviorBase> m_behaviors = new List<MyHandItemBehaviorBase>();

        // The local character's held tools take the primary and secondary buttons: a context on the tools layer, on the
        // stack while a behaviour is held, fires the action on a new press (while the game's screen has focus) and a new release.
        private readonly VRage.Game.Input.MyInputContext m_inputContext = new VRage.Game.Input.MyInputContext("Hand items") { Layer = VRage.Game.Input.MyInputContextLayer.LayerTools };

        public MyCharacterHandItemsComponent()
        {
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute(VRage.Input.MyControlsGeneral.PRIMARY_TOOL_ACTION.String), VRage.Input.Input.MyInputStateFlags.AllKeysFlag, (ref VRage.Game.Input.MyInputContext.ActionEvent e) => OnToolInput(MyHandItemActionEnum.Primary, e.Flags));
            m_inputContext.RegisterAction(MyStringHash.GetOrCompute(VRage.Input.MyControlsGeneral.SECONDARY_TOOL_ACTION.String), VRage.Input.Input.MyInputStateFlags.AllKeysFlag, (ref VRage.Game.Input.MyInputContext.ActionEvent e) => OnToolInput(MyHandItemActionEnum.Secondary, e.Flags));
        }

        private void OnToolInput(MyHandItemActionEnum action, VRage.Input.Input.MyInputStateFlags flags)
        {
            if (flags == VRage.Input.Input.MyInputStateFlags.IsNewReleased || flags == VRage.Input.Input.MyInputStateFlags.IsNewPressed && Sandbox.Graphics.GUI.MyScreenManager.GetScreenWithFocus() is Sandbox.Game.Gui.MyGuiScreenGamePlay)
                FireAction(action, flags);
        }

        public MyCharacterHandItemsComponentDefinition Definition { get; private set; }
        public MyHandItem MainHand { get; private set; }
        public MyHandItem OffHand { get; private set; }

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            Definition = definition as MyCharacterHandItemsComponentDefinition;
        }

        public override void OnRemovedFromScene()
        {
            m_inputContext.Pop();
            foreach (var behavior in m_behaviors)
                behavior.Deactivate();
            base.OnRemovedFromScene();
        }

        public MyHandItemBehaviorBase Equip(MyHandItem item, MyHandItemBehaviorDefinition definition, bool mainHand = true)
        {
            if (mainHand)
                MainHand = item;
            else
                OffHand = item;
            if (definition == null)
                return null;
            var behavior = MyObjectFactory<MyHandItemBehaviorAttribute, MyHandItemBehaviorBase>.Get().CreateInstance(definition.Id.TypeId);
            if (behavior == null)
                return null;
            behavior.Init(Entity, item, definition);
            m_behaviors.Add(behavior);
            behavior.Activate();
            if (Entity == VRage.Session.MySession.Static?.LocalCharacter)
                m_inputContext.Push();
            return behavior;
        }

        public void Unequip(MyHandItem item)
        {
            if (MainHand == item)
                MainHand = null;
            if (OffHand == item)
                OffHand = null;
            foreach (var behavior in m_behaviors.ToArray())
                if (behavior.Item == item)
                {
                    behavior.Deactivate();
                    m_behaviors.Remove(behavior);
                }
            if (m_behaviors.Count == 0)
                m_inputContext.Pop();
        }

        // A closed holder's behaviours are put away.
        public override void OnBeforeRemovedFromContainer()
        {
            m_inputContext.Pop();
            foreach (var behavior in m_behaviors)
                behavior.Deactivate();
            base.OnBeforeRemovedFromContainer();
        }

        public T GetBehavior<T>() where T : MyHandItemBehaviorBase
        {
            foreach (var behavior in m_behaviors)
                if (behavior is T typed)
                    return typed;
            return null;
        }

        public IEnumerable<MyHandItemBehaviorBase> Behaviors => m_behaviors;

        public void FireAction(MyHandItemActionEnum action, VRage.Input.Input.MyInputStateFlags state)
        {
            foreach (var behavior in m_behaviors.ToArray())
                if ((state & VRage.Input.Input.MyInputStateFlags.Pressed) != 0)
                    behavior.StartAction(action);
                else if ((state & VRage.Input.Input.MyInputStateFlags.Released) != 0)
                    behavior.EndAction(action);
        }

        public MyHandItemActionEnum GetQueuedAction(MyHandItemBehaviorBase behavior) => MyHandItemActionEnum.None;

        public void CancelQueue(MyHandItemBehaviorBase behavior)
        {
        }

        public void ProcessQueue()
        {
        }
    }

    public class MyObjectBuilder_CharacterAnimationControllerComponent : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent
    {
    }

    // Nothing is animated, but an attack plays its phases: an action triggered while an attack is prepared
    // is ready at once; when the attack is released its start, hit and finish follow on the next updates.
    [MyComponent(typeof(MyObjectBuilder_CharacterAnimationControllerComponent))]
    public class MyCharacterAnimationControllerComponent : MyAnimationControllerComponent
    {
        private int m_attackPhase;

        public MyCharacterAnimationControllerComponent()
        {
            ActionTriggered += action =>
            {
                if (action != StrIdStartActionAnimation && action != StrIdStopActionAnimation && Variables.GetValue(StrIdAttackPrepared, out var prepared) && prepared == 1)
                    Variables.SetValue(StrIdAttackReady, 1);
            };
            Callbacks.RegisterCallback(StrIdAttackPrepared, (controller, key, oldValue, newValue) =>
            {
                if (newValue == 0 && Variables.GetValue(StrIdAttackReady, out var ready) && ready == 1)
                {
                    m_attackPhase = 0;
                    AddFixedUpdate(PlayAttack);
                }
            });
        }

        private void PlayAttack()
        {
            var phases = new[] { StrIdAttackReady, StrIdAttackStart, StrIdAttackHit, StrIdAttackFinished };
            if (++m_attackPhase < phases.Length)
                Variables.SetValue(phases[m_attackPhase], 1);
            else
            {
                RemoveFixedUpdate(PlayAttack);
                foreach (var phase in phases)
                    Variables.SetValue(phase, 0);
            }
        }

        public static readonly MyStringId StrIdAttackCharge = MyStringId.GetOrCompute("attackCharge");
        public static readonly MyStringId StrIdAttackFinished = MyStringId.GetOrCompute("attackFinished");
        public static readonly MyStringId StrIdAttackHit = MyStringId.GetOrCompute("attackHit");
        public static readonly MyStringId StrIdAttackPrepared = MyStringId.GetOrCompute("attackPrepared");
        public static readonly MyStringId StrIdAttackReady = MyStringId.GetOrCompute("attackReady");
        public static readonly MyStringId StrIdAttackStart = MyStringId.GetOrCompute("attackStart");
        public static readonly MyStringId StrIdImpactAngle = MyStringId.GetOrCompute("impactAngle");
        public static readonly MyStringId StrIdImpactDirection = MyStringId.GetOrCompute("impactDirection");
        public static readonly MyStringId StrIdImpactDown = MyStringId.GetOrCompute("impactDown");
        public static readonly MyStringId StrIdReloadSpeed = MyStringId.GetOrCompute("reloadSpeed");
        public static readonly MyStringId StrIdStartActionAnimation = MyStringId.GetOrCompute("startActionAnimation");
        public static readonly MyStringId StrIdStopActionAnimation = MyStringId.GetOrCompute("stopActionAnimation");
        public static readonly MyStringId StrIdSwingDirection = MyStringId.GetOrCompute("swingDirection");
        public static readonly MyStringId StrIdSwingSpeed = MyStringId.GetOrCompute("swingSpeed");
        public static readonly MyStringId StrIdToolAction = MyStringId.GetOrCompute("toolAction");
    }

    public struct MyCharacterMovement
    {
        public MyCharacterMovementModifier Modifier;
        public MyCharacterMovementState State;
    }

    public delegate void MyMovementIndicatorHandler(MyCharacterMovementComponent movementComp, ref Vector3 moveIndicator);
    public delegate void MyRotationIndicatorHandler(MyCharacterMovementComponent movementComp, ref Vector2 rotationIndicator, ref Vector3? forcedForward);
    public delegate void MyRotateHeadHandler(MyCharacterMovementComponent movementComp, ref Vector2 rotationIndicator);
    public delegate void MyPostProcessMovementHandler(MyCharacterMovementComponent movementComp, ref MatrixD transform);

    public class MyObjectBuilder_CharacterMovementComponent : VRage.Game.ObjectBuilders.ComponentSystem.MyObjectBuilder_EntityComponent
    {
    }

    // Moves its entity each fixed update: it turns to the forward its rotation handlers force and goes
    // along its move indicator at the speed of its gait (no physics: the entity is placed), set down on
    // a planet's surface with its up against the gravity where it stands. The movement controls on its
    // controller's input context set the move indicator while their keys are held.
    [MyComponent(typeof(MyObjectBuilder_CharacterMovementComponent))]
    public class MyCharacterMovementComponent : MyEntityComponent
    {
        [Flags]
        public enum InteractionFlagsEnum
        {
            None = 0,
        }

        private readonly List<IMyMovementSpeedMultiplier> m_speedMultipliers = new List<IMyMovementSpeedMultiplier>();
        private MyCharacterMovementState m_state;
        private MyCharacterMovement m_movement;

        public event Action<MyCharacterMovement, MyCharacterMovement> OnMovementStateChanged;
        public event MyMovementIndicatorHandler MovementIndicatorHandler;
        public event MyRotationIndicatorHandler RotationIndicatorHandler;
        public event MyRotateHeadHandler RotateHeadHandler;
        public event MyPostProcessMovementHandler OnPostProcessPhysicalMovement;

        public Vector3 MoveIndicator { get; set; }
        public float HeadPitch { get; set; }
        public float HeadYaw { get; set; }
        public bool WantsWalk { get; set; }
        public bool WantsSprint { get; set; }
        public bool WantsJump { get; set; }
        public bool WantsCrouch { get; set; }
        public bool IsWalking => m_movement.Modifier == MyCharacterMovementModifier.Walking;
        public bool IsRunning => m_movement.Modifier == MyCharacterMovementModifier.Running;
        public bool IsSprinting => m_movement.Modifier == MyCharacterMovementModifier.Sprinting || m_movement.Modifier == MyCharacterMovementModifier.Sprint;
        public bool IsCrouching => m_movement.Modifier == MyCharacterMovementModifier.Crouching;
        public bool IsJumping { get; set; }
        public bool IsFalling { get; set; }
        public bool IsFlying { get; set; }

        public MyCharacterMovementState GetMovementState() => m_state;

        public void SetMovementState(MyCharacterMovementState state) => m_state = state;

        public void SetMovement(MyCharacterMovement movement)
        {
            var old = m_movement;
            m_movement = movement;
            OnMovementStateChanged?.Invoke(old, movement);
        }

        /// <summary>
        /// Always succeeds and only sets WantsJump, which Move never reads, so no jump happens
        /// here, unlike the engine, where a successful TryJump makes the character jump.
        /// </summary>
        public bool TryJump()
        {
            WantsJump = true;
            return true;
        }

        /// <summary>
        /// Only sets WantsCrouch, which Move never reads, so the gait never becomes crouching,
        /// unlike the engine, where crouching changes how the character moves.
        /// </summary>
        public bool TryCrouch(bool crouch)
        {
            WantsCrouch = crouch;
            return true;
        }

        public void RegisterSpeedMultiplier(IMyMovementSpeedMultiplier multiplier) => m_speedMultipliers.Add(multiplier);

        // Where its model gives no box (no art here), the character has a standing person's: 1.8 m tall from its feet, as wide as the
        // collision radius that its components' data give (a combat component's), else 0.4 m.
        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();
            var model = Container.Get<MyModelComponent>()?.Model;
            if (model != null && model.BoundingBox.Min != model.BoundingBox.Max)
                return;
            var radius = 0.4f;
            foreach (var component in Container)
                if (component.Definition?.GetType().GetField("CollisionRadius")?.GetValue(component.Definition) is float r && r > 0)
                    radius = r;
            Entity.PositionComp.LocalAABB = new BoundingBox(new Vector3(-radius, 0, -radius), new Vector3(radius, 1.8f, radius));
        }

        private static readonly (MyStringHash Action, Vector3 Direction)[] s_moveControls =
        {
            (MyStringHash.GetOrCompute("MoveForward"), Vector3.Forward), (MyStringHash.GetOrCompute("MoveBackward"), Vector3.Backward),
            (MyStringHash.GetOrCompute("StrafeLeft"), Vector3.Left), (MyStringHash.GetOrCompute("StrafeRight"), Vector3.Right),
        };

        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            m_lastMousePosition = VRage.Input.MyInput.Static.GetMousePosition();
            AddFixedUpdate(Move);
            foreach (var control in s_moveControls)
                Container.Get<MyEntityControllerComponent>()?.InputContext.RegisterAction(control.Action, VRage.Input.Input.MyInputStateFlags.AllKeysFlag, (ref VRage.Game.Input.MyInputContext.ActionEvent action) => OnMoveInput(control.Direction, action.Flags));
        }

        public override void OnRemovedFromScene()
        {
            foreach (var control in s_moveControls)
                Container.Get<MyEntityControllerComponent>()?.InputContext.UnregisterAction(control.Action);
            RemoveFixedUpdate(Move);
            base.OnRemovedFromScene();
        }

        private void OnMoveInput(Vector3 direction, VRage.Input.Input.MyInputStateFlags flags)
        {
            if ((flags & VRage.Input.Input.MyInputStateFlags.IsNewPressed) == VRage.Input.Input.MyInputStateFlags.IsNewPressed)
                MoveIndicator += direction;
            else if ((flags & VRage.Input.Input.MyInputStateFlags.IsNewReleased) == VRage.Input.Input.MyInputStateFlags.IsNewReleased)
                MoveIndicator -= direction;
        }

        // Radians per unit of the rotation indicator, as the target tracking's handler turns it.
        private const float RotationRatio = 0.0025f;

        private Vector2 m_lastMousePosition;

        // The controlled character (its controller's context on the stack, the game's screen focused) is turned by the mouse's
        // movement times the sensitivity: the indicator's Y turns it about its up (positive to the right), its X its head (positive down).
        private Vector2 ReadRotationIndicator()
        {
            var input = VRage.Input.MyInput.Static;
            var delta = input.GetMousePosition() - m_lastMousePosition;
            m_lastMousePosition = input.GetMousePosition();
            if (Container.Get<MyEntityControllerComponent>()?.InputContext.InStack != true || !(Sandbox.Graphics.GUI.MyScreenManager.GetScreenWithFocus() is Sandbox.Game.Gui.MyGuiScreenGamePlay))
                return Vector2.Zero;
            return new Vector2(input.GetMouseYInversion() ? -delta.Y : delta.Y, input.GetMouseXInversion() ? -delta.X : delta.X) * input.GetMouseSensitivity();
        }

        private void Move()
        {
            var rotation = ReadRotationIndicator();
            Vector3? forward = null;
            RotationIndicatorHandler?.Invoke(this, ref rotation, ref forward);
            var matrix = Entity.PositionComp.WorldMatrix;
            var turned = true;
            if (forward is Vector3 f && Vector3D.Reject(f, matrix.Up).LengthSquared() > 1e-6)
                matrix = MatrixD.CreateWorld(matrix.Translation, Vector3D.Normalize(Vector3D.Reject(f, matrix.Up)), matrix.Up);
            else if (rotation.Y != 0)
                matrix = MatrixD.CreateWorld(matrix.Translation, Vector3D.TransformNormal(matrix.Forward, MatrixD.CreateFromAxisAngle(matrix.Up, -rotation.Y * RotationRatio)), matrix.Up);
            else
                turned = false;
            HeadPitch = MathHelper.Clamp(HeadPitch - rotation.X * RotationRatio, -MathHelper.PiOver2, MathHelper.PiOver2);
            var move = MoveIndicator;
            MovementIndicatorHandler?.Invoke(this, ref move);
            if (move == Vector3.Zero)
            {
                // Standing still, it no longer runs or sprints.
                if (IsRunning || IsSprinting)
                    SetMovement(new MyCharacterMovement { Modifier = MyCharacterMovementModifier.Walking, State = m_state });
                if (turned)
                    Entity.PositionComp.SetWorldMatrix(matrix);
                return;
            }
            var modifier = WantsSprint ? MyCharacterMovementModifier.Sprinting : WantsWalk ? MyCharacterMovementModifier.Walking : MyCharacterMovementModifier.Running;
            if (m_movement.Modifier != modifier)
                SetMovement(new MyCharacterMovement { Modifier = modifier, State = m_state });
            // Speeds are fixed at 8, 4 and 1.5 m/s, and the multipliers added through
            // RegisterSpeedMultiplier are never applied, while the engine takes speeds from the
            // character's definition and scales them by those multipliers.
            var speed = modifier == MyCharacterMovementModifier.Sprinting ? 8f : modifier == MyCharacterMovementModifier.Walking ? 1.5f : 4f;
            matrix.Translation += Vector3D.TransformNormal(Vector3.Normalize(move), matrix) * speed * (float)Sandbox.MySandboxGame.FrameTime.TotalSeconds;
            var planet = Sandbox.Game.Entities.MyGamePruningStructureSandbox.GetClosestPlanet(matrix.Translation);
            if (planet != null)
            {
                var up = -Vector3D.Normalize(VRage.Entities.Gravity.MyGravityProviderSystem.CalculateNaturalGravityInPoint(matrix.Translation));
                matrix = MatrixD.CreateWorld(planet.GetClosestSurfacePointGlobal(matrix.Translation), Vector3D.Normalize(Vector3D.Reject(matrix.Forward, up)), up);
            }
            Entity.PositionComp.SetWorldMatrix(matrix);
        }

        public void UnregisterSpeedMultiplier(IMyMovementSpeedMultiplier multiplier) => m_speedMultipliers.Remove(multiplier);
    }

    public class MyCharacterDamageComponent : MyEntityComponent
    {
        public MyDamageInformation LastDamage { get; set; }
        public float HealthImmunitySeconds;

        public void AddTemporaryHealthImmunity(float seconds) => HealthImmunitySeconds = System.Math.Max(HealthImmunitySeconds, seconds);
    }

    public class MyCharacterSoundComponent : MyEntityComponent
    {
        public MyCueId SecondarySound { get; private set; }

        /// <summary>
        /// Only remembers the cue: no sound is played and stopPrevious is ignored, whereas the
        /// engine's component starts playing the cue.
        /// </summary>
        public void StartSecondarySound(MyCueId cueId, bool stopPrevious = false) { SecondarySound = cueId; }
    }

    public struct MyMovementSpeed
    {
    }

    public interface IMyMovementSpeedMultiplier
    {
        void ApplyValue(MyCharacterMovementModifier modifier, ref MyMovementSpeed value);
    }

    public class MyAiDetectorComponent : MyTargetingComponentBase
    {
    }
}
