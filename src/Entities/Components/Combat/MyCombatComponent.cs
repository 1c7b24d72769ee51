/*
 * Resolves melee swings and projectile impacts against characters, where each character is
 * modelled as two stacked vertical cylinders (upper and lower body) whose sides are split into
 * angular hit regions. It then applies the outcome as damage, block or perfect-block results,
 * equipment durability loss, animations, camera shake and stat operations. On a melee swing,
 * DoSwing on the attacker queries entities in a sphere and asks each target's component to sweep
 * the swing arc against its cylinders with TryGetHitPart. It then calls that target's Hit, which
 * compares the struck region with the coverage collected from StartBlocking entries. ProjectileHit
 * first tests the collision of equipped blocking items, then equipped items, then the body. Combat
 * mode and target tracking are driven by a tracker set and a flag whose changes are applied by a
 * one-frame scheduled callback, and the server pushes attack direction, animation, damage text,
 * sounds and shakes to clients through replicated events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Medieval.ObjectBuilders.Components;
using Sandbox.Definitions.Inventory;
using Sandbox.Entities;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.World;
using Medieval.Definitions;
using Medieval.Definitions.Combat;
using Medieval.Definitions.Components;
using Medieval.GameSystems.Combat;
using Medieval.ObjectBuilders.Character;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.Engine.Utils;
using Sandbox.Entities.Components;
using Sandbox.Game;
using Sandbox.Game.Entities;
using Sandbox.Game.Entities.Character;
using Sandbox.Game.Entities.Entity.Stats;
using Sandbox.Game.EntityComponents.Character;
using Sandbox.Game.GUI;
using Sandbox.Game.Gui;
using Sandbox.Game.Inventory;
using Sandbox.Game.Multiplayer;
using Sandbox.Game.Players;
using VRageRender;
using VRageRender.Messages;
using VRage;
using VRage.Audio;
using VRage.Components;
using VRage.Components.Entity.Animations;
using VRage.Components.Entity.Camera;
using VRage.Components.Interfaces;
using VRage.Components.Physics;
using VRage.Components.Session;
using VRage.Definitions.Inventory;
using VRage.Engine;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Game.Models;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.Network;
using VRage.Scene;
using VRage.Utils;
using VRageMath;
using Sandbox.Game.Entities.Entity.Stats.Effects;
using InteractionFlags = Sandbox.Game.EntityComponents.Character.MyCharacterMovementComponent.InteractionFlagsEnum;

namespace Medieval.Entities.Components.Combat
{
    /// <summary>
    /// Four of the listed dependencies are held in the [Automatic] fields further down. Targeting
    /// and tracking are looked up in OnAddedToContainer instead, and the component removes itself
    /// when no targeting component is present.
    /// </summary>
    [StaticEventOwner]
    [MyComponent(typeof(MyObjectBuilder_CombatComponent))]
    [MyDependency(typeof(MyTargetingComponentBase))]
    [MyDependency(typeof(MyTargetTrackingComponent))]
    [MyDependency(typeof(MyEntityStatComponent))]
    [MyDependency(typeof(MyAnimationControllerComponent))]
    [MyDependency(typeof(MyCharacterMovementComponent))]
    [MyDependency(typeof(MyComponentEventBus))]
    [ReplicatedComponent]
    public class MyCombatComponent : MyEntityComponent,
        IMyEventProxy,
        IMyMovementSpeedMultiplier,
        IMyComponentEventProvider
    {
        /// <summary>
        /// Callback stored per blocking entry. Hit passes the attacking combat component with
        /// isMelee true. ProjectileHit passes the projectile owner's combat component, which is
        /// null when the owner has none, with isMelee false.
        /// </summary>
        public delegate void AttackBlockedDelegate(MyCombatComponent attacker, bool isMelee);

        public delegate void BlockStateChangedDelegate(MyCombatComponent combat, bool isBlocking);

        /// <summary>
        /// Raised on the defender for every resolved hit. Damage is 0 when the hit was blocked. For
        /// projectiles the normal is the reversed projectile direction.
        /// </summary>
        public delegate void HitDelegate(MyEntity attackerEntity, bool isMeleeAttack, float damage, Vector3D position, Vector3D normal);

        /// <summary>
        /// Raised by the IsSwinging setter only when the value actually changes.
        /// </summary>
        public delegate void SwingChangedDelegate(MyCombatComponent combat, bool isSwinging);

        /// <summary>
        /// One entry per target that DoSwing struck, recorded only when the caller supplies a
        /// result list.
        /// </summary>
        public struct HitResult
        {
            public MyEntity Target;
            public BlockResponseEnum BlockResponse;
            public Medieval.Definitions.Components.HitRegion HitRegion;
        }

        /// <summary>
        /// One blocking source, keyed by the hand-item behavior that registered it. StartBlocking
        /// updates an existing entry for the same behavior instead of adding a duplicate, and the
        /// list holding these entries is kept sorted by descending Priority.
        /// </summary>
        private class BlockData
        {
            public MyHandItemBehaviorBase BlockingBehavior;
            /// <summary>
            /// Derived from the behavior on every read, so BlockingBehavior must be set before this
            /// or ToString is used.
            /// </summary>
            public MyHandItem BlockingItem => BlockingBehavior.Item;
            public HitRegionFlags Coverage;
            public AttackBlockedDelegate OnAttackBlocked;
            /// <summary>
            /// Passive entries (false) still add their Coverage to BlockedRegions. Only active ones
            /// make IsActivelyBlocking true, which allows perfect blocks and holds combat mode.
            /// </summary>
            public bool IsActiveBlock;
            public int Priority;

            public BlockData() { }
            public BlockData(MyHandItemBehaviorBase blockingBehavior, HitRegionFlags coverage, AttackBlockedDelegate onAttackBlocked, bool isActive, int priority)
            {
                BlockingBehavior = blockingBehavior;
                Coverage = coverage;
                OnAttackBlocked = onAttackBlocked;
                IsActiveBlock = isActive;
                Priority = priority;
            }

            public override string ToString()
            {
                // Produces text of the form "2) <definition id>[<coverage>] Active: True" for
                // inspecting the sorted block list.
                return $"{Priority}) {BlockingItem.DefinitionId}[{Coverage}] Active: {IsActiveBlock}";
            }
        }

        /// <summary>
        /// Action ids triggered on animation controllers by PlayBlockedAnimation. Which id fires
        /// depends on the response and on whether the controller belongs to the attacker or the
        /// defender.
        /// </summary>
        static readonly MyStringId m_strIdYouBlockedAttack = MyStringId.GetOrCompute("you_blocked_attack");
        static readonly MyStringId m_strIdYourAttackWasBlocked = MyStringId.GetOrCompute("your_attack_was_blocked");
        static readonly MyStringId m_strIdYourAttackWasParried = MyStringId.GetOrCompute("your_attack_was_parried");
        static readonly MyStringId m_strIdTookDamage = MyStringId.GetOrCompute("took_damage");

        /// <summary>
        /// Hit produces NotBlocked, Blocked or BlockedPerfect. Parried is still handled by the
        /// durability, camera shake and animation branches.
        /// </summary>
        public enum BlockResponseEnum
        {
            NotBlocked,
            Blocked,
            BlockedPerfect,
            Parried,
        }

        /// <summary>
        /// Surface of a body cylinder reported by LineCylinder. TryGetHitPart turns Top into Head.
        /// Side is turned into a region from the horizontal angle of the contact point.
        /// </summary>
        private enum CylinderFace
        {
            None,
            Side,
            Top,
            Bottom
        }

        /// <summary>
        /// Static switch for debug drawing. On a real change it walks every entity and adds or
        /// removes the DebugDraw fixed update on each combat component. Components added later pick
        /// up the current value in OnAddedToContainer. Assigning the value it already holds does
        /// nothing.
        /// </summary>
        public static bool DebugCombat
        {
            get { return m_debugCombat; }
            set
            {
                if (value != m_debugCombat)
                {
                    foreach (var item in MyEntities.GetEntities())
                    {
                        var combatComponent = item.Get<MyCombatComponent>();
                        if (combatComponent != null)
                        {
                            if (value)
                                combatComponent.AddFixedUpdate(combatComponent.DebugDraw);
                            else
                                combatComponent.RemoveFixedUpdate(combatComponent.DebugDraw);
                        }
                    }

                    m_debugCombat = value;
                }
            }
        }

        /// <summary>
        /// Runs each fixed update while debugging is enabled. It draws the bounds of equipped
        /// blocking items, this character's attack direction, the outline of every hit region
        /// (blocked ones tinted blue), and, for nearby combat components, the region the last debug
        /// swing or the current aim ray would strike.
        /// </summary>
        [FixedUpdate(false, -1)]
        void DebugDraw()
        {
            if (!DebugCombat)
            {
                RemoveFixedUpdate(DebugDraw);
            }

            var equipment = Entity.Get<MyEntityEquipmentComponent>();
            if (equipment != null)
            {
                foreach (var block in m_blockData)
                {
                    var e = equipment.GetEquippedItemEntity(block.BlockingItem);
                    if (e != null)
                        MyRenderProxy.DebugDrawAABB(e.PositionComp.WorldAABB, Color.Yellow);
                }
            }

            MyRenderProxy.DebugDrawText3D(Entity.PositionComp.WorldAABB.Center, AttackDirection.ToString(), Color.Green, 1, false);

            // Needs a swing recorded by DoSwing while DebugCombat was on. The nearby target list
            // is rebuilt every frame from a sphere of that swing's range around the swing origin,
            // excluding this component.
            if (DebugDrawSwing && m_debugSwing != null)
            {
                m_debugTargets.Clear();
                var matrix = Entity.PositionComp.WorldMatrix;
                var origin = Vector3D.Transform(Definition.SwingOrigin, matrix);
                var sphere = new BoundingSphereD(origin, m_debugSwing.Range);
                var entities = PoolManager.Get<List<MyEntity>>();
                MyGamePruningStructure.GetAllEntitiesInSphere(ref sphere, entities, MyEntityQueryType.Static | MyEntityQueryType.Dynamic);

                for (var index = 0; index < entities.Count; index++)
                {
                    MyCombatComponent otherCombatComponent;
                    if (entities[index].Components.TryGet(out otherCombatComponent) && otherCombatComponent != this)
                    {
                        m_debugTargets.Add(otherCombatComponent);
                    }
                }

                entities.Clear();
                PoolManager.Return(ref entities);

                var targetPosition = Entity.PositionComp.WorldAABB.Center;
                if (CurrentTarget != null && CurrentTarget.PositionComp != null)
                    targetPosition = CurrentTarget.PositionComp.WorldAABB.Center;
                MyRenderProxy.DebugDrawText3D(targetPosition, m_debugSwing.Direction.ToString(), Color.Purple, 1, false);
            }

            // Indices 0 through 5 are cast straight to HitRegion. Regions with no case in DrawPart
            // or FillPart draw nothing.
            for (var index = 0; index < 6; index++)
            {
                var region = (HitRegion)index;
                DrawPart(region);
                if ((BlockedRegions & region.ToFlags()) != 0)
                {
                    FillPart(region, Color.Blue, 0.3f);
                }
            }

            foreach (var otherComponent in m_debugTargets)
            {
                if (otherComponent.Entity == null || otherComponent.Entity == Entity)
                    continue;

                if (DebugDrawSwing)
                {
                    Vector3 p;
                    Vector3D hp;
                    var ph = otherComponent.TryGetHitPart(this, m_debugSwing, out hp, out p);
                    otherComponent.FillPart(ph, Color.White, 0.1f);
                }

                if (DebugDrawRayHit)
                {
                    // Aim ray from the swing origin along the aim forward vector. The orange arrow
                    // shows its first 2 units, and any target region it crosses is filled red with
                    // the entry point and velocity arrow.
                    var aim = m_targeting.AimTransform;
                    var position = AimPosition;
                    RayD ray = new RayD(position, aim.Rotation.Forward);
                    MyRenderProxy.DebugDrawArrow3D(ray.Position, ray.Evaluate(2), Color.Orange, Color.Orange);
                    Vector3 projectileVelocity;
                    Vector3D hitPosition;
                    HitRegion hitPart = otherComponent.TryGetHitPart(ray, out hitPosition, out projectileVelocity);
                    if (hitPart != HitRegion.None)
                    {
                        MyRenderProxy.DebugDrawArrow3D(hitPosition, hitPosition + projectileVelocity, Color.Blue, Color.Blue);
                        MyRenderProxy.DebugDrawSphere(hitPosition, 0.05f, Color.Red, 1, true, false);
                        otherComponent.FillPart(hitPart, Color.Red, 0.1f);
                    }
                }
            }

            if (m_targeting != null)
            {
                if (DebugDrawSwingCone)
                {
                    var transform = m_targeting.AimTransform;

                    var position = AimPosition;

                    if (m_debugSwing != null)
                    {
                        // Approximates the swing reach as a cone with a 30 degree half angle. For
                        // a range of 2 the cone base sits 2·cos30 ≈ 1.73 ahead of the aim position
                        // and has a radius of 2·sin30 = 1.0.
                        const float radialSpan = 30.0f;
                        var scale = m_debugSwing.Range * (float)Math.Cos(MathHelper.ToRadians(radialSpan));
                        var reach = transform.Rotation.Forward * scale;
                        MyRenderProxy.DebugDrawCone(position + reach, -reach, transform.Rotation.Up * (float)Math.Sin(MathHelper.ToRadians(radialSpan)) * m_debugSwing.Range, Color.Orange);
                    }
                }
            }
        }

        /// <summary>
        /// Region boundaries are angles in radians around the vertical axis, using the same angle
        /// convention as the hit tests. With FrontAngleHalf = π/4, sideHalf ≈ 0.785. With
        /// SideZonesAngle = 0.5, backHalf ≈ 1.285. With MiddleZoneAngle = 0.57, Right spans
        /// 0.785–1.285, Center 1.285–1.855, Left 1.855–2.356 and Back 2.356–7.069, wrapping past 2π
        /// to close the circle.
        /// </summary>
        private void DrawPart(HitRegion hit)
        {
            var sideHalf = (float)Math.PI / 2 - Definition.FrontAngleHalf;
            var backHalf = sideHalf + Definition.SideZonesAngle;
            var batch = MyRenderProxy.DebugDrawLine3DOpenBatch();
            batch.WorldMatrix = Entity.PositionComp.WorldMatrix;

            Quaternion quaternion;
            Vector3 offset;

            if (hit == HitRegion.Bottom)
                GetLowerBodyMatrix(out quaternion, out offset);
            else
                GetUpperBodyMatrix(out quaternion, out offset);

            // Places the lines relative to the body cylinder's local transform, so the wedges sit
            // where TryGetHitPart places its cylinders. The region transform is applied before the
            // entity's world matrix.
            batch.WorldMatrix = Matrix.CreateFromQuaternion(quaternion, offset) * batch.WorldMatrix;

            switch (hit)
            {
                case HitRegion.Left:
                    DrawWedge(batch, backHalf + Definition.MiddleZoneAngle, MathHelper.Pi - sideHalf, Definition.TopZoneHeight, DebugColorLeft);
                    break;
                case HitRegion.Center:
                    DrawWedge(batch, backHalf, backHalf + Definition.MiddleZoneAngle, Definition.TopZoneHeight, DebugColorCenter);
                    break;
                case HitRegion.Right:
                    DrawWedge(batch, sideHalf, sideHalf + Definition.SideZonesAngle, Definition.TopZoneHeight, DebugColorRight);
                    break;
                case HitRegion.Bottom:
                    DrawWedge(batch, 0, MathHelper.TwoPi, Definition.BottomZoneHeight, DebugColorBottom);
                    break;
                case HitRegion.Back:
                    DrawWedge(batch, MathHelper.Pi - sideHalf, MathHelper.TwoPi + sideHalf, Definition.TopZoneHeight, DebugColorBack);
                    break;
                default:
                    break;
            }
            MyRenderProxy.DebugDrawLine3DSubmitBatch(batch);
        }

        /// <summary>
        /// Filled counterpart of DrawPart using the same angle split. It adds a Head case that
        /// fills a disc at the top of the upper cylinder, at y = TopZoneHeight / 2. The alpha value
        /// controls how strongly the tint overlays the outlines.
        /// </summary>
        private void FillPart(HitRegion hit, Color color, float alpha = 0.1f)
        {
            var sideHalf = (float)Math.PI / 2 - Definition.FrontAngleHalf;
            var backHalf = sideHalf + Definition.SideZonesAngle;

            var batch = MyRenderProxy.PrepareDebugDrawTriangles();
            batch.WorldMatrix = Entity.PositionComp.WorldMatrix;

            Quaternion quaternion;
            Vector3 offset;

            if (hit == HitRegion.Bottom)
                GetLowerBodyMatrix(out quaternion, out offset);
            else
                GetUpperBodyMatrix(out quaternion, out offset);

            batch.WorldMatrix = Matrix.CreateFromQuaternion(quaternion, offset) * batch.WorldMatrix;

            batch.Color = new Color(color, alpha);
            switch (hit)
            {
                case HitRegion.Left:
                    DrawWedge(batch, backHalf + Definition.MiddleZoneAngle, MathHelper.Pi - sideHalf, Definition.TopZoneHeight);
                    break;
                case HitRegion.Center:
                    DrawWedge(batch, backHalf, backHalf + Definition.MiddleZoneAngle, Definition.TopZoneHeight);
                    break;
                case HitRegion.Right:
                    DrawWedge(batch, sideHalf, sideHalf + Definition.SideZonesAngle, Definition.TopZoneHeight);
                    break;
                case HitRegion.Bottom:
                    DrawWedge(batch, 0, MathHelper.TwoPi, Definition.BottomZoneHeight);
                    break;
                case HitRegion.Back:
                    DrawWedge(batch, MathHelper.Pi - sideHalf, MathHelper.TwoPi + sideHalf, Definition.TopZoneHeight);
                    break;
                case HitRegion.Head:
                    FillCircle(batch, new Vector3(0, Definition.TopZoneHeight / 2, 0));
                    break;
                default:
                    break;
            }
            MyRenderProxy.DebugDrawTriangles(batch, batch.WorldMatrix, true, true);
        }

        /// <summary>
        /// Outline version. The segment count is TesselationRate scaled by the arc span: an arc of
        /// π/2 gives 48·0.25 = 12 segments. Arcs shorter than 2π/48 truncate to 0 segments, so only
        /// the two vertical end edges are drawn. Points are placed at (cos a·r, 0, −sin a·r), so a
        /// = π/2 faces the entity's forward.
        /// </summary>
        private void DrawWedge(MyRenderMessageDebugDrawLine3DBatch batch, float angleStart, float angleEnd, float height, Color color)
        {
            var segments = (int)(TesselationRate * (angleEnd - angleStart) / MathHelper.TwoPi);

            var up = new Vector3(0, -height / 2, 0);
            var down = new Vector3(0, height / 2, 0);

            var point1 = new Vector3((float)(Math.Cos(angleStart) * Definition.CollisionRadius), 0, -(float)(Math.Sin(angleStart) * Definition.CollisionRadius));
            var fanEnd = new Vector3((float)(Math.Cos(angleEnd) * Definition.CollisionRadius), 0, -(float)(Math.Sin(angleEnd) * Definition.CollisionRadius));

            batch.AddLine(point1 + up, color, point1 + down, color);
            batch.AddLine(fanEnd + up, color, fanEnd + down, color);

            for (int i = 1; i <= segments; i++)
            {
                var radians = angleStart + i * (angleEnd - angleStart) / segments;
                var point2 = new Vector3((float)(Math.Cos(radians) * Definition.CollisionRadius), 0, -(float)(Math.Sin(radians) * Definition.CollisionRadius));

                batch.AddLine(point1 + up, color, point2 + up, color);
                batch.AddLine(point1 + down, color, point2 + down, color);
                point1 = point2;
            }
        }

        /// <summary>
        /// Triangle version. Each segment adds two triangles forming a strip of the cylinder side
        /// between the two heights. Zero segments draws nothing.
        /// </summary>
        private void DrawWedge(MyRenderMessageDebugDrawTriangles batch, float angleStart, float angleEnd, float height)
        {
            var segments = (int)(TesselationRate * (angleEnd - angleStart) / MathHelper.TwoPi);

            var up = new Vector3(0, -height / 2, 0);
            var down = new Vector3(0, height / 2, 0);

            var point1 = new Vector3((float)(Math.Cos(angleStart) * Definition.CollisionRadius), 0, -(float)(Math.Sin(angleStart) * Definition.CollisionRadius));

            for (int i = 1; i <= segments; i++)
            {
                var radians = angleStart + i * (angleEnd - angleStart) / segments;
                var point2 = new Vector3((float)(Math.Cos(radians) * Definition.CollisionRadius), 0, -(float)(Math.Sin(radians) * Definition.CollisionRadius));
                batch.AddTriangle(point1 + up, point2 + down, point2 + up);
                batch.AddTriangle(point1 + up, point1 + down, point2 + down);
                point1 = point2;
            }
        }

        /// <summary>
        /// Relies on m_localToWorld, which the hit tests set only while DebugCombat is on. The
        /// start is transformed as a point and the direction as a normal, so translation affects
        /// only the start.
        /// </summary>
        private void DrawLineWorld(Vector3D start, Vector3D dir, float length, Color color, bool arrow = true)
        {
            start = Vector3D.Transform(start, m_localToWorld);
            dir = Vector3D.TransformNormal(dir, m_localToWorld);
            if (arrow)
            {
                MyRenderProxy.DebugDrawArrow3D(start, start + dir * length, color);
            }
            else
            {
                MyRenderProxy.DebugDrawLine3D(start, start + dir * length, color, color);
            }
        }

        /// <summary>
        /// Fan of TesselationRate triangles anchored on the first rim point, at angle 0. Each step
        /// connects the previous rim point to the next, and the last triangle closes back onto the
        /// anchor.
        /// </summary>
        private void FillCircle(MyRenderMessageDebugDrawTriangles batch, Vector3 position)
        {
            var point1 = new Vector3(Definition.CollisionRadius, 0, 0) + position;
            var start = point1;
            for (int i = 1; i <= TesselationRate; i++)
            {
                var radians = i * MathHelper.TwoPi / TesselationRate;
                var point2 = new Vector3((float)(Math.Cos(radians) * Definition.CollisionRadius), 0, -(float)(Math.Sin(radians) * Definition.CollisionRadius)) + position;
                batch.AddTriangle(start, point2, point1);
                start = point2;
            }
        }

        /// <summary>
        /// Draws a 32-segment closed loop of position + major·cos + minor·sin in the coordinate
        /// space given by m_localToWorld.
        /// </summary>
        private void DrawEllipse(Vector3 position, Vector3 major, Vector3 minor, Color color)
        {
            var start = position + major;
            var batch = MyRenderProxy.DebugDrawLine3DOpenBatch();
            batch.WorldMatrix = m_localToWorld;
            for (int i = 1; i <= 32; i++)
            {
                double radians = 2 * i * Math.PI / 32;
                var point2 = major * (float)Math.Cos(radians) + minor * (float)Math.Sin(radians) + position;
                batch.AddLine(start, color, point2, color);
                start = point2;
            }
            batch.Dispose();
        }

        /// <summary>
        /// Non-replicated flag to enable/disable floating damage texts per component
        /// </summary>
        public bool DrawFloatingTexts { get; set; }

        /// <summary>
        /// Owners currently requesting combat mode. A set makes repeated adds by the same owner
        /// count once, and WantsCombatMode is true while it is non-empty.
        /// </summary>
        readonly HashSet<object> m_combatModeStack = new HashSet<object>();

        /// <summary>
        /// Schedules a combat mode re-evaluation even when the tracker was already present.
        /// </summary>
        public void AddCombatModeTracker(object tracker)
        {
            if (!m_combatModeStack.Contains(tracker))
            {
                m_combatModeStack.Add(tracker);
            }

            RescheduleCombatModeChanges();
        }

        /// <summary>
        /// Removing an owner that was never added is harmless, and a re-evaluation is still
        /// scheduled.
        /// </summary>
        public void RemoveCombatModeTracker(object tracker)
        {
            if (m_combatModeStack.Contains(tracker))
            {
                m_combatModeStack.Remove(tracker);
            }

            RescheduleCombatModeChanges();
        }

        /// <summary>
        /// Set in Init via an `as` cast, so it is null for a definition of another type. Nearly
        /// every combat and debug path reads it without a check.
        /// </summary>
        public MyCombatComponentDefinition Definition { get; private set; }

        /// <summary>
        /// Union of the coverage of all blocking entries, active or passive. Returns None when
        /// nothing is registered, so no region counts as blocked.
        /// </summary>
        protected HitRegionFlags BlockedRegions
        {
            get
            {
                var result = HitRegionFlags.None;
                foreach (var blocker in m_blockData)
                {
                    result |= blocker.Coverage;
                }

                return result;
            }
        }

        /// <summary>
        /// With a tracking component, only a target that reports itself valid is returned,
        /// otherwise null. Without one it falls back to whatever the targeting component currently
        /// detects.
        /// </summary>
        public MyEntity CurrentTarget
        {
            get
            {
                if (m_tracking != null)
                {
                    if (m_tracking.CurrentTarget != null && m_tracking.CurrentTarget.IsValidTarget)
                        return m_tracking.CurrentTarget.Entity;

                    return null;
                }

                return m_targeting.Detected.Entity;
            }
        }

        public Quaternion AimDirection => m_targeting.AimTransform.Rotation;

        /// <summary>
        /// SwingOrigin is an offset in entity space. This transforms it to world space, and the
        /// result is the origin of both swing sphere queries and attacker aim rays.
        /// </summary>
        public Vector3D AimPosition => Vector3D.Transform(Definition.SwingOrigin, Entity.PositionComp.WorldMatrix);

        private readonly List<MyCombatComponent> m_debugTargets = new List<MyCombatComponent>();
        /// <summary>
        /// Debug-only inverse of the last world-to-local matrix used in a hit test. It lets the
        /// debug lines computed in target-local space be drawn in world space.
        /// </summary>
        private MatrixD m_localToWorld;
        /// <summary>
        /// Receives damage for this character: the entity itself when it implements the interface,
        /// otherwise a component on it. While null, neither melee nor projectile hits apply damage.
        /// </summary>
        IMyDamageReceiver m_damageProxy;
        MyTargetingComponentBase m_targeting = null;
        MyTargetTrackingComponent m_tracking = null;

        [Automatic] readonly MyEntityStatComponent m_statComponent;
        [Automatic] private readonly MyAnimationControllerComponent m_animationController;
        [Automatic] private readonly MyCharacterMovementComponent m_movementComponent;
        [Automatic] private readonly MyComponentEventBus m_eventBusComponent;

        /// <summary>
        /// Surface material used for melee impact effects on the body. It falls back to the "Flesh"
        /// hash when the entity has no physics material.
        /// </summary>
        private MyStringHash m_material;
        bool m_isAttacking = false;
        bool m_isSwinging = false;

        public event BlockStateChangedDelegate OnBlockStateChanged;
        public event Action<MyCombatComponent, BlockResponseEnum> OnBlocked;
        public event SwingChangedDelegate OnSwingChanged;
        public event HitDelegate OnHit;
        public event System.Action OnSwingInterrupted;

        /// <summary>
        /// Blocking entries sorted by descending Priority. Every loop over it, such as durability
        /// loss in Hit, therefore visits higher-priority blockers first.
        /// </summary>
        private List<BlockData> m_blockData = new List<BlockData>();
        /// <summary>
        /// Backing field for WantsTargetTracking. HandleCombatModeChanges copies it into the
        /// tracking component's automatic locking.
        /// </summary>
        private bool m_wantsTargetTracking;

        /// <summary>
        /// Last swing passed to DoSwing while DebugCombat was on. DebugDraw reads it to redraw that
        /// swing's reach.
        /// </summary>
        private Medieval.Definitions.Combat.MyMeleeWeaponBehaviorDefinition.Swing m_debugSwing;

        public override void Init(MyEntityComponentDefinition definition)
        {
            base.Init(definition);
            this.Definition = definition as MyCombatComponentDefinition;
        }

        public override void Deserialize(MyObjectBuilder_EntityComponent builder)
        {
            base.Deserialize(builder);
        }

        public override MyObjectBuilder_EntityComponent Serialize(bool copy = false)
        {
            // Returns the base builder cast to the combat builder type. No combat-specific state
            // is written.
            return (MyObjectBuilder_CombatComponent)base.Serialize(copy);
        }

        public override bool IsSerialized
        {
            get { return true; }
        }

        /// <summary>
        /// Order matters here. Without a targeting component the component removes itself and
        /// returns before subscribing to tracking or registering as a speed multiplier.
        /// OnBeforeRemovedFromContainer therefore checks each of those before undoing it.
        /// </summary>
        public override void OnAddedToContainer()
        {
            base.OnAddedToContainer();

            if (DebugCombat)
            {
                AddFixedUpdate(DebugDraw);
            }

            // Checks the entity itself first, then a component implementing the receiver, so an
            // entity that implements the interface directly takes precedence.
            m_damageProxy = (Entity as IMyDamageReceiver) ?? Entity.Components.Get<IMyDamageReceiver>();
            m_targeting = Container.Get<MyTargetingComponentBase>();

            if (m_targeting == null)
            {
                Container.Remove(this);
                return;
            }

            m_tracking = Container.Get<MyTargetTrackingComponent>();
            if (m_tracking != null)
                m_tracking.OnSwingDirectionChanged += m_tracking_OnSwingDirectionChanged;

            m_material = Entity?.Physics?.MaterialType ?? MyStringHash.GetOrCompute("Flesh");
            if (m_movementComponent != null)
            {
                m_movementComponent.RegisterSpeedMultiplier(this);
            }
        }

        /// <summary>
        /// Undoes the subscriptions made on add. The tracking handler is detached before the
        /// reference is dropped, so it cannot fire on a removed component.
        /// </summary>
        public override void OnBeforeRemovedFromContainer()
        {
            m_damageProxy = null;
            m_targeting = null;

            if (m_tracking != null)
            {
                m_tracking.OnSwingDirectionChanged -= m_tracking_OnSwingDirectionChanged;
                m_tracking = null;
            }

            if (m_movementComponent != null)
            {
                m_movementComponent.UnregisterSpeedMultiplier(this);
            }

            base.OnBeforeRemovedFromContainer();
        }

        /// <summary>
        /// Spectator tracking only matters while in the scene. The handler is added here and
        /// removed in OnRemovedFromScene to keep the pair balanced.
        /// </summary>
        public override void OnAddedToScene()
        {
            base.OnAddedToScene();
            MySessionComponentSpectator.OnTargetTrackingChanged += HandleSpectatorTrackingChanged;
        }

        public override void OnRemovedFromScene()
        {
            MySessionComponentSpectator.OnTargetTrackingChanged -= HandleSpectatorTrackingChanged;
            base.OnRemovedFromScene();
        }

        #region Debug drawing

        /// <summary>
        /// Global debug flags shared by all combat components. DebugDamage also enables the
        /// floating texts for damage and blocks.
        /// </summary>
        public static bool DebugDrawRayHit = false;
        public static bool DebugDrawSwingCone = true;
        public static bool DebugDrawSwing = true;
        public static bool DebugDamage = false;
        private static bool m_debugCombat;

        /// <summary>
        /// Number of segments used for a full circle in the debug wedges and discs.
        /// </summary>
        const int TesselationRate = 48;

        private static readonly Color DebugColorCenter = Color.LawnGreen;
        private static readonly Color DebugColorLeft = Color.DeepSkyBlue;
        private static readonly Color DebugColorRight = Color.OrangeRed;
        private static readonly Color DebugColorBottom = Color.Gold;
        private static readonly Color DebugColorBack = Color.DarkMagenta;
        private static readonly Color DebugColorHead = Color.Crimson;

        public override string DebugName
        {
            get
            {
                return "MyCombatComponent";
            }
        }

        /// <returns>proper matrix for character upper body's collision and rotation</returns>
        private void GetUpperBodyMatrix(out Quaternion quaternion, out Vector3 offset)
        {
            // The entity's own forward is expressed in its inverse-scaled space. Without scaling
            // this gives Vector3.Forward, so the rotation is identity. Any remaining rotation is
            // halved by the slerp toward identity. The cylinder is centered on SwingOrigin.
            offset = Definition.SwingOrigin;
            var invertedWorldMatrix = Entity.PositionComp.WorldMatrixInvScaled;
            var forward = Vector3D.TransformNormal(Entity.PositionComp.WorldMatrix.Forward, invertedWorldMatrix);
            quaternion = Quaternion.CreateFromTwoVectors(Vector3.Forward, (Vector3)forward);
            quaternion = Quaternion.Slerp(quaternion, Quaternion.Identity, 0.5f);
        }

        /// <summary>
        /// The lower body cylinder is unrotated and centered at half the bottom zone height. With
        /// the half-height used by the ray test, it spans y = 0 to BottomZoneHeight in entity
        /// space.
        /// </summary>
        private void GetLowerBodyMatrix(out Quaternion quaternion, out Vector3 offset)
        {
            quaternion = Quaternion.Identity;
            offset = new Vector3(0, Definition.BottomZoneHeight / 2, 0);
        }

        /// <summary>
        /// Arc angle: acos of the dot with forward gives 0–180 degrees, mirrored to 180–360 when
        /// the projectile heads against the entity's right. For a direction equal to −Right: the
        /// dot with forward is 0, giving 90°; the dot with right is −1, so the angle becomes 270°.
        /// dotDown &gt; 0.8 marks a downward hit within about 37° of straight down.
        /// </summary>
        public MyEntity ProjectileHit(MyProjectile projectile, MyEntity hitEntity, MyStringHash damageType, float damage, MyHitInfo hitInfo, Vector3D projectileDirection)
        {
            var dot = projectileDirection.Dot(this.Entity.PositionComp.WorldMatrix.Forward);
            var dot2 = projectileDirection.Dot(this.Entity.PositionComp.WorldMatrix.Right);
            float arcDegrees = MathHelper.ToDegrees((float)Math.Acos(dot));

            if (dot2 < 0)
                arcDegrees = 180 + (180 - arcDegrees);

            var dotDown = projectileDirection.Dot(this.Entity.PositionComp.WorldMatrix.Down);
            var angleFactor = 0.8;

            // Blocking items are tested in priority order. The first one either struck directly or
            // crossed by a 4-unit segment (2 units either side of the hit point) wins, and the
            // projectile ends there without body damage.
            var targetEquipment = Entity.Get<MyEntityEquipmentComponent>();
            if (targetEquipment != null)
            {
                foreach (var block in m_blockData)
                {
                    var blockEntity = targetEquipment.GetEquippedItemEntity(block.BlockingItem);

                    if (blockEntity != null)
                    {
                        var model = (blockEntity.ModelCollision != null && blockEntity.ModelCollision.CollisionShapes != null) ? blockEntity.ModelCollision : blockEntity.Model;
                        if (model != null && model.CollisionShapes != null)
                        {
                            MyIntersectionResultLineTriangleEx? triangleIntersectionEx = null;
                            var line = new LineD(hitInfo.Position - 2 * projectileDirection, hitInfo.Position + 2 * projectileDirection);
                            var intersectsBlock = blockEntity.GetIntersectionWithLine(ref line, ref triangleIntersectionEx, IntersectionFlags.ALL_TRIANGLES);
                            if (blockEntity == hitEntity || intersectsBlock)
                            {
                                // Make sure we're not hitting some other part in the projectile way
                                MyIntersectionResultLineTriangleEx? entIntersect = null;
                                // If the character's own geometry meets the segment closer to its
                                // start than the blocking item does, the item is skipped. When the
                                // item gave no triangle result, the entity's position is compared
                                // instead. Squared distances are compared.
                                if (Entity.GetIntersectionWithLine(ref line, ref entIntersect, IntersectionFlags.ALL_TRIANGLES))
                                {
                                    double distance = 0;
                                    if (triangleIntersectionEx.HasValue)
                                    {
                                        distance = (triangleIntersectionEx.Value.IntersectionPointInWorldSpace - (hitInfo.Position - 2 * projectileDirection)).LengthSquared();
                                    }
                                    else
                                    {
                                        distance = (Entity.PositionComp.GetPosition() - (hitInfo.Position - 2 * projectileDirection)).LengthSquared();
                                    }
                                    // THere's something in the way here!!
                                    if ((entIntersect.Value.IntersectionPointInWorldSpace - (hitInfo.Position - 2 * projectileDirection)).LengthSquared() < distance)
                                        continue;
                                }

                                // Durability drops by the damage times the projectile multiplier,
                                // truncated to int. For example, 30 damage × 0.5 gives
                                // UpdateDurability(−15).
                                block.BlockingBehavior.UpdateDurability((int)(-damage * Definition.EquipmentDamageMultiplierProjectile));
                                block.OnAttackBlocked?.Invoke(projectile.OwnerEntity.Get<MyCombatComponent>(), false);

                                //play sound and particles for the blocking item
                                MyStringHash blockMaterial = block.BlockingItem.GetDefinition().PhysicalMaterial;
                                // A melee weapon behavior's weapon material overrides the item's
                                // physical material for the impact effect.
                                var behavior = block.BlockingBehavior as MyMeleeWeaponsBehavior;
                                if (behavior != null)
                                {
                                    blockMaterial = behavior.WeaponMaterial;
                                }

                                MyDestructionEffectsComponent.PlayEffect(projectile.ProjectileMaterial, blockMaterial, hitInfo.Position, hitInfo.Normal, 1, Sync.IsServer);

                                // A blocked projectile shakes the camera as a Center block, plays
                                // the block animation, reports 0 damage through OnHit, and returns
                                // the blocking item's entity.
                                PerformImpactShake(HitRegion.Center, BlockResponseEnum.Blocked, 0, true);
                                PlayBlockedAnimation(null, Entity, BlockResponseEnum.Blocked, arcDegrees, dotDown > angleFactor);

                                if (DebugDamage || DrawFloatingTexts)
                                    MyDebugFloatingTexts.AddText(hitInfo.Position, $"Blocked!", Color.Red, 1, 1f);

                                OnHit?.Invoke(projectile.OwnerEntity, false, 0, hitInfo.Position, -projectileDirection);

                                return blockEntity;
                            }
                        }
                    }
                }

                //Tried hitting their stuff, forget it, go for the body instead
                if (targetEquipment.IsEquipped(hitEntity))
                {
                    var inventoryItem = hitEntity.Get<MyInventoryItemComponent>();
                    if (inventoryItem != null)
                    {
                        var def = inventoryItem.Item.GetDefinition();
                        MyDestructionEffectsComponent.PlayEffect(projectile.ProjectileMaterial, def.PhysicalMaterial, hitInfo.Position, hitInfo.Normal, 1, Sync.IsServer);
                    }

                    return hitEntity;
                }
            }

            //Not blocked at all, just out of luck or missed everything on target then.
            MyDestructionEffectsComponent.PlayEffect(projectile.ProjectileMaterial, Entity.Physics.MaterialType, hitInfo.Position, hitInfo.Normal, 1, Sync.IsServer);

            PerformImpactShake(HitRegion.Center, BlockResponseEnum.NotBlocked, 0, true);
            PlayBlockedAnimation(null, Entity, BlockResponseEnum.NotBlocked, arcDegrees, dotDown > angleFactor);

            if (m_damageProxy != null && Sync.IsServer)
            {
                var information = new MyDamageInformation(damage, damageType, projectile.OwnerEntity, hitInfo);
                m_damageProxy.DoDamage(information);
            }

            if (DebugDamage || DrawFloatingTexts)
                MyDebugFloatingTexts.AddText(hitInfo.Position, ((int)damage).ToString(), Color.Red, 1, 1f);

            OnHit?.Invoke(projectile.OwnerEntity, false, damage, hitInfo.Position, -projectileDirection);

            return this.Entity;
        }

        #endregion

        #region Combat

        /// <summary>
        /// Determines if this component is attacking (swinging).
        /// </summary>
        public bool IsAttacking
        {
            get
            {
                return m_isAttacking;
            }

            set
            {
                // When an attack ends, AttackDirection is brought back in line with the tracking
                // component's current swing direction. During an attack,
                // m_tracking_OnSwingDirectionChanged does not apply direction changes on the
                // server or for the local character.
                m_isAttacking = value;
                if (!m_isAttacking && m_tracking != null)
                    SetAttackDirection(m_tracking.CurrentSwingDirection);
            }
        }

        /// <summary>
        /// Determines whether the character is currently swinging
        /// </summary>
        public bool IsSwinging
        {
            get
            {
                return m_isSwinging;
            }

            set
            {
                // Listeners are only notified on a real change, so setting the same value
                // repeatedly raises nothing.
                if (m_isSwinging != value)
                {
                    m_isSwinging = value;
                    if (OnSwingChanged != null)
                    {
                        OnSwingChanged(this, m_isSwinging);
                    }
                }
            }
        }

        /// <summary>
        /// Swing direction that the character swung on, is replicated and if it's modified on server, it is broadcasted to all affected clients.
        /// </summary>
        public SwingDirection AttackDirection { get; set; }

        /// <summary>
        /// Current Swing Charge (extra damage gotten from holding a weapon before swinging). Reset on attack start.
        /// </summary>
        public float SwingCharge { get; private set; }

        /// <summary>
        /// Maps a swing direction to the float stored in animation variables: Left 1, Right 2,
        /// Forward 3, Center 4, None or unknown 0. Both the swing direction variable and the impact
        /// direction variable in Hit use it.
        /// </summary>
        private float ComputeSwingDirectionAnimationValue(SwingDirection direction)
        {
            switch (direction)
            {
                case SwingDirection.Right:
                    return 2.0f;
                case SwingDirection.Left:
                    return 1.0f;
                case SwingDirection.Forward:
                    return 3.0f;

                case SwingDirection.Center:
                    return 4.0f;
                case SwingDirection.None:
                default:
                    return 0.0f;
            }
        }

        #region Swing Direction

        /// <summary>
        /// Reliable broadcast event. The server applies the direction locally and re-raises it to
        /// clients. A client running it, whether locally or on receipt, only updates its own state
        /// because the raise is limited to the server.
        /// </summary>
        [Event, Broadcast, Reliable]
        public void SetAttackDirection(SwingDirection newDirection)
        {
            AttackDirection = newDirection;

            var animValue = ComputeSwingDirectionAnimationValue(newDirection);
            m_animationController.Variables.SetValue(MyCharacterAnimationControllerComponent.StrIdSwingDirection, animValue);

            if (Sync.IsServer)
                MyMultiplayer.RaiseEvent(this, x => x.SetAttackDirection, newDirection);
        }

        #endregion

        /// <summary>
        /// Tries hitting all entities in swing range with optional halting after first hit (for performance).
        /// </summary>
        public bool DoSwing(MyEquipmentItemDefinition item, MyStringHash itemMaterial, Medieval.Definitions.Combat.MyMeleeWeaponBehaviorDefinition.Swing swing, List<HitResult> hitResults, bool haltAfterFirstHit = true)
        {
            // Collects entities in a sphere of the swing range around the swing origin. Each other
            // combat component gets a hit test and then its Hit. Targets are visited in the
            // query's order, not sorted by distance. Returns true if any region was struck, even
            // when Hit bailed out because this attacker was not flagged as attacking.
            var response = BlockResponseEnum.NotBlocked;
            var matrix = Entity.PositionComp.WorldMatrix;
            var position = Vector3D.Transform(Definition.SwingOrigin, matrix);
            var entities = PoolManager.Get<List<MyEntity>>();
            var sphere = new BoundingSphereD(position, swing.Range);
            MyGamePruningStructure.GetAllEntitiesInSphere(ref sphere, entities, MyEntityQueryType.Dynamic | MyEntityQueryType.Static);

            bool hit = false;

            HitRegion region = HitRegion.None;

            for (var index = 0; index < entities.Count; index++)
            {
                MyCombatComponent combatComponent;
                if (entities[index].Components.TryGet(out combatComponent) && combatComponent != this)
                {
                    Vector3D hitPosition;
                    Vector3 hitNormal;
                    region = combatComponent.TryGetHitPart(this, swing, out hitPosition, out hitNormal);
                    if (region != HitRegion.None)
                    {
                        response = combatComponent.Hit(this, item, itemMaterial, swing, region, hitPosition, hitNormal);

                        if (hitResults != null)
                        {
                            HitResult hitResult = new HitResult();
                            hitResult.Target = entities[index];
                            hitResult.BlockResponse = response;
                            hitResult.HitRegion = region;
                            hitResults.Add(hitResult);
                        }

                        hit = true;

                        // The first blocked response fires OnBlocked and ends the swing, so a
                        // blocker stops the swing from reaching anyone behind it.
                        if (response != BlockResponseEnum.NotBlocked)
                        {
                            OnBlocked?.Invoke(this, response);
                            break;
                        }

                        // An unblocked hit adds threat 50 toward the struck target on the
                        // attacker's tracking. The threat is added before the optional halt, so it
                        // happens even for the single-target case.
                        var lockable = combatComponent.Entity.Get<MyTargetLockableEntityComponent>();
                        if (lockable != null && m_tracking != null)
                            m_tracking.AddThreat(lockable, 50);

                        if (haltAfterFirstHit)
                            break;
                    }
                }
            }

            // The swing and nearby targets are kept only in debug mode, for DebugDraw to redraw.
            if (DebugCombat)
            {
                m_debugSwing = swing;
                m_debugTargets.Clear();
                for (var index = 0; index < entities.Count; index++)
                {
                    MyCombatComponent c;
                    if (entities[index].Components.TryGet(out c) && c != this)
                    {
                        m_debugTargets.Add(c);

                    }
                }
            }

            PoolManager.Return(ref entities);

            return hit;
        }

        #region Heavy Attack

        public void OnHeavyAttackReady(bool isFullyCharged)
        {
            // A fully charged attack uses the full cue, otherwise the ready cue. An unset cue
            // plays nothing.
            var cueId = isFullyCharged ? Definition.ChargeAttackFullCue : Definition.ChargeAttackReadyCue;
            if (cueId.IsNull)
                return;

            // The local character hears the cue directly. On a server the cue is sent by its name
            // only to the player controlling this entity. Other clients do nothing.
            if (Entity == MySession.Static.LocalCharacter)
                MyGuiAudio.PlaySound(cueId);
            else if (Sync.IsServer)
            {
                var player = MyPlayers.Static.GetControllingPlayer(Entity);
                if (player != null)
                    MyMultiplayer.RaiseEvent(this, x => x.PlaySound, cueId.Hash.String, player);
            }
        }

        /// <summary>
        /// Client message for playing sounds
        /// </summary>
        [Event, Reliable, Client]
        private void PlaySound(string soundId)
        {
            // Client side of the sound event. The cue is rebuilt from the hash string the server
            // sent.
            MyGuiAudio.PlaySound(new MyCueId(soundId));
        }

        public void OnStartHeavyAttack(float swingCharge)
        {
            // The stored charge drives Hit's choice of charged swing data, damage interpolation
            // and camera shake strength, until ResetSwingCharge sets it back to 0.
            SwingCharge = swingCharge;

            // The charge attack event fires on the event bus only for a positive charge and a
            // configured event name. HasEvent reports that same name.
            if (swingCharge > 0 && !string.IsNullOrWhiteSpace(Definition.ChargeAttackEvent))
            {
                m_eventBusComponent?.Invoke(Definition.ChargeAttackEvent, true);
            }
        }

        /// <summary>
        /// Resets current swing charge
        /// </summary>
        public void ResetSwingCharge()
        {
            SwingCharge = 0;
        }

        /// <summary>
        /// Handles either blocked hit (damage to shield) or regular hit (damage and results)
        /// </summary>
        private BlockResponseEnum Hit(MyCombatComponent attacker, MyEquipmentItemDefinition item, MyStringHash itemMaterial, Medieval.Definitions.Combat.MyMeleeWeaponBehaviorDefinition.Swing swing, HitRegion region, Vector3D position, Vector3 normal)
        {
            // A target only reacts while the attacker is flagged as attacking. Otherwise it
            // returns NotBlocked with no damage, threat or effects.
            if (!attacker.IsAttacking)
                return BlockResponseEnum.NotBlocked;

            // The defender's tracking gains threat 25 toward the attacker's lockable component.
            if (m_tracking != null)
            {
                var targetingComponent = attacker.Entity.Get<MyTargetLockableEntityComponent>();
                m_tracking.AddThreat(targetingComponent, 25);
            }

            // The defender's animation records which way the blow came from, using the attacker's
            // direction value.
            var animValue = ComputeSwingDirectionAnimationValue(attacker.AttackDirection);
            m_animationController.Variables.SetValue(MyCharacterAnimationControllerComponent.StrIdImpactDirection,
                animValue);

            // Compute attack degrees and dot product, etc.

            Vector3D direction = Vector3D.Zero;
            float arcDegrees = 0f;
            bool isDownwards = false;

            // The sweep direction is derived in the attacker's horizontal plane from the
            // flattened, normalized vector from attacker to target. Left crosses it with −Up and
            // Right with Up, giving a sideways vector. Forward uses the vector itself and marks
            // the hit as downward. Center or None leave the direction zero, so the dot is 0 and
            // the arc is 90°.
            switch (attacker.AttackDirection)
            {
                case SwingDirection.Left:
                    {
                        var attackerPosition = attacker.Entity.PositionComp.GetPosition();
                        var closestPointOnTargetFlat = (Vector3D.ProjectPointToPlane(Entity.PositionComp.GetPosition(), attackerPosition,
                            attacker.Entity.PositionComp.WorldMatrix.Up) - attackerPosition);
                        closestPointOnTargetFlat.Normalize();
                        direction = Vector3D.Cross(closestPointOnTargetFlat, -attacker.Entity.PositionComp.WorldMatrix.Up);

                        break;
                    }
                case SwingDirection.Right:
                    {
                        var attackerPosition = attacker.Entity.PositionComp.GetPosition();
                        var closestPointOnTargetFlat = (Vector3D.ProjectPointToPlane(Entity.PositionComp.GetPosition(), attackerPosition,
                            attacker.Entity.PositionComp.WorldMatrix.Up) - attackerPosition);
                        closestPointOnTargetFlat.Normalize();
                        direction = Vector3D.Cross(closestPointOnTargetFlat, attacker.Entity.PositionComp.WorldMatrix.Up);

                        break;
                    }
                case SwingDirection.Forward:
                    {
                        var attackerPosition = attacker.Entity.PositionComp.GetPosition();
                        var closestPointOnTargetFlat = (Vector3D.ProjectPointToPlane(Entity.PositionComp.GetPosition(), attackerPosition,
                            attacker.Entity.PositionComp.WorldMatrix.Up) - attackerPosition);
                        closestPointOnTargetFlat.Normalize();
                        direction = closestPointOnTargetFlat;
                        isDownwards = true;
                        break;
                    }
            }

            // Same 0–360° arc convention as ProjectileHit, measured against this defender's own
            // forward and right vectors.
            var dot = direction.Dot(Entity.PositionComp.WorldMatrix.Forward);
            var dot2 = direction.Dot(Entity.PositionComp.WorldMatrix.Right);

            arcDegrees = MathHelper.ToDegrees((float)Math.Acos(dot));
            if (dot2 < 0)
                arcDegrees = 180 + (180 - arcDegrees);

            float damage = 0f;

            // Pick the right swing for swinging
            var swingData = swing.LightAttack;
            // Charged data is used only with a positive charge and a swing that defines a charged
            // attack. Charged damage is interpolated by charge: with a minimum of 10, a maximum of
            // 30 and a charge of 0.5, damage is 20. Light attacks roll a random value between the
            // minimum and maximum. Without swing data damage stays 0.
            if (attacker.SwingCharge > 0.0f && swing.ChargedAttack != null)
            {
                swingData = swing.ChargedAttack;
            }

            if (swingData != null)
            {
                damage = swingData.IsChargedAttack
                    ? MathHelper.Lerp(swingData.MinimumDamage, swingData.MaximumDamage, attacker.SwingCharge)
                    : MyRandom.Instance.Next(swingData.MinimumDamage, swingData.MaximumDamage);
            }

            // The defender animation goes to the entity behind the damage receiver: the receiver
            // itself if it is an entity, or the entity owning the receiver component. Without a
            // receiver it stays this entity.
            var sourceEntity = attacker.Entity;
            var targetEntity = Entity;
            if (m_damageProxy != null)
            {
                targetEntity = m_damageProxy as MyEntity;
                if (targetEntity == null)
                {
                    var component = m_damageProxy as MyEntityComponent;
                    if (component != null)
                        targetEntity = component.Entity;
                }
            }


            // The region is blocked when any registered blocker, active or passive, covers it.
            var blockResult = ((BlockedRegions & region.ToFlags()) != 0)
                ? BlockResponseEnum.Blocked
                : BlockResponseEnum.NotBlocked;

            if (blockResult == BlockResponseEnum.NotBlocked)
            {
                if (DebugCombat)
                {
                    FillPart(region, Color.Red, 0.3f);
                }

                // Damage is server-only. The server broadcasts the damage text event first, then
                // applies the damage as weapon damage attributed to the attacker's entity.
                if (m_damageProxy != null && Sync.IsServer)
                {
                    MyMultiplayer.RaiseEvent(this, x => x.NotifyDamageTaken, (int)region, damage);

                    var information = new MyDamageInformation(damage, MyDamageType.Weapon, attacker.Entity);
                    m_damageProxy.DoDamage(information);
                }

                // DAMAGE IT
                // inflict blood, cut marks, show screen damage animation
                PerformImpactShake(region, BlockResponseEnum.NotBlocked, attacker.SwingCharge, true);

                PlayBlockedAnimation(sourceEntity, targetEntity, BlockResponseEnum.NotBlocked, arcDegrees, isDownwards);

                MyDestructionEffectsComponent.PlayEffect(itemMaterial, m_material, position, normal, 1, Sync.IsServer);

                if (Sync.IsServer)
                {
                    // On the server, the defender runs its own got-hit operations and the attacker
                    // runs its hit-target operations. Both are tagged with the attacker's entity
                    // id.
                    foreach (var operation in Definition.GotHitOperations)
                    {
                        m_statComponent.AddOperation(operation, sourceEntity.EntityId);
                    }

                    foreach (var operation in attacker.Definition.HitTargetOperations)
                    {
                        attacker.m_statComponent.AddOperation(operation, sourceEntity.EntityId);
                    }
                }

                OnHit?.Invoke(attacker.Entity, true, damage, position, normal);

                // Finds, among bones whose name contains "Upperarm1", the one nearest the hit
                // point in entity-local space. If none matches, the identity translation leaves
                // boneWorld equal to the entity's world matrix.
                var bones = Entity.Get<MySkeletonComponent>();
                var posMatrix = Entity.PositionComp.WorldMatrixInvScaled;
                var localPosition = Vector3D.Transform(position, posMatrix);
                var translationMatrix = Matrix.Identity;
                MyCharacterBone bone = null;
                var closestBoneDistance = Double.MaxValue;

                for (var i = 0; i < bones.CharacterBones.Length; i++)
                {
                    var boneData = bones.CharacterBones[i];
                    var boneTransform = bones.BoneAbsoluteTransforms[i];
                    if (boneData.Name.Contains("Upperarm1"))
                    {
                        var distance = (boneTransform.Translation - localPosition).LengthSquared();
                        if (bone == null || distance < closestBoneDistance)
                        {
                            bone = boneData;
                            closestBoneDistance = (boneTransform.Translation - localPosition).LengthSquared();
                            translationMatrix = boneTransform;
                        }
                    }
                }

                // Finalize to world matrix context
                var boneWorld = translationMatrix * Entity.PositionComp.WorldMatrix;

                // Position is where along the hit ray, normal is which side - specifically, normal should face the stricken surface, so this should output a normal to that surface
                var normalTo = Entity.GetPosition();
                // The normal points from the entity position toward that bone's projection onto
                // the entity's horizontal plane, so it lies flat and faces outward on the struck
                // side.
                var fromCur = boneWorld.Translation;
                var closestPointOnTargetFlat = (Vector3D.ProjectPointToPlane(fromCur, Entity.GetPosition(),
                    Entity.WorldMatrix.Up));

                position = boneWorld.Translation;
                normal = Vector3.Normalize(closestPointOnTargetFlat - normalTo);

                return BlockResponseEnum.NotBlocked;
            }
            else if (blockResult == BlockResponseEnum.Blocked)
            {
                // Check the angle to see if this could parry successfully.
                if ((AttackDirection == SwingDirection.Left && swing.Direction == SwingDirection.Right) || (AttackDirection == SwingDirection.Right && swing.Direction == SwingDirection.Left) || (AttackDirection == SwingDirection.Forward && swing.Direction == SwingDirection.Forward) || (AttackDirection == SwingDirection.Center && swing.Direction == SwingDirection.Center))
                {
                    if (IsActivelyBlocking)
                    {
                        blockResult = BlockResponseEnum.BlockedPerfect;

                        if (Definition.StaggeredAttackerEffects.Count > 0)
                        {
                            var statComponent = sourceEntity.Get<MyEntityStatComponent>();
                            if (statComponent != null)
                            {
                                foreach (var operation in Definition.StaggeredAttackerEffects)
                                {
                                    statComponent.AddOperation(operation, 0);
                                }
                            }
                        }

                        if (Definition.StaggeredDefenderEffects.Count > 0 && m_statComponent != null)
                        {
                            foreach (var operation in Definition.StaggeredDefenderEffects)
                            {
                                m_statComponent.AddOperation(operation, 0);
                            }
                        }
                    }
                }

                {
                    //this stuff not moved to StaggeredDefenderEffect because it's either 2 different cues playing for perfect block and blocking or 2 different animations if I move perfect block out from here.
                    var cueId = Definition.BlockCue;
                    if (!cueId.IsNull)
                    {
                        //regular blocking behavior
                        if (Entity == MySession.Static.LocalCharacter)
                        {
                            MyGuiAudio.PlaySound(Definition.BlockCue);
                        }
                        else if (Sync.IsServer)
                        {
                            var player = MyPlayers.Static.GetControllingPlayer(Entity);
                            if (player != null)
                                MyMultiplayer.RaiseEvent(this, x => x.PlaySound, cueId.Hash.String, player);
                        }
                    }
                }

                // Shake and block animation use the final response. The animation gets the default
                // angle of 0 and is not marked as downward.
                PerformImpactShake(region, blockResult, attacker.SwingCharge, true);

                PlayBlockedAnimation(sourceEntity, targetEntity, blockResult);

                // Damage clientside blocker's shield, inflict fear/damage?
                foreach (var block in m_blockData)
                {
                    if (block.Coverage.HasFlag(region.ToFlags()))
                    {
                        var blockMaterial = block.BlockingItem.GetDefinition().PhysicalMaterial;
                        var behavior = block.BlockingBehavior as MyMeleeWeaponsBehavior;
                        if (behavior != null)
                        {
                            blockMaterial = behavior.WeaponMaterial;
                        }

                        MyDestructionEffectsComponent.PlayEffect(itemMaterial, blockMaterial, position, normal, 1, Sync.IsServer);

                        switch (blockResult)
                        {
                            case BlockResponseEnum.Blocked:
                                block.BlockingBehavior.UpdateDurability((int)(-damage * Definition.EquipmentDamageMultiplierBlock));
                                break;
                            case BlockResponseEnum.BlockedPerfect:
                                block.BlockingBehavior.UpdateDurability((int)(-damage * Definition.EquipmentDamageMultiplierBlockPerfect));
                                break;
                            case BlockResponseEnum.Parried:
                                block.BlockingBehavior.UpdateDurability((int)(-damage * Definition.EquipmentDamageMultiplierParry));
                                break;
                        }

                        block.OnAttackBlocked?.Invoke(attacker, true);

                        break;
                    }
                }

                // On the server, the defender runs its blocked-attack operations and the attacker
                // runs its target-blocked operations.
                if (Sync.IsServer)
                {
                    //perform attack blocked operations
                    foreach (var operation in Definition.BlockedAttackOperations)
                    {
                        m_statComponent.AddOperation(operation, sourceEntity.EntityId);
                    }

                    //perform target blocked attack operations
                    foreach (var operation in attacker.Definition.TargetBlockedAttackOperations)
                    {
                        attacker.m_statComponent.AddOperation(operation, sourceEntity.EntityId);
                    }
                }

                // A blocked hit reports 0 damage to listeners.
                OnHit?.Invoke(attacker.Entity, true, 0, position, normal);

                return blockResult;
            }

            return blockResult;
        }

        [Event, Broadcast, Reliable, Server]
        private void NotifyDamageTaken(int hitRegion, float damage)
        {
            // Reliable broadcast from the server. Each axis of the text position is jittered by up
            // to ±0.25. DebugDamage adds the region name and the current blocked flags to the
            // number.
            var region = (HitRegion)hitRegion;
            var randomness = new Vector3D(MyRandom.Instance.NextDouble() * 0.5 - 0.25, MyRandom.Instance.NextDouble() * 0.5 - 0.25, MyRandom.Instance.NextDouble() * 0.5 - 0.25);

            if (DrawFloatingTexts)
                MyDebugFloatingTexts.AddText(Entity.PositionComp.WorldAABB.Center + randomness, ((int)damage).ToString(), Color.Red, 1, 0.4f);

            if (DebugDamage)
                MyDebugFloatingTexts.AddText(Entity.PositionComp.WorldAABB.Center + randomness, region + ": " + ((int)damage) + ", " + BlockedRegions, Color.Red, 1, 0.4f);
        }

        /// <summary>
        /// Plays blocked animation on client side of defender and also triggers has attacked action on the attacker
        /// </summary>
        /// <param name="attackerEntity">Attacker, if null won't play attack animation, if not null, will try to play attack animation</param>
        /// <param name="defenderEntity">Defender, if null, won't play defending animation, if not null, will try to play defending animation</param>
        /// <param name="blockResponse">Response (if it's blocked decids, what animation to play and on what side in case of defender, also if it's perfect there are 2 responses)</param>
        /// <param name="angle">Is the angle at which it was blocked/hit</param>
        /// <param name="down">Is it downwards hit?</param>
        public void PlayBlockedAnimation(MyEntity attackerEntity, MyEntity defenderEntity, BlockResponseEnum blockResponse, float angle = 0, bool down = false)
        {
            // On the attacker, a perfect block triggers your_attack_was_blocked and any other
            // blocked response triggers your_attack_was_parried. An unblocked hit triggers nothing
            // on the attacker. Either side is skipped when its entity or animation controller is
            // missing.
            var attackerAnimController = attackerEntity?.Components.Get<MyAnimationControllerComponent>();
            var defenderAnimController = defenderEntity?.Components.Get<MyAnimationControllerComponent>();

            //play on attacker
            if (attackerAnimController != null)
            {
                if (blockResponse == BlockResponseEnum.BlockedPerfect)
                {
                    attackerAnimController.TriggerAction(m_strIdYourAttackWasBlocked);
                }
                else if (blockResponse != BlockResponseEnum.NotBlocked)
                {
                    attackerAnimController.TriggerAction(m_strIdYourAttackWasParried);
                }
            }

            //play on defender
            if (defenderAnimController != null)
            {
                // The defender's animation receives the arc angle and a down flag of −1 for
                // downward hits or 0 otherwise. The action is then chosen by the response.
                defenderAnimController.Variables.SetValue(MyCharacterAnimationControllerComponent.StrIdImpactAngle, angle);
                defenderAnimController.Variables.SetValue(MyCharacterAnimationControllerComponent.StrIdImpactDown, (down ? -1 : 0));

                if (blockResponse == BlockResponseEnum.Blocked || blockResponse == BlockResponseEnum.BlockedPerfect)
                {
                    defenderAnimController.TriggerAction(m_strIdYouBlockedAttack);
                }
                else if (blockResponse == BlockResponseEnum.Parried)
                {
                    defenderAnimController.TriggerAction(m_strIdYourAttackWasParried);
                }
                else if (blockResponse == BlockResponseEnum.NotBlocked)
                {
                    defenderAnimController.TriggerAction(m_strIdTookDamage);
                }
            }

            if (blockResponse == BlockResponseEnum.BlockedPerfect)
            {
                if (DebugDamage || DrawFloatingTexts)
                {
                    var randomness = new Vector3D(MyRandom.Instance.NextDouble() * 0.5 - 0.25, MyRandom.Instance.NextDouble() * 0.5 - 0.25, MyRandom.Instance.NextDouble() * 0.5 - 0.25);
                    MyDebugFloatingTexts.AddText(attackerEntity.PositionComp.WorldAABB.Center + randomness, "Blocked!", Color.Red, 1, 0.4f);
                }
            }

            // The server re-broadcasts by entity id, using 0 for a missing side. Receiving clients
            // resolve the ids and run this same method with Sync.IsServer false, so they do not
            // raise it again.
            if (Sync.IsServer)
                MyMultiplayer.RaiseEvent(this, x => x.PlayAnimationEffect, attackerEntity?.EntityId ?? 0, defenderEntity?.EntityId ?? 0, blockResponse, angle, down);
        }

        [Event, Broadcast, Reliable]
        private void PlayAnimationEffect(long attackerEntityId, long defenderEntityId, BlockResponseEnum blockResponse, float angle, bool down)
        {
            // An id that does not resolve leaves that entity null, and PlayBlockedAnimation then
            // skips that side.
            MyEntity attackerEntity = null;
            MyEntities.TryGetEntityById(attackerEntityId, out attackerEntity);
            MyEntity defenderEntity = null;
            MyEntities.TryGetEntityById(defenderEntityId, out defenderEntity);

            PlayBlockedAnimation(attackerEntity, defenderEntity, blockResponse, angle, down);
        }

        /// <summary>
        /// Player has been damaged in region, shake the camera for feedback
        /// </summary>
        [Event, Reliable, Client]
        public void PerformImpactShake(HitRegion region, BlockResponseEnum blockResponse, float swingCharge, bool isDefender = false)
        {
            // Only the locally controlled character shakes. For any other entity the server
            // forwards the shake to the controlling player as a client event, and nothing else
            // happens. A missing active camera also skips the shake.
            if (Entity != MySession.Static.LocalCharacter)
            {
                if (Sync.IsServer)
                {
                    var player = MyPlayers.Static.GetControllingPlayer(Entity);
                    if (player != null)
                        MyMultiplayer.RaiseEvent(this, x => x.PerformImpactShake, region, blockResponse, swingCharge, isDefender, player);
                }

                return;
            }

            if (MyCameraComponent.ActiveCamera == null)
            {
                return;
            }

            // The base force of 0.012 applies only to responses with no case below. An unblocked
            // hit uses 0.17 for the defender and half that for the attacker, and every blocked
            // response uses 0.085. Charge scales the force by 1 + 1.5·charge: a full charge on an
            // unblocked defender gives 0.17 × 2.5 = 0.425. Head hits multiply by another 1.5, and
            // the duration is fixed at 0.12.
            var shakeTime = 0.12;
            var shakeForce = 0.012;

            switch (blockResponse)
            {
                case BlockResponseEnum.NotBlocked:
                    {
                        shakeForce = 0.17;
                        shakeForce *= isDefender ? 1 : 0.5;
                        break;
                    }
                case BlockResponseEnum.Blocked:
                case BlockResponseEnum.Parried:
                    {
                        shakeForce = 0.085;
                        break;
                    }
                case BlockResponseEnum.BlockedPerfect:
                    {
                        shakeForce = 0.085;
                        break;
                    }
            }

            shakeForce = shakeForce + shakeForce * (swingCharge * 1.5);

            // Side hits push the camera away from the struck side: Right pushes toward −Right and
            // Left toward +Right. Bottom pushes down, and every other region pushes up.
            switch (region)
            {
                case HitRegion.None:
                    MyCameraComponent.ActiveCamera.Shake.Start(shakeTime, shakeForce, Entity.WorldMatrix.Up);
                    break;
                case HitRegion.Bottom:
                    MyCameraComponent.ActiveCamera.Shake.Start(shakeTime, shakeForce, -Entity.WorldMatrix.Up);
                    break;
                case HitRegion.Back:
                    MyCameraComponent.ActiveCamera.Shake.Start(shakeTime, shakeForce, Entity.WorldMatrix.Up);
                    break;
                case HitRegion.Right:
                    MyCameraComponent.ActiveCamera.Shake.Start(shakeTime, shakeForce, -Entity.WorldMatrix.Right);
                    break;
                case HitRegion.Left:
                    MyCameraComponent.ActiveCamera.Shake.Start(shakeTime, shakeForce, Entity.WorldMatrix.Right);
                    break;
                case HitRegion.Center:
                    MyCameraComponent.ActiveCamera.Shake.Start(shakeTime, shakeForce, Entity.WorldMatrix.Up);
                    break;
                case HitRegion.Head:
                    MyCameraComponent.ActiveCamera.Shake.Start(shakeTime, shakeForce * 1.5f, Entity.WorldMatrix.Up);
                    break;
            }
        }

        /// <summary>
        /// Tries to find a hit point on whole target rigid body
        /// </summary>
        /// <param name="projectileRay">The Ray to hit us with</param>
        /// <param name="position">Output of the hit zone position, or a null vector if it misses</param>
        /// <param name="normal">Output of the hit zone vector pointing outwards towards the incoming Ray</param>
        /// <returns>HitRegion as enum, defaults to none if there's no hit to see</returns>
        private HitRegion TryGetHitPart(RayD projectileRay, out Vector3D position, out Vector3 normal)
        {
            // Perform transforms to local space
            // Rather than moving the ray to the collider, we move the collider to the ray by the inverted world matrix transform
            MatrixD localTransform = Entity.PositionComp.WorldMatrixInvScaled;
            // The outward normal is always the reversed ray direction, whatever face is struck.
            MatrixD worldTransform = Entity.PositionComp.WorldMatrix;
            normal = (Vector3)(-projectileRay.Direction);

            // Upper body
            // 1) Check for Cylinder in upper body...
            Quaternion quaternion;
            Vector3 offset;
            // The ray is moved into the upper cylinder's space: first world to entity, then by the
            // inverse of the upper body offset and rotation. The cylinder is then centered at the
            // origin with a vertical axis and a half-height of TopZoneHeight / 2.
            GetUpperBodyMatrix(out quaternion, out offset);

            var upperTransform = new MyTransform(ref offset, ref quaternion);
            var upperMatrix = localTransform * MyTransform.Invert(ref upperTransform).TransformMatrix;

            if (DebugCombat)
            {
                m_localToWorld = MatrixD.Invert(upperMatrix);
            }

            Vector3D p;
            Vector3D.TransformNoProjection(ref projectileRay.Position, ref upperMatrix, out p);
            var localProjectilePosition = (Vector3)p;
            Vector3D d;
            Vector3D.TransformNormal(ref projectileRay.Direction, ref upperMatrix, out d);
            var localDirection = (Vector3)d;

            Vector3 collision;
            CylinderFace face;
            LineCylinder(localDirection, localProjectilePosition, Definition.CollisionRadius, Definition.TopZoneHeight / 2,
                true, out collision, out face);

            // 2) Select upper body collision
            var region = HitRegion.None;
            // A top-cap hit maps to Head and a bottom-cap hit to Bottom. Side hits are classified
            // by atan2(−z, x), the same angle convention as the debug wedges. A point straight in
            // front, at (0, 0, −r), gives π/2.
            if (face != CylinderFace.None)
            {
                if (face == CylinderFace.Top)
                    region = HitRegion.Head;
                if (face == CylinderFace.Bottom)
                    region = HitRegion.Bottom;
                if (face == CylinderFace.Side)
                {
                    var angle = (float)Math.Atan2(-collision.Z, collision.X);
                    region = this.Definition.GetRegion(angle);
                }
            }
            // 3) Check for Cylinder in lower body...
            else
            {
                // The lower cylinder is tested only when the upper one was missed entirely. Its
                // transform is a translation only, because the lower body has no rotation.
                GetLowerBodyMatrix(out quaternion, out offset);
                localTransform = localTransform * Matrix.CreateTranslation(-offset);

                Vector3D.TransformNoProjection(ref projectileRay.Position, ref localTransform, out p);
                localProjectilePosition = (Vector3)p;
                Vector3D.TransformNormal(ref projectileRay.Direction, ref localTransform, out d);
                localDirection = (Vector3)d;

                LineCylinder(localDirection, localProjectilePosition, Definition.CollisionRadius, Definition.BottomZoneHeight / 2, true, out collision, out face);

                // Select lower body hit zone
                if (face != CylinderFace.None)
                    region = HitRegion.Bottom;
            }

            // A miss returns HitRegion.None with a zero position.
            if (region == HitRegion.None)
            {
                position = Vector3D.Zero;
                return region;
            }


            // return as outputs the hit position transformed back to world space

            position = Vector3.Transform(collision, quaternion);
            // The hit point is returned to world space by the rotation and offset of whichever
            // cylinder was struck, followed by the entity's world matrix.
            position = position + offset;
            // Back into world space from the target's object space to determine precisely which side and matching position of the bounding box was struck
            Vector3D.Transform(ref position, ref worldTransform, out position);
            return region;
        }

        /// <summary>
        /// Attacker-defender reversed try hit part
        /// </summary>
        private HitRegion TryGetHitPart(MyCombatComponent attacker, Medieval.Definitions.Combat.MyMeleeWeaponBehaviorDefinition.Swing swing, out Vector3D position, out Vector3 normal)
        {
            // The swing comes from the attacker's aim position, aim forward and swing-plane
            // normal, but is tested against this defender's cylinders.
            var swingOrigin = attacker.AimPosition;
            var direction = (Vector3D)attacker.AimDirection.Forward;
            var swingNormal = attacker.GetSwingNormal(swing.Direction);
            var localTransform = Entity.PositionComp.WorldMatrixInvScaled;
            var worldTransform = Entity.PositionComp.WorldMatrix;
            normal = (Vector3)(-direction);

            // Upper body
            Quaternion quaternion;
            Vector3 offset;
            GetUpperBodyMatrix(out quaternion, out offset);

            var upperTransform = new MyTransform(ref offset, ref quaternion);
            var upperMatrix = localTransform * MyTransform.Invert(ref upperTransform).TransformMatrix;

            // 1) Check for Cylinder in upper body...
            var origin = swingOrigin;
            var dir = direction;

            Vector3 collision;
            CylinderFace face;
            // Upper body test with a half-height of TopZoneHeight / 2. Forward swings landing on
            // the side or bottom count as Head hits. Other swings are classified by the horizontal
            // contact angle.
            if (TryHitPart(upperMatrix, ref origin, ref dir, swingNormal, swing,
                Definition.TopZoneHeight / 2, out collision, out face))
            {
                position = Vector3.Transform(collision, quaternion);
                position = position + offset;
                // Back into world space from the target's object space to determine precisely which side and matching position of the bounding box was struck
                Vector3D.Transform(ref position, ref worldTransform, out position);
                if (face == CylinderFace.Top)
                    return HitRegion.Head;
                if (face == CylinderFace.Side || face == CylinderFace.Bottom)
                {
                    if (swing.Direction == SwingDirection.Forward)
                        return HitRegion.Head;
                    var angle = (float)Math.Atan2(-collision.Z, collision.X);
                    return this.Definition.GetRegion(angle);
                }
            }

            // 2) Lower body
            GetLowerBodyMatrix(out quaternion, out offset);
            // The lower body test passes BottomZoneHeight itself as the vertical limit. A top-face
            // hit here also maps to Head.
            upperMatrix = localTransform * Matrix.CreateTranslation(-offset);
            // TryHitPart overwrites origin and direction through its ref parameters, so they are
            // reset from the attacker's values before the second test.
            origin = swingOrigin;
            dir = direction;
            if (TryHitPart(upperMatrix, ref origin, ref dir, swingNormal, swing,
                Definition.BottomZoneHeight, out collision, out face))
            {
                position = Vector3.Transform(collision, quaternion);
                position = position + offset;
                // Back into world space from the target's object space to determine precisely which side and matching position of the bounding box was struck
                Vector3D.Transform(ref position, ref worldTransform, out position);
                if (face == CylinderFace.Top)
                    return HitRegion.Head;
                if (face == CylinderFace.Side || face == CylinderFace.Bottom)
                {
                    var angle = (float)Math.Atan2(-collision.Z, collision.X);
                    return this.Definition.GetRegion(angle);
                }
            }

            position = Vector3D.Zero;
            return HitRegion.None;
        }

        /// <summary>
        /// Checks the attack ray against the target in a rotationally consistent ray sweep local to the object.  Uses the attacker's aim position, direction, and swing Normal
        /// </summary>
        private bool TryHitPart(MatrixD worldToLocal, ref Vector3D aOrigin, ref Vector3D aDir, Vector3 swingNormal, Medieval.Definitions.Combat.MyMeleeWeaponBehaviorDefinition.Swing swing, float height, out Vector3 hitPosition, out CylinderFace face)
        {
            // Stores the local-to-world matrix for this test so the debug lines and spheres below
            // can be drawn in world space.
            if (DebugCombat)
            {
                m_localToWorld = MatrixD.Invert(worldToLocal);
            }

            // Move the ray to the target's object space
            Vector3D.TransformNoProjection(ref aOrigin, ref worldToLocal, out aOrigin);
            // Origin, direction and swing normal are moved into the target cylinder's space. The
            // origin and direction are written back to the caller's variables.
            var swingOrigin = (Vector3)aOrigin;
            Vector3D.TransformNormal(ref aDir, ref worldToLocal, out aDir);
            var direction = (Vector3)aDir;
            Vector3.TransformNormal(ref swingNormal, ref worldToLocal, out swingNormal);

            // Sweep start and finish
            float arcStart = swing.StartArc;
            // The arc bounds are used as radians for rotations about the swing normal. The start
            // and end vectors below serve only the debug drawing.
            float arcEnd = swing.EndArc;

            // Compute rotation quaternions in the correct plane (note -- possibly in the wrong plane for downward if your dot is snagged by just one component)
            var start = Vector3.Transform((Vector3)aDir, Quaternion.CreateFromAxisAngle(swingNormal, arcStart));
            var end = Vector3.Transform((Vector3)aDir, Quaternion.CreateFromAxisAngle(swingNormal, arcEnd));

            if (DebugCombat)
            {
                DrawLineWorld(swingOrigin, direction, swing.Range, Color.White);
                DrawLineWorld(swingOrigin, start, swing.Range, Color.Yellow);
                DrawLineWorld(swingOrigin, end, swing.Range, Color.Pink);
                DrawLineWorld(swingOrigin, swingNormal, 1.0f, Color.Wheat);
            }

            // Compute cylinder projection onto 2D plane
            var radius2d = new Vector2(swingOrigin.X, swingOrigin.Z).Length();

            // Return if the targeting cylinder can't reach us
            if (radius2d > (Definition.CollisionRadius + swing.Range))
            {
                // Early out when the attacker's horizontal distance from the cylinder axis exceeds
                // the collision radius plus the swing range.
                hitPosition = Vector3.Zero;
                face = CylinderFace.None;
                return false;
            }

            // The arc is sampled at 9 evenly spaced angles, with a step of one eighth of the span:
            // an arc from −π/4 to π/4 steps by π/16. Each sample lies radius2d from the origin,
            // meaning the attacker's own horizontal distance from the axis, not the swing range. A
            // sample counts once it falls inside the radius and within ±height.
            var radius2 = Definition.CollisionRadius * Definition.CollisionRadius;
            var arcDelta = (arcEnd - arcStart) / 8;

            var lastDir = swingOrigin;

            // Ray sweep paths with rotation of the attack vector
            for (var iter = 0; iter <= 8; iter++)
            {
                // Extend the normalized attack vector by the radial distance to trace
                hitPosition = swingOrigin + radius2d * Vector3.Transform((Vector3)aDir, Quaternion.CreateFromAxisAngle(swingNormal, arcStart + (arcDelta * iter)));
                // The chord from the previous sample is the segment tested; the first chord starts
                // at the swing origin. On a hit, LineCylinder is solved along that chord to place
                // the contact on the cylinder surface. Cap points are not rejected by radius
                // because checkOutside is false.
                var sweepDir = hitPosition - lastDir;

                // Only valid to determine room features versus target features by taking the 2D radius of the ray points with length squared, and constrain top and bottom by height
                if ((hitPosition.X * hitPosition.X + hitPosition.Z * hitPosition.Z) <= radius2 && hitPosition.Y >= -height && hitPosition.Y <= height)
                {
                    // Push the ray back to the inner cylinder, no longer a planar 2D radius test
                    LineCylinder(sweepDir, lastDir, Definition.CollisionRadius, height, false, out hitPosition, out face);

                    if (DebugCombat)
                    {
                        var from = Vector3D.Transform((Vector3D)lastDir, m_localToWorld);
                        var to = Vector3D.Transform((Vector3D)hitPosition, m_localToWorld);
                        MyRenderProxy.DebugDrawLine3D(from, to, Color.Red, Color.Green, true);
                        var pointy = Vector3D.Transform((Vector3D)hitPosition, m_localToWorld);
                        MyRenderProxy.DebugDrawSphere(pointy, 0.02f, iter == 0 ? Color.Gold : Color.Green, 1.0f, true);
                    }

                    return true;
                }

                if (DebugCombat)
                {
                    var from = Vector3D.Transform((Vector3D)lastDir, m_localToWorld);
                    var to = Vector3D.Transform((Vector3D)hitPosition, m_localToWorld);
                    MyRenderProxy.DebugDrawLine3D(from, to, Color.Red, Color.Red, true);
                    var pointy = Vector3D.Transform((Vector3D)hitPosition, m_localToWorld);
                    MyRenderProxy.DebugDrawSphere(pointy, 0.02f, iter == 0 ? Color.Purple : Color.Red, 1.0f, true);
                }

                // Advances the chord so the next sample is tested from this one.
                lastDir = hitPosition;
            }

            hitPosition = Vector3.Zero;
            face = CylinderFace.None;
            return false;
        }

        /// <summary>
        /// Intersects the line origin + t·direction with the infinite vertical cylinder x² + z² =
        /// r², taking the smaller root. For an origin of (−2, 0, 0), a direction of (1, 0, 0) and r
        /// = 0.5: a = 1, b = −4, c = 3.75, the discriminant is 1, t = 1.5, and the contact is
        /// (−0.5, 0, 0). A negative discriminant means no contact.
        /// </summary>
        private void LineCylinder(Vector3 direction, Vector3 origin, float radius, float height, bool checkOutside,
            out Vector3 collision, out CylinderFace face)
        {
            // Quadratic equation, support variables
            var a = direction.X * direction.X + direction.Z * direction.Z;
            var b = (origin.X * direction.X + origin.Z * direction.Z) * 2;
            var c = origin.X * origin.X + origin.Z * origin.Z - radius * radius;

            var sqrt = b * b - 4 * a * c;
            if (sqrt < 0)
            {
                collision = Vector3.Zero;
                face = CylinderFace.None;
                return;
            }

            var solutionRootOne = (-b - (float)Math.Sqrt(sqrt)) / (2 * a);

            collision = origin + direction * solutionRootOne;
            face = CylinderFace.Side;

            // Top cap

            if (collision.Y > height)
            {
                var rayDistToCap = height - origin.Y;
                var percentAtCap = direction.Y;
                collision = origin + direction * (rayDistToCap / percentAtCap);
                if (checkOutside && collision.LengthSquared() > radius * radius)
                {
                    face = CylinderFace.None;
                    return;
                }

                face = CylinderFace.Top;
                return;
            }

            // Mirror of the top cap for contacts below −height, which are moved onto the plane y =
            // −height.
            if (collision.Y < -height)
            {
                var rayDistToCap = -height - origin.Y;
                var percentAtCap = direction.Y;
                collision = origin + direction * (rayDistToCap / percentAtCap);
                if (checkOutside && collision.LengthSquared() > radius * radius)
                {
                    face = CylinderFace.None;
                    return;
                }

                face = CylinderFace.Bottom;
            }
        }

        /// <summary>
        /// Left and Right swings rotate about the aim's up vector, a horizontal sweep. Forward,
        /// Center and any other direction rotate about the aim's negative right vector, a vertical
        /// sweep.
        /// </summary>
        private Vector3 GetSwingNormal(SwingDirection direction)
        {
            Quaternion quaternion = AimDirection;

            switch (direction)
            {
                case SwingDirection.Left:
                    return quaternion.Up;
                case SwingDirection.Right:
                    return quaternion.Up;
                case SwingDirection.Forward:
                    return -quaternion.Right;
                case SwingDirection.Center:
                    return -quaternion.Right;
            }

            return -quaternion.Right;
        }

        #endregion

        public void InterruptSwing()
        {
            // Only raises the event, leaving the swing state itself unchanged.
            OnSwingInterrupted?.Invoke();
        }

        #endregion

        #region Block

        /// <summary>
        /// Returns whether this character is actively blocking
        /// </summary>
        public bool IsActivelyBlocking
        {
            get
            {
                // True when any registered entry is an active block. An empty list gives false.
                foreach (var block in m_blockData)
                {
                    if (block.IsActiveBlock)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Start this character blocking with a block coverage including a priority (if something is already blocking this is a movement adjuster)
        /// </summary>
        public void StartBlocking(HitRegionFlags coverage, MyHandItemBehaviorBase blockingBehavior, AttackBlockedDelegate onAttackBlocked, bool isActiveBlock = false, int priority = 1)
        {
            // Push or update blocking behavior
            var wasBlocking = IsActivelyBlocking;
            // The active state before this call, used below to decide whether to raise
            // OnBlockStateChanged.
            var containsBlockData = false;

            // An entry for the same behavior is updated in place, so each behavior occupies at
            // most one slot. Otherwise a new entry is appended.
            foreach (var block in m_blockData)
            {
                if (block.BlockingBehavior == blockingBehavior)
                {
                    block.Coverage = coverage;
                    block.OnAttackBlocked = onAttackBlocked;
                    block.IsActiveBlock = isActiveBlock;
                    block.Priority = priority;
                    containsBlockData = true;
                    break;
                }
            }

            if (!containsBlockData)
            {
                var tmp = new BlockData(blockingBehavior, coverage, onAttackBlocked, isActiveBlock, priority);
                m_blockData.Add(tmp);
            }

            // Keeps the list in descending priority order for every loop that picks the first
            // matching blocker.
            m_blockData.Sort((a, b) => b.Priority.CompareTo(a.Priority));

            // The event fires with true whenever this call's active flag differs from the previous
            // active state.
            if (wasBlocking != isActiveBlock && OnBlockStateChanged != null)
            {
                OnBlockStateChanged(this, true);
            }

            // Tracking is told this call's active flag, even if another entry remains active.
            if (m_tracking != null)
                m_tracking.SetBlocking(isActiveBlock);

            // An active block holds combat mode under this component as the owner and enables
            // target tracking.
            if (isActiveBlock)
            {
                AddCombatModeTracker(this);
                WantsTargetTracking = true;
            }

            // With no active entry left, combat mode is released. Target tracking is turned off
            // only when the character holds no main-hand item.
            if (!IsActivelyBlocking)
            {
                var handItems = Entity.Get<MyCharacterHandItemsComponent>();
                if (handItems == null || handItems.MainHand == null)
                {
                    RemoveCombatModeTracker(this);
                    WantsTargetTracking = false;
                }
                else
                {
                    RemoveCombatModeTracker(this);
                }
            }
        }

        /// <summary>
        /// remove this behavior from blocking sources, if same source was active we don't display that anymore and continue playing blocking for other equipment
        /// </summary>
        public void StopBlocking(MyHandItemBehaviorBase blockingBehavior)
        {
            // Every entry of the behavior is removed, walking backward so removal does not skip
            // indices. The event fires with false only when the active state changed, and
            // tracking's blocking flag is cleared regardless.
            var wasBlocking = IsActivelyBlocking;
            for (int index = m_blockData.Count - 1; index >= 0; index--)
            {
                if (m_blockData[index].BlockingBehavior == blockingBehavior)
                {
                    m_blockData.RemoveAt(index);
                }
            }

            if (wasBlocking != IsActivelyBlocking && OnBlockStateChanged != null)
            {
                OnBlockStateChanged(this, false);
            }

            if (m_tracking != null)
                m_tracking.SetBlocking(false);

            if (wasBlocking)
            {
                RemoveCombatModeTracker(this);
            }
        }

        /// <summary>
        /// Checks if the supplied direction is blocked by any shield in our current collection of blocking equipment
        /// </summary>
        public bool IsDirectionCovered(SwingDirection direction)
        {
            // Maps a swing to the coverage flag that stops it: Left needs Right, Right needs Left,
            // Forward needs Head. Center and None are never covered, and an empty list returns
            // false.
            foreach (var block in m_blockData)
            {
                switch (direction)
                {
                    case SwingDirection.Left:
                        if (block.Coverage.HasFlag(HitRegionFlags.Right))
                            return true;
                        break;
                    case SwingDirection.Forward:
                        if (block.Coverage.HasFlag(HitRegionFlags.Head))
                            return true;
                        break;
                    case SwingDirection.Right:
                        if (block.Coverage.HasFlag(HitRegionFlags.Left))
                            return true;
                        break;
                    case SwingDirection.None:
                    case SwingDirection.Center:
                    default:
                        break;
                }
            }

            return false;
        }

        #endregion

        #region Combat Mode

        /// <summary>
        /// Turns combat mode on (need to use stat effect definition from combat component definition)
        /// </summary>
        public void ActivateCombatMode()
        {
            // Applies the combat mode stat effect named by the definition. Does nothing without a
            // stat component or without a configured effect.
            if (m_statComponent == null)
                return;

            if (Definition.CombatModeEffect.HasValue)
                m_statComponent.AddEffect(Definition.CombatModeEffect.Value);
        }

        /// <summary>
        /// Turns combat mode off
        /// </summary>
        public void DeactivateCombatMode()
        {
            if (m_statComponent == null)
                return;

            if (Definition.CombatModeEffect.HasValue)
                m_statComponent.RemoveEffect(Definition.CombatModeEffect.Value);
        }

        /// <summary>
        /// Returns combat mode status (if something is holding on for combat mode, it will return true, otherwise false)
        /// </summary>
        public bool WantsCombatMode
        {
            // True while any owner holds combat mode. CanWalk reads this too.
            get { return m_combatModeStack.Count > 0; }
        }

        /// <summary>
        /// Whether automatic target locking should be enabled.  Set by triggers, defaults false until a trigger sets it.
        /// </summary>
        public bool WantsTargetTracking
        {
            get
            {
                return m_wantsTargetTracking;
            }
            set
            {
                // Reschedules only on a real change, so repeated identical assignments cost
                // nothing.
                if (m_wantsTargetTracking != value)
                {
                    m_wantsTargetTracking = value;
                    RescheduleCombatModeChanges();
                }
            }
        }

        /// <summary>
        /// One-shot callback that applies the current wishes: it adds or removes the combat mode
        /// effect and copies the tracking flag into the tracking component's automatic locking.
        /// </summary>
        [Update(false)]
        private void HandleCombatModeChanges(long deltaFrames)
        {
            if (WantsCombatMode)
            {
                ActivateCombatMode();
            }
            else
            {
                DeactivateCombatMode();
            }

            if (m_tracking != null)
                m_tracking.EnableAutomaticLocking = m_wantsTargetTracking;
        }

        private void RescheduleCombatModeChanges()
        {
            // Skips scheduling for a missing or closing entity. Removing any pending callback
            // before adding one after 1 frame collapses several changes in the same frame into a
            // single application.
            if (Entity == null || Entity.MarkedForClose)
                return;

            RemoveScheduledUpdate(HandleCombatModeChanges);
            AddScheduledCallback(HandleCombatModeChanges, 1);
        }

        private void m_tracking_OnSwingDirectionChanged(MyTargetTrackingComponent targetTracking, SwingDirection oldDirection, SwingDirection newDirection)
        {
            // The server follows the tracked direction only while not attacking. The IsAttacking
            // setter catches up once the attack ends. Clients always follow it for remote
            // characters, and for the local character only while not attacking.
            if (Sync.IsServer)
            {
                if (!IsAttacking)
                    SetAttackDirection(newDirection);
            }
            else if (Entity != MySession.Static.LocalCharacter || !IsAttacking)
                SetAttackDirection(newDirection);
        }

        private void HandleSpectatorTrackingChanged(MyEntity target, bool tracked)
        {
            // Floating damage texts follow the spectator: they turn on when this entity becomes
            // the tracked target and off when it stops being tracked.
            if (Entity != target)
                return;

            DrawFloatingTexts = tracked;
        }

        /// <summary>
        /// Defines that player cannot walk in this component state
        /// </summary>
        public bool CanWalk
        {
            get
            {
                // Walking is reported as blocked while any combat mode owner is registered.
                // Sprinting, jumping and crouching below are blocked only while swinging.
                return !WantsCombatMode;
            }
        }

        /// <summary>
        /// Defines that player cannot sprint in this component state
        /// </summary>
        public bool CanSprint
        {
            get
            {
                return !IsSwinging;
            }
        }

        /// <summary>
        /// Defines that player cannot jump in this component state
        /// </summary>
        public bool CanJump
        {
            get
            {
                return !IsSwinging;
            }
        }

        /// <summary>
        /// Defines that player cannot crouch in this component state
        /// </summary>
        public bool CanCrouch
        {
            get
            {
                return !IsSwinging;
            }
        }

        /// <summary>
        /// Leaves the movement speed value untouched.
        /// </summary>
        public void ApplyValue(MyCharacterMovementModifier modifier, ref MyMovementSpeed value)
        {

        }

        public bool HasEvent(string eventName)
        {
            // Only the configured charge attack event name is reported, which is the event
            // OnStartHeavyAttack invokes on the event bus.
            if (Definition.ChargeAttackEvent == eventName)
                return true;

            return false;
        }

        #endregion
    }
}
