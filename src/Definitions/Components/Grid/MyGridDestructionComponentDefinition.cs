/*
 * Stores tuning for how damage spreads through a grid and scales damage by distance. Init clamps
 * the propagation distance to zero or more and precomputes its reciprocal, which both damage
 * methods use. Distance divided by the propagation range is clamped to [0,1], subtracted from one
 * and raised to the exponent. This gives full damage at zero distance and none at or beyond the
 * range.
 */
using Medieval.ObjectBuilders.Definitions.Components.Grid;
using System;
using VRage.Game;
using VRage.Game.Definitions;
using VRageMath;

namespace Medieval.Definitions.Components.Grid
{
    /// <summary>
    /// Baseline grid destruction component definition.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_GridDestructionComponentDefinition))]
    public class MyGridDestructionComponentDefinition : MyEntityComponentDefinition
    {
        public float DamagePropagationDistance { get; private set; } = 1f;
        public float DamagePropagationDistanceInv { get; private set; } = 1f;
        public float LinearImpulseMulti { get; private set; } = 1f;
        public float AngularImpulseMulti { get; private set; } = 1f;

        public float DamagePropagationExponent { get; private set; } = 1f;
        public int FPCountSoftLimit;
        public bool IncludeGenBlocksInFPLimit;


        /// <inheritdoc />
        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var ob = (MyObjectBuilder_GridDestructionComponentDefinition)builder;

            // A negative configured distance becomes 0, which makes both damage methods return 0.
            DamagePropagationDistance = MathHelper.Max(0, ob.DamagePropagationDistance ?? 1f);
            DamagePropagationExponent = ob.DamagePropagationExponent ?? 1f;
            // The guard avoids dividing by zero; for example, a distance of 4 gives an inverse of
            // 0.25.
            DamagePropagationDistanceInv = DamagePropagationDistance > 0 ? 1 / DamagePropagationDistance : 1f;
            LinearImpulseMulti = ob.LinearImpulseMulti ?? 1f;
            AngularImpulseMulti = ob.AngularImpulseMulti ?? 1f;
            FPCountSoftLimit = ob.FPCountSoftLimit ?? 1;
            IncludeGenBlocksInFPLimit = ob.IncludeGenBlocksInFPLimit ?? true;
        }

        public int GetModifiedDamageAtDistance(int dmg, float dist)
        {
            if (DamagePropagationDistance <= 0)
                return 0;
            // Example: with distance 4 and exponent 2, a dist of 2 gives 1 minus 0.5, which is
            // 0.5, and squaring it gives 0.25. A dmg of 10 then becomes 2.5.
            float distMod = (float)Math.Pow(1.0 - MyMath.Clamp(dist * DamagePropagationDistanceInv, 0f, 1f), DamagePropagationExponent);
            // A negative exponent can give values above 1, such as 0.5 to the power −1, which is
            // 2; this clamp caps such results at 1.
            distMod = MathHelper.Clamp(distMod, 0f, 1f);
            // Ceiling turns any positive fraction into at least 1 damage, so the example above
            // returns 3, while a factor of exactly zero still returns 0.
            return (int)Math.Ceiling(dmg * distMod);
        }

        /// <summary>
        /// Follows the same curve as the integer overload but without rounding, so the earlier
        /// example returns 2.5.
        /// </summary>
        public float GetModifiedDamageAtDistance(float dmg, float dist)
        {
            if (DamagePropagationDistance <= 0)
                return 0;
            float distMod = MyMath.Clamp(dist * DamagePropagationDistanceInv, 0f, 1f);
            distMod = (float)Math.Pow(1.0 - distMod, DamagePropagationExponent);
            distMod = MathHelper.Clamp(distMod, 0f, 1f);
            return dmg * distMod;
        }
    }
}
