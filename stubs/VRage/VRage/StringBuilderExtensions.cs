// Stand-in for the engine's VRage: StringBuilderExtensions, word wrapping of text to a width measured with the GUI font helper.
using System.Text;
using Sandbox.Gui.Utility;
using VRage.Utils;

namespace VRage
{
    public static class StringBuilderExtensions
    {
        public static StringBuilder TrimTrailingWhitespace(this StringBuilder text)
        {
            int length = text.Length;
            while (length > 0 && char.IsWhiteSpace(text[length - 1]))
                length--;
            text.Length = length;
            return text;
        }

        public static void Autowrap(this StringBuilder text, float width, MyStringHash font, float textScale)
        {
            var words = text.ToString().Split(' ');
            text.Clear();
            var line = new StringBuilder();
            foreach (var word in words)
            {
                string candidate = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && MyFontHelper.MeasureString(font, candidate, textScale).X > width)
                {
                    text.Append(line).Append('\n');
                    line.Clear().Append(word);
                }
                else
                {
                    line.Clear().Append(candidate);
                }
            }
            text.Append(line);
        }
    }
}
