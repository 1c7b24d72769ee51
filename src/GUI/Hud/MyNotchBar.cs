/*
 * Draws a row of evenly spaced 2-pixel notch sprites over the bar control after the base drawing,
 * working in screen pixels converted from the control's normalized position and size.
 */
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Medieval.GUI.Hud
{
    internal class MyNotchBar : MyGuiControlBase
    {
        /// <summary>
        /// Spacing between notches in normalized width; the first notch sits one interval from the
        /// left edge.
        /// </summary>
        public float Interval;

        public override void Draw(float transitionAlpha, float backgroundTransitionAlpha)
        {
            base.Draw(transitionAlpha, backgroundTransitionAlpha);
            var positionAbsoluteTopLeft = GetPositionAbsoluteTopLeft();
            positionAbsoluteTopLeft = MyGuiManager.GetScreenCoordinateFromNormalizedCoordinate(positionAbsoluteTopLeft);
            // Each notch is 2 pixels wide and spans the control's full pixel height.
            var size = new Vector2(2f, (float)SizePx.Y);
            var barScreenSize = MyGuiManager.GetScreenSizeFromNormalizedSize(Size);
            var notchStep = MyGuiManager.GetScreenSizeFromNormalizedSize(new Vector2(Interval, 0.0f));
            var destinationRectangle = new RectangleF(positionAbsoluteTopLeft + notchStep, size);
            Rectangle? sourceRectangle = null;
            // Drawing stops 2 pixels short of the right edge so a notch never lands on the bar's
            // end.
            var endX = (int)System.Math.Round(positionAbsoluteTopLeft.X + barScreenSize.X) - 2;
            while (destinationRectangle.Position.X < (double)endX)
            {
                // Snaps each notch to whole pixels so the thin sprite is not blurred across pixel
                // boundaries.
                destinationRectangle.Position.X = (float)System.Math.Round(destinationRectangle.Position.X);
                destinationRectangle.Position.Y = (float)System.Math.Round(destinationRectangle.Position.Y);
                MyRenderProxy.DrawSprite("Textures/HUD/StatsAndEffects/StatBars/Bar_Notch.png", ref destinationRectangle, false, ref sourceRectangle, Color.White, 0.0f, Vector2.UnitX, ref Vector2.Zero, SpriteEffects.None, 0.0f, true, null, SpriteBatchMode.Normal);
                destinationRectangle.Position += notchStep;
            }
        }
    }
}
