// Stand-in for the engine's Sandbox.Gui.Utility: grid item renderers, found by the name in [MyItemRendererDescriptor], and text measuring by a fixed character size; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Sandbox.Graphics.GUI;
using Sandbox.Gui.Controls;
using Sandbox.Gui.Styles;
using VRage.Utils;
using VRageMath;

namespace Sandbox.Gui.Utility
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MyItemRendererDescriptor : Attribute
    {
        public readonly string Name;
        public readonly bool Default;

        public MyItemRendererDescriptor(string name, bool isDefault = false)
        {
            Name = name;
            Default = isDefault;
        }
    }

    public class MyGridItemRendererBase
    {
        private static readonly Dictionary<string, Type> m_renderers = new Dictionary<string, Type>();

        public static void RegisterRenderers(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => typeof(MyGridItemRendererBase).IsAssignableFrom(t) && !t.IsAbstract))
            {
                var descriptor = type.GetCustomAttribute<MyItemRendererDescriptor>();
                if (descriptor != null)
                    m_renderers[descriptor.Name] = type;
            }
        }

        public static MyGridItemRendererBase CreateRenderer(string name) =>
            name != null && m_renderers.TryGetValue(name, out var type) ? (MyGridItemRendererBase)Activator.CreateInstance(type) : new MyGridItemRendererBase();

        public virtual void Draw(MyGrid.Item item, MyGrid.GridItemState state, RectangleF itemRect, Color colormask, MyStateBase style, float transitionAlpha) { }

        protected Color ApplyColorMaskModifiers(Vector4 sourceColorMask, bool enabled, float transitionAlpha)
        {
            Vector4 color = sourceColorMask;
            if (!enabled)
                color *= MyGuiConstants.DISABLED_CONTROL_COLOR_MASK_MULTIPLIER;
            color.W *= transitionAlpha;
            return new Color(color);
        }
    }

    public static class MyFontHelper
    {
        private const float CharWidth = 0.01f;
        private const float LineHeight = 0.03f;

        public static Vector2 MeasureString(MyFontStyle font, string text) => Measure(text, font?.Size ?? 1f);

        public static Vector2 MeasureString(MyFontStyle font, StringBuilder text) => Measure(text?.ToString(), font?.Size ?? 1f);

        public static Vector2 MeasureString(MyStringHash font, string text, float scale = 1f) => Measure(text, scale);

        public static Vector2 MeasureString(MyStringHash font, StringBuilder text, float scale = 1f) => Measure(text?.ToString(), scale);

        /// <summary>
        /// Text is measured by a fixed size for each character and each line, and the font is
        /// ignored, unlike the engine, which measures with the font's own glyphs.
        /// </summary>
        private static Vector2 Measure(string text, float scale)
        {
            var lines = (text ?? string.Empty).Split('\n');
            return new Vector2(lines.Max(l => l.Length) * CharWidth, lines.Length * LineHeight) * scale;
        }

        public static void GetPadding(MyStringHash font, float scale, out float paddingTop, out float paddingBottom)
        {
            paddingTop = 0f;
            paddingBottom = 0f;
        }

        /// <summary>
        /// This stub draws nothing, unlike the engine, which renders the text on screen.
        /// </summary>
        public static void DrawString(MyStringHash font, StringBuilder text, Vector2 position, float scale, Color? color = null,
            MyGuiDrawAlignEnum align = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, bool useFullClientArea = false, float maxTextWidth = float.PositiveInfinity) { }

        /// <summary>
        /// This stub also draws nothing here, unlike the engine, which renders the text.
        /// </summary>
        public static void DrawString(MyStringHash font, string text, Vector2 position, float scale, Color? color = null,
            MyGuiDrawAlignEnum align = MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP, bool useFullClientArea = false, float maxTextWidth = float.PositiveInfinity) { }
    }
}
