/*
 * Builds the runtime melee weapon definition from its object builder. Init creates one Swing for
 * each direction the builder defines, up to four. Each Swing constructor builds a light Hit and a
 * charged Hit from its own sub-entries, so the whole tree is filled top-down in one pass. Absent
 * swings and hits stay null, and a swing with neither hit only logs an error. After the swings,
 * Init reads the blocking, charge, material and locking settings. It then clears and refills the
 * block cost and counter effect lists, so a repeated Init does not pile up entries.
 */
using System;
using System.Collections.Generic;
using Medieval.ObjectBuilders.Combat;
using VRage.Audio;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;
using VRageMath;
using Sandbox.Definitions.Components.Entity.Stats;
using VRage.Logging;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.Definitions.Equipment;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;

namespace Medieval.Definitions.Combat
{
    [MyDefinitionType(typeof(MyObjectBuilder_MeleeWeaponBehaviorDefinition))]
    public class MyMeleeWeaponBehaviorDefinition : MyHandItemBehaviorDefinition
    {
        public class Swing
        {
            /// <summary>
            /// Holds the damage range, effects and stat costs for one kind of attack within a
            /// swing. IsChargedAttack is fixed when the Hit is constructed, and Init sets
            /// everything else.
            /// </summary>
            public class Hit
            {
                public bool IsChargedAttack { get; private set; }
                public int MinimumDamage { get; private set; }
                public int MaximumDamage { get; private set; }
                public bool AttackMultipleTargets { get; private set; }

                public IReadOnlyList<MyWeaponEffect> AppliedEffects => m_effects;
                public IReadOnlyList<MyActionCost> StatCosts => m_statCosts;

                private List<MyWeaponEffect> m_effects;
                private List<MyActionCost> m_statCosts;

                public Hit(bool isChargedAttack)
                {
                    IsChargedAttack = isChargedAttack;

                    m_effects  = new List<MyWeaponEffect>();
                    m_statCosts = new List<MyActionCost>();
                }

                public void Init(MyObjectBuilder_MeleeWeaponBehaviorDefinition.SwingDefinition.HitDefinition ob)
                {
                    MinimumDamage = ob.MinimumDamage;
                    MaximumDamage = ob.MaximumDamage;
                    // A maximum below the minimum is raised to match it, which collapses the range
                    // to one value. For example, min 20 and max 10 become 20 to 20.
                    if (MaximumDamage < MinimumDamage)
                        MaximumDamage = MinimumDamage;

                    AttackMultipleTargets = ob.AttackMultipleTargets;

                    // Both lists are cleared before they are refilled, so running Init again on
                    // the same Hit does not add to the old entries.
                    m_effects.Clear();
                    if (ob.AppliedEffects != null)
                    {
                        foreach (var effectOB in ob.AppliedEffects)
                        {
                            // Each builder entry gets its own MyWeaponEffect, and entries are kept
                            // in builder order.
                            MyWeaponEffect newEffect = new MyWeaponEffect();
                            newEffect.Init(effectOB);
                            m_effects.Add(newEffect);
                        }
                    }

                    m_statCosts.Clear();
                    if (ob.StatCosts != null)
                    {
                        foreach (var statOB in ob.StatCosts)
                        {
                            MyActionCost newAction = new MyActionCost();
                            newAction.Init(statOB);
                            m_statCosts.Add(newAction);
                        }
                    }
                }
            }

            public SwingDirection Direction;
            /// <summary>
            /// The defaults give a range of 1 with RangeSquared to match, and an arc of ±15 degrees
            /// stored in radians.
            /// </summary>
            public float Range = 1.0f;
            public float RangeSquared = 1.0f;
            public float StartArc = MathHelper.ToRadians(-15);
            public float EndArc = MathHelper.ToRadians(15);
            public MyCueId SwingSound;
            public MyStringId Animation;
            public MyStringId BlockedAnimation;

            public Hit LightAttack;
            public Hit ChargedAttack;

            /// <summary>
            /// Copies one swing's settings from the builder. Any nullable field the builder omits
            /// keeps its default.
            /// </summary>
            public Swing(MyObjectBuilder_MeleeWeaponBehaviorDefinition.SwingDefinition ob, SwingDirection direction)
            {
                Direction = direction;

                // Init attack arcs
                if (ob.Range != null)
                {
                    // RangeSquared is recomputed only here. With no range in the builder it stays
                    // 1, which matches the default Range of 1. For example, Range 2.5 gives
                    // RangeSquared 6.25.
                    Range = ob.Range.Value;
                    RangeSquared = Range * Range;
                }

                // The builder gives arc values in degrees, and they are stored in radians. For
                // example, a StartArc of -30 becomes about -0.524.
                StartArc = MathHelper.ToRadians(-15);
                if (ob.StartArc != null)
                    StartArc = MathHelper.ToRadians(ob.StartArc.Value);

                EndArc = MathHelper.ToRadians(15);
                if (ob.EndArc != null)
                    EndArc = MathHelper.ToRadians(ob.EndArc.Value);

                SwingSound = new MyCueId(ob.SwingSound);
                // Animation names are lowercased before interning, so the builder's casing does
                // not matter. An empty or missing name leaves the id at its default.
                if (!string.IsNullOrEmpty(ob.Animation))
                    Animation = MyStringId.GetOrCompute(ob.Animation.ToLowerInvariant());
                if (!string.IsNullOrEmpty(ob.BlockedAnimation))
                    BlockedAnimation = MyStringId.GetOrCompute(ob.BlockedAnimation.ToLowerInvariant());

                // Each hit is built only if the builder has it, so either LightAttack or
                // ChargedAttack can be null at runtime.
                if (ob.LightAttack != null)
                {
                    LightAttack = new Hit(false);
                    LightAttack.Init(ob.LightAttack);
                }

                if (ob.ChargedAttack != null)
                {
                    ChargedAttack = new Hit(true);
                    ChargedAttack.Init(ob.ChargedAttack);
                }
            }
        }
        
        public bool CanBlock;
        public MyStringId BlockAnimation;
        /// <summary>
        /// Block raise time in milliseconds. It keeps the value 50 unless blocking is enabled and
        /// the builder gives a time.
        /// </summary>
        public int BlockRaiseTime = 50;

        public Swing Left;
        public Swing Right;
        public Swing Forward;
        public Swing Center;

        public MyDefinitionId? ChargeEffect { get; private set; }

        public bool HardnessLimited { get; internal set; }

        public MyDefinitionId? BlockEffect { get; private set; }
        private List<MyActionCost> m_blockStatCost = new List<MyActionCost>();
        private List<MyEffectOperation> m_blockCounterEffects = new List<MyEffectOperation>();

        public IReadOnlyList<MyActionCost> BlockCost => m_blockStatCost;
        public IReadOnlyList<MyEffectOperation> BlockCounterEffects => m_blockCounterEffects;        
        public float CenterArc { get; private set; }
        public bool ImmediateLocking { get; private set; }
        public MyStringHash? WeaponMaterial { get; private set; }

        public override bool HandlesInput { get { return true; } }
        

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = (MyObjectBuilder_MeleeWeaponBehaviorDefinition)builder;

            // Each direction is handled the same way: the Swing is built only if the builder
            // defines it. A swing with no attacks is still kept, and only an error is logged.
            if (ob.LeftSwing != null)
            {
                Left = new Swing(ob.LeftSwing, SwingDirection.Left);
                if (Left.LightAttack == null && Left.ChargedAttack == null)
                    Log.Error("Left swing for melee weapon behavior with id " + ob.Id + " has neither LightAttack nor ChargedAttack defined!");
            }

            if (ob.RightSwing != null)
            {
                Right = new Swing(ob.RightSwing, SwingDirection.Right);
                if (Right.LightAttack == null && Right.ChargedAttack == null)
                    Log.Error("Right swing for melee weapon behavior with id " + ob.Id + " has neither LightAttack nor ChargedAttack defined!");
            }

            if (ob.ForwardSwing != null)
            {
                Forward = new Swing(ob.ForwardSwing, SwingDirection.Forward);
                if (Forward.LightAttack == null && Forward.ChargedAttack == null)
                    Log.Error("Forward swing for melee weapon behavior with id " + ob.Id + " has neither LightAttack nor ChargedAttack defined!");
            }

            if (ob.CenterSwing != null)
            {
                Center = new Swing(ob.CenterSwing, SwingDirection.Center);
                if (Center.LightAttack == null && Center.ChargedAttack == null)
                    Log.Error("Center swing for melee weapon behavior with id " + ob.Id + " has neither LightAttack nor ChargedAttack defined!");
            }

            // CenterArc is copied as given. It does not get the degree-to-radian conversion that
            // the swing arcs get.
            CenterArc = 0.0f;
            if (ob.CenterArc.HasValue)
            { CenterArc = ob.CenterArc.Value; }

            // HardnessLimited defaults to true when the builder omits it.
            HardnessLimited = true;
            if (ob.HardnessLimited.HasValue)
            { HardnessLimited = ob.HardnessLimited.Value; }

            CanBlock = false;
            // The block animation and raise time are read only when CanBlock is explicitly true.
            // Otherwise BlockAnimation and BlockRaiseTime keep their earlier values.
            if (ob.CanBlock != null && ob.CanBlock.Value)
            {
                CanBlock = true;
                BlockAnimation = MyStringId.GetOrCompute(ob.BlockAnimation != null ? ob.BlockAnimation.ToLowerInvariant() : null);

                if (ob.BlockRaiseTime != null)
                    BlockRaiseTime = (int)(ob.BlockRaiseTime.Value * 1000.0f);
            }

            ChargeEffect = null;
            if (ob.ChargeEffect.HasValue)
                ChargeEffect = ob.ChargeEffect.Value;

            BlockEffect = null;
            if (ob.BlockEffect != null)
                BlockEffect = ob.BlockEffect.Value;
            // ImmediateLocking defaults to true when the builder omits it.
            ImmediateLocking = true;
            if (ob.ImmediateLocking != null)
            { ImmediateLocking = ob.ImmediateLocking.Value; }
            WeaponMaterial = null;
            // An empty or whitespace-only material name leaves WeaponMaterial null.
            if (!string.IsNullOrWhiteSpace(ob.WeaponMaterial))
            { WeaponMaterial = MyStringHash.GetOrCompute(ob.WeaponMaterial); }

            // Blocking stat cost/damage
            m_blockStatCost.Clear();
            // Each builder entry becomes a MyActionCost initialized from it, kept in builder
            // order.
            if (ob.BlockCost != null)
            {
                foreach (var statOB in ob.BlockCost)
                {
                    var newAction = new MyActionCost();
                    newAction.Init(statOB);
                    m_blockStatCost.Add(newAction);
                }
            }

            m_blockCounterEffects.Clear();
            // Counter effects are rebuilt the same way as the costs, one MyEffectOperation per
            // builder entry.
            if (ob.BlockCounterEffects != null)
            {
                foreach (var effectOB in ob.BlockCounterEffects)
                {
                    var newEffect = new MyEffectOperation();
                    newEffect.Init(effectOB);
                    m_blockCounterEffects.Add(newEffect);
                }
            }
        }
    }
}
