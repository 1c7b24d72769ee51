/*
 * Reads rope drum settings: rope length limits, winding axis and drum radius. It sanitises them on
 * load and writes the sanitised values back in GetObjectBuilder. The lockable variant adds a drum
 * subpart name. In both Init and GetObjectBuilder it calls the base first, so its builder carries
 * the base fields plus the subpart.
 */
using System;
using VRage;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;
using Medieval.ObjectBuilders.Definitions.Components;

namespace Medieval.Definitions.Entities
{
    [MyDefinitionType(typeof(MyObjectBuilder_LockableRopeDrumComponentDefinition))]
    public class MyLockableRopeDrumComponentDefinition : MyRopeDrumComponentDefinition
    {
        /// <summary>
        /// Subpart name as a hash; GetObjectBuilder turns it back into its string.
        /// </summary>
        public MyStringHash DrumSubpart { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var def = (MyObjectBuilder_LockableRopeDrumComponentDefinition)builder;

            DrumSubpart = MyStringHash.GetOrCompute(def.DrumSubpart);
        }


        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            // The cast expects the base call to produce a lockable builder. If it produced another
            // type, this cast would throw.
            var ob = (MyObjectBuilder_LockableRopeDrumComponentDefinition)base.GetObjectBuilder();

            ob.DrumSubpart = DrumSubpart.String;

            return ob;
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_RopeDrumComponentDefinition))]
    public class MyRopeDrumComponentDefinition : MyEntityComponentDefinition
    {
        public float MinRopeLength { get; private set; }
        public float MaxRopeLength { get; private set; }
        public float DefaultMaxRopeLength { get; private set; }

        public Vector3 WindingAxis { get; private set; }

        public float DrumRadius { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var def = builder as MyObjectBuilder_RopeDrumComponentDefinition;
            // A builder of another type stops after base Init, leaving lengths and radius at 0 and
            // the axis at the zero vector.
            if (def == null)
                return;

            // Copy out non-nullable values
            var minLen = ValueOrDefault(def.MinRopeLength, 0);
            var maxLen = ValueOrDefault(def.MaxRopeLength, 70);
            var defMaxLen = ValueOrDefault(def.DefaultMaxRopeLength, 40);

            // Make sure values are valid
            MinRopeLength = MathHelper.Clamp(minLen, 0, maxLen);
            MaxRopeLength = MathHelper.Clamp(maxLen, minLen, maxLen);
            DefaultMaxRopeLength = MathHelper.Clamp(defMaxLen, minLen, maxLen);

            // If normalizing yields invalid components, as a zero-length axis can, the axis falls
            // back to Vector3.Left.
            WindingAxis = Vector3.Normalize(def.WindingAxis);
            if (!MathHelper.IsValid(WindingAxis))
                WindingAxis = Vector3.Left;

            // A radius of 0 or less becomes 0.01, e.g. -1 gives 0.01.
            DrumRadius = Math.Max(def.DrumRadius, 0.01f);
        }

        /// <summary>
        /// Treats NaN as "not set" and swaps in the given default; any other value, including
        /// infinity, passes through.
        /// </summary>
        private float ValueOrDefault(float value, float deflt)
        {
            if (float.IsNaN(value))
                value = deflt;
            return value;
        }

        /// <summary>
        /// Writes the sanitised values, so a round trip returns the clamped lengths and normalised
        /// axis rather than the raw builder input.
        /// </summary>
        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var ob = (MyObjectBuilder_RopeDrumComponentDefinition)base.GetObjectBuilder();

            ob.MinRopeLength = MinRopeLength;
            ob.MaxRopeLength = MaxRopeLength;
            ob.DefaultMaxRopeLength = DefaultMaxRopeLength;
            ob.WindingAxis = WindingAxis;
            ob.DrumRadius = DrumRadius;

            return ob;
        }
    }
}
