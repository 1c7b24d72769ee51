/*
 * Draws a horizontal line across the control, inset by Margin on both sides and LineSize thick,
 * centred vertically, as a blank sprite tinted with the control's colour mask.
 */
using VRageMath;
using VRage.Utils;
using Sandbox.Graphics.GUI;
using Sandbox.Graphics;

namespace Medieval.GUI.Controls
{
    public class MySeparatorControl : MyGuiControlBase
    {
        public float Margin { get; set; }
        public float LineSize { get; set; }

        public override void Draw(float transitionAlpha, float backgroundTransitionAlpha)
        {
            base.Draw(transitionAlpha, backgroundTransitionAlpha);
            Vector2 fullscreenPosition = GetPositionAbsoluteCenter();
            Color color = ApplyColorMaskModifiers(ColorMask, Enabled, transitionAlpha);
            // Margin and LineSize are normalized sizes and are converted to pixels before drawing;
            // for Size.X 0.5 and Margin 0.05 the line is 0.4 wide, starting 0.05 in from the left
            // edge.
            var topLeft = GetPositionAbsoluteCenterLeft() + new Vector2(Margin, -.5f * LineSize);
            var size = new Vector2(Size.X - 2f * Margin, LineSize);
            var topLeftPx = MyGuiManager.GetScreenCoordinateFromNormalizedCoordinate(topLeft, false);
            var sizePx = MyGuiManager.GetScreenSizeFromNormalizedSize(size, false);
            MyGuiManager.DrawSpriteBatch(@"Textures\GUI\Blank.dds", (int)topLeftPx.X, (int)topLeftPx.Y, (int)sizePx.X, (int)sizePx.Y, color, true);
        }
    }
}
