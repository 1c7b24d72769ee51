// Stand-in for the engine's Sandbox.Graphics: shortcuts written as text.
using System.Text;
using VRage.Input;
using VRage.Input.Devices.Joystick;
using VRage.Input.Devices.Keyboard;
using VRage.Input.Devices.Mouse;
using VRage.Input.Input;
using VRage.Utils;

namespace Sandbox.Graphics
{
    public static class MyKeysToString
    {
        public static string ProcessString(string text) => text;

        public static string ToLocalizedString(MyShortcut shortcut)
        {
            if (!shortcut.IsValid())
                return string.Empty;
            var sb = new StringBuilder();
            if (shortcut.Control)
                sb.Append("Ctrl+");
            if (shortcut.Shift)
                sb.Append("Shift+");
            if (shortcut.Alt)
                sb.Append("Alt+");
            var code = shortcut.Input.KeyCode;
            switch (shortcut.Input.Source)
            {
                // Key and button names are the enum member names as written in code, not the
                // localized text the engine shows.
                case MyInputSource.Keyboard: sb.Append((MyKeys)code); break;
                case MyInputSource.Mouse: sb.Append((MyMouseButtons)code); break;
                case MyInputSource.MouseAxis: sb.Append((MyMouseAxes)code); break;
                case MyInputSource.Joystick: sb.Append((MyJoystickButtons)code); break;
                case MyInputSource.JoystickAxis: sb.Append((MyJoystickAxes)code); break;
            }
            return sb.ToString();
        }

        public static string GetLocalizedShortcut(MyGameInput input, MyStringHash action, bool bothSlots = true)
        {
            if (!input.Shortcuts.ActionsToShortcuts.TryGetValue(action, out var mapping))
                return string.Empty;
            var first = ToLocalizedString(mapping.First);
            var second = ToLocalizedString(mapping.Second);
            if (!bothSlots || second.Length == 0)
                return first;
            return first.Length == 0 ? second : first + " / " + second;
        }
    }
}
