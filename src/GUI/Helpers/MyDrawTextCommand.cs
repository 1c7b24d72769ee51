/*
 * Draws one text string through the renderer as a pooled command object. A caller configures it
 * with chained setters that each return the same instance. Issue later measures the text, works
 * out its top-left corner from the alignment anchor, and sends it to the render proxy. Return
 * resets every field to its default and puts the instance back into the pool for its type. Because
 * the constructor also calls Clear, new and recycled commands start in the same state.
 */
using System;
using Sandbox.Gui.Utility;
using Sandbox.Graphics;
using Sandbox.Graphics.GUI;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Medieval.GUI.Helpers
{
    public class MyDrawTextCommand : MySpriteCommandBase
    {
        private MyStringHash m_font;
        private Vector2 m_screenCoord;
        private Color m_color;
        private string m_text;
        private float m_scale;
        private float m_screenMaxWidth;
        private float m_depth;
        private MyGuiDrawAlignEnum m_align;

        public MyDrawTextCommand()
        {
            Clear();
        }

        public MyDrawTextCommand Font(MyStringHash font)
        {
            m_font = font;
            return this;
        }

        public MyDrawTextCommand ScreenCoord(Vector2 screenCoord)
        {
            m_screenCoord = screenCoord;
            return this;
        }

        public MyDrawTextCommand Color(Color color)
        {
            m_color = color;
            return this;
        }

        public MyDrawTextCommand Text(string text)
        {
            m_text = text;
            return this;
        }

        public MyDrawTextCommand Scale(float scale)
        {
            m_scale = scale;
            return this;
        }

        /// <param name="screenMaxWidth">In (must be) range [0;1. Pass float.PositiveInfinity to infinite length.</param>
        public MyDrawTextCommand ScreenMaxWidth(float screenMaxWidth)
        {
            m_screenMaxWidth = screenMaxWidth;
            return this;
        }

        /// <param name="depth">Z coordinate.</param>
        public MyDrawTextCommand Depth(float depth)
        {
            m_depth = depth;
            return this;
        }

        /// <summary>
        /// Alignment relative to screenCoord.
        /// </summary>
        /// <param name="align"></param>
        public MyDrawTextCommand Align(MyGuiDrawAlignEnum align)
        {
            m_align = align;
            return this;
        }

        /// <summary>
        /// These map onto the same fields as Depth and Color, so sorting by SpriteDepth and tinting
        /// through ColorMask affect what Issue draws.
        /// </summary>
        public override float SpriteDepth { get => m_depth; set => m_depth = value; }
        public override Color ColorMask { get => m_color; set => m_color = value; }

        public override void Issue()
        {
            // The size is measured in normalized units at m_scale, then converted to screen
            // pixels. The width is then capped at m_screenMaxWidth. For example, with a max width
            // of 300 and text 450 pixels wide, alignment is computed for a box 300 wide.
            Vector2 textSize = MyFontHelper.MeasureString(m_font, m_text, m_scale);
            textSize = MyGuiManager.GetScreenSizeFromNormalizedSize(textSize);
            textSize.X = Math.Min(m_screenMaxWidth, textSize.X);
            // m_screenCoord is the anchor, and this turns it into the top-left corner from the
            // clamped size and m_align. With the default centre alignment the text is centred on
            // the anchor.
            Vector2 coordTopLeftFromAligned = MyUtils.GetCoordTopLeftFromAligned(m_screenCoord, textSize, m_align);
            // The font scale is multiplied by the safe-screen scale, while alignment above used
            // the measured size at m_scale alone.
            float safeScreenScale = m_scale * MyGuiManager.GetSafeScreenScale();
            MyRenderProxy.DrawString(m_font, coordTopLeftFromAligned, m_color, m_text, safeScreenScale, m_screenMaxWidth);
        }
        public override void Return()
        {
            // Clearing before pooling makes the next user start from defaults, and it drops the
            // reference to the old text.
            Clear();
            Return(this);
        }

        private void Clear()
        {
            // These are the defaults: white, scale 1, unlimited width, depth 0, centred on the
            // anchor. Any setter a caller skips keeps these values.
            m_font = MyStringHash.NullOrEmpty;
            m_screenCoord = Vector2.Zero;
            m_color = VRageMath.Color.White;
            m_text = null;
            m_scale = 1;
            m_screenMaxWidth = float.PositiveInfinity; m_depth = 0;
            m_align = MyGuiDrawAlignEnum.HORISONTAL_CENTER_AND_VERTICAL_CENTER;
        }
    }
}
