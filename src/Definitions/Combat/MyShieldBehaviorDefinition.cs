/*
 * Builds the runtime shield definition. Init converts the raise time from seconds to milliseconds
 * and interns the lowercased raise and lower animation names. For each of the left, right and
 * forward swings in the builder, it parses the listed body region names into one combined
 * HitRegionFlags mask. An unknown region name throws MyDefinitionException, which stops Init at
 * that point. Finally, the melee block cost, projectile block cost and counter effect lists are
 * cleared and refilled from the builder in order.
 */
using System;
using System.Collections.Generic;
using Medieval.Definitions.Components;
using Medieval.ObjectBuilders.Combat;
using Sandbox.Definitions.Components.Entity.Stats;
using Sandbox.Definitions.Components.Entity.Stats.Effects;
using Sandbox.Definitions.Equipment;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Components.Entity.Stats.Definitions;
using VRage.Utils;

namespace Medieval.Definitions.Combat
{
    [MyDefinitionType(typeof(MyObjectBuilder_ShieldBehaviorDefinition))]
    public class MyShieldBehaviorDefinition : MyHandItemBehaviorDefinition
    {
        /// <summary>
        /// Raise time in milliseconds. It is 100 unless the builder gives a value.
        /// </summary>
        public int ShieldRaiseTime = 100;

        /// <summary>
        /// Swing is a struct, so a direction the builder omits leaves its property at
        /// default(Swing) rather than null.
        /// </summary>
        public Swing LeftSwing { get; private set; }
        public Swing RightSwing { get; private set; }
        public Swing ForwardSwing { get; private set; }

        public MyDefinitionId? BlockEffect { get; private set; }
        
        private List<MyActionCost> m_blockStatCost = new List<MyActionCost>();
        private List<MyActionCost> m_projectileBlockStatCost = new List<MyActionCost>();
        private List<MyEffectOperation> m_blockCounterEffects = new List<MyEffectOperation>();

        public IReadOnlyList<MyActionCost> BlockCost => m_blockStatCost;
        public IReadOnlyList<MyActionCost> ProjectileBlockCost => m_projectileBlockStatCost;
        public IReadOnlyList<MyEffectOperation> BlockCounterEffects => m_blockCounterEffects;

        public override bool HandlesInput { get { return true; } }

        public MyStringId RaiseAnimation;
        public MyStringId LowerAnimation;
        /// <summary>
        /// Holds the body regions the shield covers for one incoming swing direction, stored as a
        /// flag mask.
        /// </summary>
        public struct Swing
        {
            public HitRegionFlags Coverage;
        }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = (MyObjectBuilder_ShieldBehaviorDefinition)builder;

            if (ob.RaiseTime != null)
                ShieldRaiseTime = (int)(ob.RaiseTime.Value * 1000.0f);
            if (!string.IsNullOrEmpty(ob.RaiseAnimation))
                RaiseAnimation = MyStringId.GetOrCompute(ob.RaiseAnimation.ToLowerInvariant());
            if (!string.IsNullOrEmpty(ob.LowerAnimation))
                LowerAnimation = MyStringId.GetOrCompute(ob.LowerAnimation.ToLowerInvariant());

            // A swing is built only when both the entry and its coverage list are present.
            if (ob.LeftSwing != null && ob.LeftSwing.Value.ShieldCoverage != null)
            {
                var swing = new Swing() { Coverage = HitRegionFlags.None };

                foreach (var region in ob.LeftSwing.Value.ShieldCoverage)
                {
                    HitRegion parsedRegion;
                    // This Enum.TryParse overload matches names case-sensitively and also accepts
                    // numeric strings.
                    if (!Enum.TryParse(region, out parsedRegion))
                        throw new MyDefinitionException("Body region name '{0}' is not valid!\nValid names are: Back, Bottom, Center, Head, Left and Right.", region);

                    // Each parsed region's flags are ORed into the mask. Listing Head and Left
                    // gives their union, and a repeated name changes nothing.
                    swing.Coverage |= parsedRegion.ToFlags();
                }

                LeftSwing = swing;
            }

            // The right swing is parsed with the same rules as the left one.
            if (ob.RightSwing != null && ob.RightSwing.Value.ShieldCoverage != null)
            {
                var swing = new Swing() { Coverage = HitRegionFlags.None };

                foreach (var region in ob.RightSwing.Value.ShieldCoverage)
                {
                    HitRegion parsedRegion;
                    if (!Enum.TryParse(region, out parsedRegion))
                        throw new MyDefinitionException("Body region name '{0}' is not valid!\nValid names are: Back, Bottom, Center, Head, Left and Right.", region);

                    swing.Coverage |= parsedRegion.ToFlags();
                    
                }

                RightSwing = swing;
            }
            
            // The forward swing is parsed with the same rules as the left one.
            if (ob.ForwardSwing != null && ob.ForwardSwing.Value.ShieldCoverage != null)
            {
                var swing = new Swing() { Coverage = HitRegionFlags.None };

                foreach (var region in ob.ForwardSwing.Value.ShieldCoverage)
                {
                    HitRegion parsedRegion;
                    if (!Enum.TryParse(region, out parsedRegion))
                        throw new MyDefinitionException("Body region name '{0}' is not valid!\nValid names are: Back, Bottom, Center, Head, Left and Right.", region);

                    swing.Coverage |= parsedRegion.ToFlags();
                }

                ForwardSwing = swing;
            }

            // BlockEffect is reset to null first, so an omitted effect does not carry over from an
            // earlier Init.
            BlockEffect = null;
            if (ob.BlockEffect != null)
                BlockEffect = ob.BlockEffect.Value;

            // Blocking stat cost/damage
            m_blockStatCost.Clear();
            if (ob.BlockCost != null)
            {
                foreach (var statOB in ob.BlockCost)
                {
                    var newAction = new MyActionCost();
                    newAction.Init(statOB);
                    m_blockStatCost.Add(newAction);
                }
            }

            // Costs for blocking projectiles are kept in a separate list from the melee block
            // costs, and each is built in builder order.
            m_projectileBlockStatCost.Clear();
            if (ob.ProjectileBlockCost != null)
            {
                foreach (var projectileOB in ob.ProjectileBlockCost)
                {
                    var newAction = new MyActionCost();
                    newAction.Init(projectileOB);
                    m_projectileBlockStatCost.Add(newAction);
                }
            }

            // Counter effects are rebuilt from scratch, one MyEffectOperation per builder entry.
            m_blockCounterEffects.Clear();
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
