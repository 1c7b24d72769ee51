// Stand-in for the engine's Sandbox.Game.Screens.Helpers: MyWikiMarkupParser, which appends the text to the control as plain text.
using Sandbox.Graphics.GUI;

namespace Sandbox.Game.Screens.Helpers
{
    public static class MyWikiMarkupParser
    {
        public static void ParseText(string text, ref MyGuiControlMultilineText label) => label.AppendText(text ?? string.Empty);
    }
}
