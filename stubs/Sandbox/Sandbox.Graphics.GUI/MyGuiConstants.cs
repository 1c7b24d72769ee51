// Stand-in for the engine's Sandbox.Graphics.GUI: GUI constants, textures, borders, tooltips and layout styles kept as plain data.
using System.Collections.Generic;
using Sandbox.Gui.Styles;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Graphics.GUI
{
    public enum MyGuiControlLayoutStyle
    {
        Normal, Absolute, Anchored, Auto, Available, Backpack, Button, Column, COLUMN = Column, Dynamic, DynamicX, Fill, FILL = Fill,
        FillHorizontal, FillRectangle, FillVertical, Fit, Fixed, FlexibleHorizontalStretch, FlexibleVerticalStretch,
        HORIZONTAL_LABEL_AND_CONTROL, Header, Horizontal, HorizontalCenter, Ignore, Label, Left, LeftAndRight, LeftToRight,
        Location, Manual, Overlay, Pane, Percentual, Row, Score, Stack, Static, Stretch, TopAndBottom, Vertical,
    }

    public struct MyGuiSizedTexture
    {
        public string Texture;
        public Vector2 SizePx;
        public Vector2 SizeGui;

        public MyGuiSizedTexture(string texture, Vector2 sizePx)
        {
            Texture = texture;
            SizePx = sizePx;
            SizeGui = sizePx / MyGuiConstants.GUI_OPTIMAL_SIZE;
        }
    }

    public struct MyGuiPaddedTexture
    {
        public string Texture;
        public Vector2 SizePx;
        public Vector2 SizeGui;
        public Vector2 PaddingSizePx;
        public Vector2 PaddingSizeGui;
    }

    public struct MyGuiHighlightTexture
    {
        public string Normal;
        public string Highlight;
        public Vector2 SizePx;
        public Vector2 SizeGui => SizePx / MyGuiConstants.GUI_OPTIMAL_SIZE;
    }

    public class MyGuiCompositeTexture
    {
        public MyGuiSizedTexture LeftTop, CenterTop, RightTop, LeftCenter, Center, RightCenter, LeftBottom, CenterBottom, RightBottom;

        public MyGuiCompositeTexture(string centerTexture = null)
        {
            Center = new MyGuiSizedTexture { Texture = centerTexture };
        }

        public Vector2 MinSizeGui { get; private set; }
        public Vector2 MaxSizeGui { get; private set; } = new Vector2(float.PositiveInfinity);

        public void RefreshSizeLimits()
        {
            MinSizeGui = (LeftTop.SizePx + RightBottom.SizePx) / MyGuiConstants.GUI_OPTIMAL_SIZE;
        }

        /// <summary>
        /// Draw draws nothing in this stub, unlike the engine's composite texture, which draws its
        /// corner, edge and centre pieces over the given rectangle.
        /// </summary>
        public void Draw(Vector2 positionLeftTop, Vector2 size, Color colorMask, float textureScale = 1f) { }
    }

    public struct MyGuiBorderThickness
    {
        public float Left, Right, Top, Bottom;

        public MyGuiBorderThickness(float val = 0f)
        {
            Left = Right = Top = Bottom = val;
        }

        public MyGuiBorderThickness(float horizontal, float vertical)
        {
            Left = Right = horizontal;
            Top = Bottom = vertical;
        }

        public MyGuiBorderThickness(float left, float right, float top, float bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public MyGuiBorderThickness(MyGuiBorderThickness other) => this = other;

        public float HorizontalSum => Left + Right;
        public float VerticalSum => Top + Bottom;
        public Vector2 SizeChange => new Vector2(HorizontalSum, VerticalSum);
        public Vector2 TopLeftOffset => new Vector2(Left, Top);
        public Vector2 BottomRightOffset => new Vector2(Right, Bottom);

        public static MyGuiBorderThickness operator +(MyGuiBorderThickness a, MyGuiBorderThickness b) =>
            new MyGuiBorderThickness(a.Left + b.Left, a.Right + b.Right, a.Top + b.Top, a.Bottom + b.Bottom);

        public static MyGuiBorderThickness operator -(MyGuiBorderThickness a, MyGuiBorderThickness b) =>
            new MyGuiBorderThickness(a.Left - b.Left, a.Right - b.Right, a.Top - b.Top, a.Bottom - b.Bottom);
    }

    public class MyTooltip
    {
        public readonly List<MyColoredText> ToolTips = new List<MyColoredText>();

        public MyTooltip() { }

        public MyTooltip(string text, MyFontStyle font = null)
        {
            if (!string.IsNullOrEmpty(text))
                AddLine(text, font);
        }

        public MyFontStyle TitleFont { get; set; } = new MyFontStyle(MyGuiConstants.DEFAULT_FONT, 1f, Color.White);
        public MyFontStyle BodyFont { get; set; } = new MyFontStyle(MyGuiConstants.DEFAULT_FONT, 1f, Color.White);
        public bool RecalculateOnChange { get; set; } = true;
        public Vector2 Size { get; set; }
        public string Title { get; private set; }

        public void AddTitle(string title, MyFontStyle font = null) => Title = title;

        public void AddLine(string text, MyFontStyle font = null) => ToolTips.Add(new MyColoredText(text, font));

        public void AddLine(string text, float textScale) => ToolTips.Add(new MyColoredText(text));

        public void AddLine(string text, float textScale, MyStringHash font, Color color) => ToolTips.Add(new MyColoredText(text));

        /// <summary>
        /// RecalculateSize does nothing in this stub, so Size keeps whatever was last set, unlike
        /// the engine's tooltip, which measures its lines.
        /// </summary>
        public void RecalculateSize() { }

        /// <summary>
        /// Draw shows nothing in this stub, unlike the engine's tooltip, which draws its box and
        /// lines near the cursor.
        /// </summary>
        public void Draw(Vector2 mousePosition) { }

        public override string ToString() => string.Join("\n", ToolTips.ConvertAll(t => t.Text));
    }

    public class MyColoredText
    {
        public MyColoredText(string text, MyFontStyle font = null)
        {
            Text = text;
            Font = font;
        }

        public string Text { get; set; }
        public MyFontStyle Font { get; set; }
    }

    public struct TextTooltipTuple
    {
        public MyStringId Text;
        public MyStringId Tooltip;

        public TextTooltipTuple(string text, string tooltip = null)
        {
            Text = MyStringId.GetOrCompute(text);
            Tooltip = MyStringId.GetOrCompute(tooltip);
        }

        public TextTooltipTuple(MyStringId text, MyStringId tooltip)
        {
            Text = text;
            Tooltip = tooltip;
        }

        public static implicit operator TextTooltipTuple(MyStringId text) => new TextTooltipTuple(text, MyStringId.NullOrEmpty);
    }

    public static class MyGuiConstants
    {
        public static readonly Vector2 GUI_OPTIMAL_SIZE = new Vector2(1600f, 1200f);
        public static readonly MyStringHash DEFAULT_FONT = MyStringHash.GetOrCompute("Blue");
        public static readonly MyStringHash DEBUG_FONT_ID = MyStringHash.GetOrCompute("Debug");
        public static readonly MyStringHash ACTION_PRIMARY_CLICK = MyStringHash.GetOrCompute("PrimaryClick");
        public static readonly MyStringHash ACTION_SECONDARY_CLICK = MyStringHash.GetOrCompute("SecondaryClick");
        public static readonly MyStringHash ACTION_CLOSE_SCREEN = MyStringHash.GetOrCompute("CloseScreen");
        public static readonly Color NOTIFICATION_COLOR_ERROR = new Color(1f, 0f, 0f);
        public static readonly Color LABEL_TEXT_COLOR = Color.White;
        public static readonly Color ROTATING_WHEEL_COLOR = Color.White;
        public static Color THEMED_GUI_LINE_COLOR = Color.White;
        public static Color THEMED_GUI_BACKGROUND_COLOR = Color.White;
        public static Vector4 DISABLED_CONTROL_COLOR_MASK_MULTIPLIER = new Vector4(0.6f, 0.6f, 0.6f, 0.4f);
        public static readonly Vector4 SCREEN_BACKGROUND_COLOR = Vector4.One;
        public static readonly Vector4 SCREEN_BACKGROUND_FADE_BLANK_DARK = new Vector4(0.03f, 0.02f, 0.03f, 0.4f);
        public static readonly Vector4 SCREEN_BACKGROUND_FADE_BLANK_DARK_PROGRESS_SCREEN = new Vector4(0.03f, 0.02f, 0.03f, 0.4f);
        public static readonly Vector4 DRAG_AND_DROP_BACKGROUND_COLOR = new Vector4(1f, 1f, 1f, 0.5f);
        public static readonly Vector2 DRAG_AND_DROP_TEXT_OFFSET = new Vector2(0.01f, 0.01f);
        public static readonly Vector2 MENU_BUTTONS_POSITION_DELTA = new Vector2(0f, 0.06f);
        public static readonly Vector2 BACK_BUTTON_SIZE = new Vector2(0.1f, 0.05f);
        public static readonly Vector2 LOADING_BACKGROUND_TEXTURE_REAL_SIZE = new Vector2(1920f, 1080f);
        public static readonly float DEBUG_STATISTICS_ROW_DISTANCE = 0.02f;
        public static readonly float DEBUG_STATISTICS_TEXT_SCALE = 0.75f;
        /// <summary>
        /// The padded, highlight and composite textures here are created blank, with no texture
        /// file for any part, unlike the engine's constants, which name the GUI's texture files.
        /// </summary>
        public static readonly MyGuiPaddedTexture TEXTURE_SCREEN_BACKGROUND = new MyGuiPaddedTexture();
        public static readonly MyGuiPaddedTexture TEXTURE_VOICE_CHAT = new MyGuiPaddedTexture();
        public static MyGuiHighlightTexture TEXTURE_SLIDER_THUMB_DEFAULT;
        public static MyGuiHighlightTexture TEXTURE_HUE_SLIDER_THUMB_DEFAULT;
        public static readonly MyGuiHighlightTexture TEXTURE_ICON_MODS_LOCAL = new MyGuiHighlightTexture();
        public static readonly MyGuiHighlightTexture TEXTURE_ICON_MODS_WORKSHOP = new MyGuiHighlightTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_GUI_BLANK = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_HIGHLIGHT_DARK = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_SCROLLBAR_V_THUMB = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_SCROLLBAR_V_THUMB_HIGHLIGHT = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_SCROLLBAR_V_BACKGROUND = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_SCROLLBAR_H_THUMB = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_SCROLLBAR_H_THUMB_HIGHLIGHT = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_SLIDER_RAIL = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_SLIDER_RAIL_HIGHLIGHT = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_HUE_SLIDER_RAIL = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_HUE_SLIDER_RAIL_HIGHLIGHT = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_COMBOBOX_NORMAL = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_COMBOBOX_HIGHLIGHT = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_CHECKBOX_DEFAULT_NORMAL_CHECKED = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_CHECKBOX_DEFAULT_NORMAL_UNCHECKED = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_CHECKBOX_DEFAULT_HIGHLIGHT_CHECKED = new MyGuiCompositeTexture();
        public static readonly MyGuiCompositeTexture TEXTURE_CHECKBOX_DEFAULT_HIGHLIGHT_UNCHECKED = new MyGuiCompositeTexture();
    }
}
