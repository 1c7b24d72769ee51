/*
 * Builds a HUD stat display definition from its builder. The main stat is always created. The gain
 * stat, notch settings and arrow settings stay null when the builder omits them, and the overall
 * scale defaults to 1. StatInfo.Init fills each stat with default colors and ids first, then
 * overrides only what the builder supplies.
 */
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Utils;
using VRageMath;
using Medieval.ObjectBuilders.Definitions.GUI.HUD;

namespace Medieval.Definitions.GUI.Hud
{
    [MyDefinitionType(typeof(MyObjectBuilder_HudStatDefinition))]
    public class MyHudStatDefinition : MyVisualDefinitionBase
    {
        public StatInfo MainStat { get; private set; }
        public StatInfo GainStat { get; private set; }
        public NotchInfo Notches { get; private set; }
        public ArrowInfo Arrows { get; private set;}

        public float Scale{ get; private set; }


        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = builder as MyObjectBuilder_HudStatDefinition;

            // A missing main stat is only logged. Init carries on, and MainStat is still created,
            // holding the defaults that StatInfo.Init sets.
            if (ob.MainStat == null || ob.MainStat.StatId == null)
                MyDefinitionBase.Log.Error("MyObjectBuilder_HudStatDefinition without MainStat! {0}", ob.Id);

            MainStat = new StatInfo();
            MainStat.Init(ob.MainStat);

            if (ob.GainStat != null)
            {
                GainStat = new StatInfo();
                GainStat.Init(ob.GainStat);
            }

            if (ob.Notches != null)
            {
                Notches = new NotchInfo();

                // Only positive values are copied. Zero or negative ones leave RelativeAtValue and
                // Interval null.
                if (ob.Notches.RelativeAtValue > 0)
                    Notches.RelativeAtValue = ob.Notches.RelativeAtValue;

                if (ob.Notches.Interval > 0)
                    Notches.Interval = ob.Notches.Interval;
            }

            if (ob.Arrows != null)
            {
                Arrows = new ArrowInfo();

                // A non-positive arrow scale is skipped, which leaves Scale at 0.
                if (ob.Arrows.Scale > 0)
                    Arrows.Scale = ob.Arrows.Scale;
            }

            // The builder's scale is taken as it is, with no range check.
            Scale = 1;
            if (ob.Scale.HasValue)
                Scale = ob.Scale.Value;
        }


        public class StatInfo
        {
            public MyStringHash StatId { get; private set; }
            public MyStringHash ClampedStatId { get; private set; }

            public Color BackgroundColor { get; private set; }
            public Color ForegroundColor { get; private set; }

            public float? CriticalValue { get; private set; }
            public float? CriticalRatio { get; private set; }

            /// <summary>
            /// Defaults are written before the null check, so even a null builder yields black on
            /// white with empty ids. Blank or whitespace ids count as absent. The clamped id falls
            /// back to the main id, so StatId "Health" with no clamped id gives both properties the
            /// hash of "Health".
            /// </summary>
            public void Init(MyObjectBuilder_HudStatDefinition.StatInfo statInfo)
            {
                BackgroundColor = Color.Black;
                ForegroundColor = Color.White;

                StatId = MyStringHash.NullOrEmpty;
                ClampedStatId = MyStringHash.NullOrEmpty;

                if (statInfo == null)
                    return;

                // Main
                if (!string.IsNullOrWhiteSpace(statInfo.StatId))
                    StatId = MyStringHash.GetOrCompute(statInfo.StatId);

                // Set clamped to main value if not otherwise set
                ClampedStatId = StatId;

                // Clamped
                if (!string.IsNullOrWhiteSpace(statInfo.ClampedStatId))
                    ClampedStatId = MyStringHash.GetOrCompute(statInfo.ClampedStatId);

                // Colors
                if (statInfo.BackgroundColor.HasValue)
                    BackgroundColor = (Color)statInfo.BackgroundColor.Value;

                if (statInfo.ForegroundColor.HasValue)
                    ForegroundColor = (Color)statInfo.ForegroundColor.Value;

                // Critical
                CriticalValue = statInfo.CriticalValue;
                // Both critical thresholds are copied unchanged and may be null.
                CriticalRatio = statInfo.CriticalRatio;                
            }
        }

        /// <summary>
        /// A null member here means the builder gave no positive value for it.
        /// </summary>
        public class NotchInfo
        {
            public float? RelativeAtValue { get; internal set; }
            public float? Interval { get; internal set; }                
        }

        public class ArrowInfo
        {
            public float Scale { get; internal set; }
        }
    }
}
