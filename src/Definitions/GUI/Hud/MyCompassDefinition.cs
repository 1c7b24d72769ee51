/*
 * Turns a compass builder into texture regions and layout values in one Init pass. The five crop
 * rectangles are copied and each shrunk by one in size. The shadow crop is kept at full size and
 * also split into three horizontal slices. Shadow padding is divided into a minor pair and a major
 * pair, both scaled against the GUI reference size.
 */
using System.Xml.Serialization;
using ObjectBuilders.Definitions;
using Sandbox.Graphics.GUI;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageMath;

namespace Medieval.Definitions.GUI.Hud
{
    [MyDefinitionType(typeof(MyObjectBuilder_CompassDefinition))]
    public class MyCompassDefinition : MyDefinitionBase
    {
        /// <summary>
        /// Left, middle and right pieces of the shadow crop. All three share its Y and Height, and
        /// together they span its full width.
        /// </summary>
        public Rectangle[] ShadowSlices = new Rectangle[3];
        public string Texture;
        public Rectangle Top;
        public Rectangle Bottom;
        public Rectangle Background;
        public Rectangle Arrow;
        public Rectangle Marker;
        public Rectangle ShadowCrop;
        public Vector2 MinorShadowPadding;
        public Vector2 MajorShadowPadding;
        public float VisibleRange;
        public float Width;
        public float Padding;
        public float FontSize;
        public float VerticalOffset;
        public MyObjectBuilder_CompassDefinition.TagStyle[] Styles;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            var myOb = (MyObjectBuilder_CompassDefinition) builder;
            Texture = myOb.Texture;

            Top = myOb.TopCrop;
            // Size drops by one in each axis, so a 64x32 crop becomes 63x31. The same happens to
            // each crop below except the shadow crop.
            Top.Size -= 1;

            Bottom = myOb.BottomCrop;
            Bottom.Size -= 1;

            Background = myOb.BackgroundCrop;
            Background.Size -= 1;

            Arrow = myOb.ArrowCrop;
            Arrow.Size -= 1;

            Marker = myOb.MarkerCrop;
            Marker.Size -= 1;

            FontSize = myOb.FontSize;
            VerticalOffset = myOb.VerticalOffset;

            VisibleRange = myOb.VisibleRange;
            Width = myOb.Width;
            Padding = myOb.Padding;
            Styles = myOb.TagStyles;
            var crop = new Rectangle(myOb.ShadowCrop.X, myOb.ShadowCrop.Y, myOb.ShadowCrop.Width, myOb.ShadowCrop.Height);
            // Example: X 100, Width 60, Left 10, Right 15 gives slices starting at 100 (width 10),
            // 110 (width 35) and 145 (width 15).
            ShadowSlices[0] = crop;
            ShadowSlices[0].Width = myOb.ShadowCrop.Left;
            ShadowSlices[1] = crop;
            ShadowSlices[1].Width = (crop.Width - myOb.ShadowCrop.Left - myOb.ShadowCrop.Right);
            ShadowSlices[1].X += myOb.ShadowCrop.Left;
            ShadowSlices[2] = crop;
            ShadowSlices[2].X += (crop.Width - myOb.ShadowCrop.Right);
            ShadowSlices[2].Width = myOb.ShadowCrop.Right;
            // Left and Top form the minor padding, and Right and Bottom form the major padding.
            // Each is divided component-wise by the GUI reference size, so the stored values are
            // fractions of that size.
            MinorShadowPadding = new Vector2(myOb.ShadowPadding.Left, myOb.ShadowPadding.Top)/
                                 MyGuiConstants.GUI_OPTIMAL_SIZE;
            MajorShadowPadding = new Vector2(myOb.ShadowPadding.Right, myOb.ShadowPadding.Bottom)/
                                 MyGuiConstants.GUI_OPTIMAL_SIZE;
            ShadowCrop = crop;
        }
    }
}
