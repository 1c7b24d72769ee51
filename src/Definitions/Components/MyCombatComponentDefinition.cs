/*
 * Loads combat tuning from its object builder: each optional value falls back to a fixed default,
 * the cues and the effect-operation lists are filled, and Init then builds a table of angle
 * borders. That table splits the full circle into back, right, center, left and back hit regions.
 * GetRegion reads the table, so its result only has meaning once Init has run. The public effect
 * lists are read-only views over lists this definition owns and fills in Init.
 */
using System;
using System.Collections.Generic;
using Medieval.ObjectBuilders.Combat;
using Medieval.ObjectBuilders.Definitions.Physics;
using Sandbox.Definitions.Components.Entity.Stats;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using VRage.Audio;
using VRage.Components;
using VRage.Definitions.Components;
using VRage.Game;
using VRage.Game.Definitions;
using VRageMath;

namespace Medieval.Definitions.Components
{
    [MyDefinitionType(typeof(MyObjectBuilder_CombatComponentDefinition))]
    public class MyCombatComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// Kept as given in the builder, or zero when absent.
        /// </summary>
        public Vector3 SwingOrigin;

        /// <summary>
        /// Stored in radians, converted from the builder's degrees; it sets the width of the center
        /// region.
        /// </summary>
        public float MiddleZoneAngle;
        /// <summary>
        /// Width in radians of each side region. The right and left regions use the same value.
        /// </summary>
        public float SideZonesAngle;

        public float TopZoneHeight;
        public float BottomZoneHeight;

        public float CollisionRadius;
        /// <summary>
        /// Half the total front arc, which is the middle zone plus both side zones. It centers that
        /// arc on π/2.
        /// </summary>
        public float FrontAngleHalf;
        /// <summary>
        /// Four borders in radians, in ascending order whenever the zone angles are non-negative.
        /// They split the circle into five intervals that line up with m_regions.
        /// </summary>
        private float[] m_areas;
        private HitRegion[] m_regions;
        /// <summary>
        /// Same as the first border. GetRegion uses it to set how far above 2π an angle may go
        /// before it is wrapped back.
        /// </summary>
        private float m_minAngle;
        public float UnlockingDistance { get; private set; }
        public float UnlockingAngle { get; private set; }
        public float UnlockingHeight { get; private set; }
        public int LockDelayAuto { get; private set; }
        public float WindowReduceRate { get; private set; }
        public float InterpolateRate { get; private set; }
        /// <summary>
        /// Read-only views; the backing lists are filled from the builder in Init.
        /// </summary>
        public IReadOnlyList<MyEffectOperation> StaggeredAttackerEffects => m_staggeredAttackerEffects;
        public IReadOnlyList<MyEffectOperation> StaggeredDefenderEffects => m_staggeredDefenderEffects;
        public MyDefinitionId? CombatModeEffect { get; private set; }
        public TimeSpan CombatModeTimeout { get; private set; }
        public IReadOnlyList<MyEffectOperation> GotHitOperations => m_gotHitOperations; // Local values modifications done on our character when we got hit
        public IReadOnlyList<MyEffectOperation> BlockedAttackOperations => m_blockedAttackOperations; // Local values modifications done on our character when our attack got blocked
        public IReadOnlyList<MyEffectOperation> HitTargetOperations => m_hitTargetOperations; // Local/remote values modifications done on our target's character when our attack hit target
        public IReadOnlyList<MyEffectOperation> TargetBlockedAttackOperations => m_targetBlockedAttackOperations; // Local/remote values modifications done on our target's character when our attack got blocked

        public float EquipmentDamageMultiplierProjectile { get; private set; }

        public float EquipmentDamageMultiplierParry { get; private set; }

        public float EquipmentDamageMultiplierBlock { get; private set; }

        public float EquipmentDamageMultiplierBlockPerfect { get; private set; }

        public MyCueId BlockCue { get; private set; }
        public MyCueId ChargeAttackReadyCue { get; private set; }
        public MyCueId ChargeAttackFullCue { get; private set; }
        public string ChargeAttackEvent { get; private set; }

        /// <summary>
        /// These lists are created once and filled in place by Init, so the views above stay valid.
        /// </summary>
        readonly List<MyEffectOperation> m_staggeredAttackerEffects = new List<MyEffectOperation>();
        readonly List<MyEffectOperation> m_staggeredDefenderEffects = new List<MyEffectOperation>();
        readonly List<MyEffectOperation> m_gotHitOperations = new List<MyEffectOperation>();
        readonly List<MyEffectOperation> m_blockedAttackOperations = new List<MyEffectOperation>();
        readonly List<MyEffectOperation> m_hitTargetOperations = new List<MyEffectOperation>();
        readonly List<MyEffectOperation> m_targetBlockedAttackOperations = new List<MyEffectOperation>();

        /// <summary>
        /// Turns an angle in radians into a hit region by searching the border table. Example with
        /// a 60° middle zone and 30° side zones: the borders are 30°, 60°, 120° and 150°. An angle
        /// of 90° falls between 60° and 120° and gives Center. An angle of -90° becomes 270°, lies
        /// above the last border and gives Back.
        /// </summary>
        public HitRegion GetRegion(float angle)
        {
            // Both ends of the table map to Back, so an angle just past 2π but below 2π +
            // m_minAngle gives the same region whether it is wrapped or not.
            float extendMaxAngle = 2 * MathHelper.Pi + m_minAngle;
            // Only one turn is added, so an angle below -2π stays negative and lands in the first
            // interval, which is Back.
            if (angle < 0)
                angle += 2 * MathHelper.Pi;

            // Angles beyond 2π plus the first border are wrapped back by 2π.
            if (angle > extendMaxAngle)
                angle -= 2 * MathHelper.Pi;
            // The search returns which of the five intervals holds the angle. m_regions has one
            // entry for each interval: below the first border, between each pair, and above the
            // last.
            int index = m_areas.BinaryIntervalSearch(angle);

            return m_regions[index];
        }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            // A direct cast, so a builder of any other type throws InvalidCastException.
            MyObjectBuilder_CombatComponentDefinition ob = (MyObjectBuilder_CombatComponentDefinition)builder;

            SwingOrigin = Vector3.Zero;
            if (ob.SwingOrigin != null)
            {
                SwingOrigin = ob.SwingOrigin.Value;
            }

            MiddleZoneAngle = 0;
            if (ob.MiddleZoneAngle != null)
            {
                MiddleZoneAngle = MathHelper.ToRadians(ob.MiddleZoneAngle.Value);
            }

            SideZonesAngle = 0;
            if (ob.SideZonesAngle != null)
            {
                SideZonesAngle = MathHelper.ToRadians(ob.SideZonesAngle.Value);
            }

            TopZoneHeight = 0;
            if (ob.TopZoneHeight != null)
            {
                TopZoneHeight = ob.TopZoneHeight.Value;
            }

            BottomZoneHeight = 0;
            if (ob.BottomZoneHeight != null)
            {
                BottomZoneHeight = ob.BottomZoneHeight.Value;
            }

            CollisionRadius = 0;
            if (ob.CollisionRadius != null)
            {
                CollisionRadius = ob.CollisionRadius.Value;
            }

            // The unlocking and lock values are copied as given, with no unit conversion, unlike
            // the zone angles above.
            UnlockingDistance = 4.0f;
            if (ob.UnlockingDistance != null)
            {
                UnlockingDistance = (float)ob.UnlockingDistance;
            }

            UnlockingAngle = 30.0f;
            if (ob.UnlockingAngle != null)
            {
                UnlockingAngle = (float)ob.UnlockingAngle;
            }

            UnlockingHeight = 1.5f;
            if (ob.UnlockingHeight != null)
            {
                UnlockingHeight = (float)ob.UnlockingHeight;
            }

            LockDelayAuto = 500;
            if (ob.LockDelayAuto != null)
            {
                LockDelayAuto = (int)ob.LockDelayAuto;
            }

            WindowReduceRate = 0.9f;
            if (ob.WindowReduceRate != null)
            {
                WindowReduceRate = (float)ob.WindowReduceRate;
            }

            InterpolateRate = 0.4f;
            if (ob.InterpolateRate != null)
            {
                InterpolateRate = (float)ob.InterpolateRate;
            }

            CombatModeEffect = null;
            if (ob.CombatModeEffect != null)
            {
                CombatModeEffect = ob.CombatModeEffect.Value;
            }

            // The default is three seconds.
            CombatModeTimeout = new TimeSpan(0, 0, 3);
            if (ob.CombatModeTimeout != null)
            {
                CombatModeTimeout = ob.CombatModeTimeout.Value;
            }

            // The equipment damage multipliers default to zero when absent.
            EquipmentDamageMultiplierProjectile = 0.0f;
            if (ob.EquipmentDamageMultiplierProjectile != null)
            {
                EquipmentDamageMultiplierProjectile = ob.EquipmentDamageMultiplierProjectile.Value;
            }

            EquipmentDamageMultiplierParry = 0.0f;
            if (ob.EquipmentDamageMultiplierParry != null)
            {
                EquipmentDamageMultiplierParry = ob.EquipmentDamageMultiplierParry.Value;
            }

            EquipmentDamageMultiplierBlock = 0.0f;
            if (ob.EquipmentDamageMultiplierBlock != null)
            {
                EquipmentDamageMultiplierBlock = ob.EquipmentDamageMultiplierBlock.Value;
            }

            EquipmentDamageMultiplierBlockPerfect = 0.0f;
            if (ob.EquipmentDamageMultiplierBlockPerfect != null)
            {
                EquipmentDamageMultiplierBlockPerfect = ob.EquipmentDamageMultiplierBlockPerfect.Value;
            }

            // The cues are built straight from the builder strings, with no check for empty names.
            BlockCue = new MyCueId(ob.BlockCue);
            ChargeAttackReadyCue = new MyCueId(ob.ChargeAttackReadyCue);
            ChargeAttackFullCue = new MyCueId(ob.ChargeAttackFullCue);

            ChargeAttackEvent = ob.ChargeAttackEvent;

            // Each builder list is turned into effect operations and placed in the matching list
            // exposed above.
            MyEffectOperation.DeserializeList(ob.StaggeredAttackerEffects, m_staggeredAttackerEffects);
            MyEffectOperation.DeserializeList(ob.StaggeredDefenderEffects, m_staggeredDefenderEffects);
            MyEffectOperation.DeserializeList(ob.GotHitOperations, m_gotHitOperations);
            MyEffectOperation.DeserializeList(ob.BlockedAttackOperations, m_blockedAttackOperations);
            MyEffectOperation.DeserializeList(ob.HitTargetOperations, m_hitTargetOperations);
            MyEffectOperation.DeserializeList(ob.TargetBlockedAttackOperations, m_targetBlockedAttackOperations);

            // Example: middle 60° and sides 30° give (60 + 60) / 2 = 60°, so FrontAngleHalf is π/3
            // and firstBorder is π/2 - π/3 = π/6.
            FrontAngleHalf = (MiddleZoneAngle + 2 * SideZonesAngle) / 2;
            m_areas = new float[4];
            float firstBorder = MathHelper.PiOver2 - FrontAngleHalf;
            // Each border adds the next zone width, going right side, then center, then left side.
            m_areas[0] = firstBorder;
            m_areas[1] = m_areas[0] + SideZonesAngle;
            m_areas[2] = m_areas[1] + MiddleZoneAngle;
            m_areas[3] = m_areas[2] + SideZonesAngle;
            m_minAngle = firstBorder;
            // The first and last entries are both Back, so the arc behind the character wraps
            // around through zero.
            m_regions = new HitRegion[5] { HitRegion.Back, HitRegion.Right, HitRegion.Center, HitRegion.Left, HitRegion.Back };
        }

        /// <summary>
        /// Only casts the base builder. None of the combat values loaded in Init are written into
        /// it.
        /// </summary>
        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            return (MyObjectBuilder_CombatComponentDefinition)base.GetObjectBuilder();
        }
    }
}
