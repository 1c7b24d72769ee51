/*
 * Loads area highlight settings from its object builder, clamping each value to a minimum so wall
 * segments, height, depth and fade distances stay usable.
 */
using System;
using VRage.Game;
using VRage.Game.Definitions;
using ObjectBuilders.Definitions;

namespace Medieval.Definitions
{
    [MyDefinitionType(typeof(MyObjectBuilder_AreaHighlightDefinition))]
    public class MyAreaHighlightDefinition : MyDefinitionBase
    {
        public float MaxAlpha;
        /// <summary>
        /// These initial values are replaced in Init, where every field is overwritten from the
        /// builder.
        /// </summary>
        public MyObjectBuilder_AreaHighlightDefinition.WallSettingsDef WallSettings = new MyObjectBuilder_AreaHighlightDefinition.WallSettingsDef { Depth = 5f, Rise = 20f, SegmentCount = 10 };
        public MyObjectBuilder_AreaHighlightDefinition.FadeDef Fade = new MyObjectBuilder_AreaHighlightDefinition.FadeDef { Start = 50f, End = 115f };

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var ob = (MyObjectBuilder_AreaHighlightDefinition)builder;

            MaxAlpha = ob.Alpha;
            // At least one segment, so a zero or negative count from data still gives a wall.
            WallSettings.SegmentCount = Math.Max(ob.WallSettings.SegmentCount, 1);
            WallSettings.Rise = Math.Max(ob.WallSettings.Rise, 0.5f);
            // Depth is stored negated with a magnitude of at least 0.5: 3 becomes -3 and 0.2
            // becomes -0.5.
            WallSettings.Depth = -Math.Max(ob.WallSettings.Depth, 0.5f);
            // Both fade distances are raised to at least 1; no order between Start and End is
            // enforced.
            Fade.Start = Math.Max(ob.Fade.Start, 1f);
            Fade.End = Math.Max(ob.Fade.End, 1f);  //Cant be lower than 1
        }
    }
}
